// Stand-in for SaveGameFree (Bayat Games), outside code: a small working replacement with only the
// members the game calls. Save writes an object as JSON of its public fields (UnityEngine.JsonUtility),
// encrypted (AES-GCM) with a key derived from the password, to a file under the save path; Load reads it
// back, and returns the default value when the file is missing or the password does not fit.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using BayatGames.SaveGameFree.Encoders;
using BayatGames.SaveGameFree.Serializers;

namespace BayatGames.SaveGameFree
{
    public enum SaveGamePath
    {
        PersistentDataPath,
        DataPath
    }

    public static class SaveGame
    {
        public static void Save<T>(string identifier, T obj, bool encode, string password, ISaveGameSerializer serializer,
            ISaveGameEncoder encoder, Encoding encoding, SaveGamePath savePath)
        {
            byte[] data = encoding.GetBytes(serializer.Serialize(obj));
            if (encode)
            {
                data = encoder.Encode(data, password);
            }
            string path = GetPath(identifier, savePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        public static T Load<T>(string identifier, T defaultValue, bool encode, string password, ISaveGameSerializer serializer,
            ISaveGameEncoder encoder, Encoding encoding, SaveGamePath savePath)
        {
            string path = GetPath(identifier, savePath);
            if (!File.Exists(path))
            {
                return defaultValue;
            }
            byte[] data = File.ReadAllBytes(path);
            if (encode)
            {
                try
                {
                    data = encoder.Decode(data, password);
                }
                catch (CryptographicException)
                {
                    Debug.Log("SaveGame: cannot decode " + identifier + " (wrong password or damaged file)");
                    return defaultValue;
                }
            }
            return serializer.Deserialize<T>(encoding.GetString(data));
        }

        static string GetPath(string identifier, SaveGamePath savePath)
        {
            // DataPath is the program's own folder, as Unity's dataPath is the game's.
            string folder = savePath == SaveGamePath.DataPath ? AppContext.BaseDirectory : Application.persistentDataPath;
            return Path.Combine(folder, identifier);
        }
    }
}

namespace BayatGames.SaveGameFree.Serializers
{
    public interface ISaveGameSerializer
    {
        string Serialize<T>(T obj);
        T Deserialize<T>(string text);
    }

    public class SaveGameJsonSerializer : ISaveGameSerializer
    {
        public string Serialize<T>(T obj)
        {
            return JsonUtility.ToJson(obj);
        }

        public T Deserialize<T>(string text)
        {
            return JsonUtility.FromJson<T>(text);
        }
    }
}

namespace BayatGames.SaveGameFree.Encoders
{
    public interface ISaveGameEncoder
    {
        byte[] Encode(byte[] data, string password);
        byte[] Decode(byte[] data, string password);
    }

    // Layout of the encoded data: salt (16 bytes), nonce (12), tag (16), cipher text.
    // A wrong password fails the tag check and throws a CryptographicException.
    public class SaveGameSimpleEncoder : ISaveGameEncoder
    {
        const int SaltSize = 16, NonceSize = 12, TagSize = 16, KeySize = 32, Iterations = 10000;

        public byte[] Encode(byte[] data, string password)
        {
            byte[] result = new byte[SaltSize + NonceSize + TagSize + data.Length];
            Span<byte> salt = result.AsSpan(0, SaltSize);
            Span<byte> nonce = result.AsSpan(SaltSize, NonceSize);
            RandomNumberGenerator.Fill(salt);
            RandomNumberGenerator.Fill(nonce);
            using (AesGcm aes = new AesGcm(DeriveKey(password, salt), TagSize))
            {
                aes.Encrypt(nonce, data, result.AsSpan(SaltSize + NonceSize + TagSize), result.AsSpan(SaltSize + NonceSize, TagSize));
            }
            return result;
        }

        public byte[] Decode(byte[] data, string password)
        {
            if (data.Length < SaltSize + NonceSize + TagSize)
            {
                throw new CryptographicException("Encoded data is too short.");
            }
            byte[] result = new byte[data.Length - SaltSize - NonceSize - TagSize];
            using (AesGcm aes = new AesGcm(DeriveKey(password, data.AsSpan(0, SaltSize)), TagSize))
            {
                aes.Decrypt(data.AsSpan(SaltSize, NonceSize), data.AsSpan(SaltSize + NonceSize + TagSize),
                    data.AsSpan(SaltSize + NonceSize, TagSize), result);
            }
            return result;
        }

        static byte[] DeriveKey(string password, ReadOnlySpan<byte> salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? string.Empty), salt, Iterations,
                HashAlgorithmName.SHA256, KeySize);
        }
    }
}

// Stand-in for Google Play Games (sign-in service and game server) and Unity's Social API
// (UnityEngine.Social, UnityEngine.SocialPlatforms.ILocalUser): only the members GlobalCtrl calls.
// Authenticate signs in a local player; saved games are files under Application.persistentDataPath/cloud;
// achievements, scores and events are kept in memory and logged; the UIs log what they would show.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool, string> callback);
    }
}

namespace UnityEngine
{
    // Google Play Games is the only platform here: before Activate, calls go to PlayGamesPlatform.Instance.
    public static class Social
    {
        public static PlayGamesPlatform Active { get; set; }
        static PlayGamesPlatform Platform => Active ?? PlayGamesPlatform.Instance;
        public static ILocalUser localUser => Platform.localUser;
        public static void ReportProgress(string id, double progress, Action<bool> callback) => Platform.ReportProgress(id, progress, callback);
        public static void ReportScore(long score, string board, Action<bool> callback) => Platform.ReportScore(score, board, callback);
        public static void ShowAchievementsUI() => Platform.ShowAchievementsUI();
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            /// <summary>
            /// Always succeeds at once, with no account or network, unlike Google Play Games, which
            /// signs in a real account and can fail.
            /// </summary>
            public void Authenticate(Action<bool, string> callback)
            {
                authenticated = true;
                Debug.Log("Google Play Games: signed in as Local Player");
                callback(true, "signed in as Local Player");
            }
        }

        public static readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
        public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        public static readonly Dictionary<string, ulong> EventCounts = new Dictionary<string, ulong>();

        static PlayGamesPlatform instance;
        readonly LocalUser user = new LocalUser();

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());
        public ILocalUser localUser => user;
        public EventsClient Events { get; } = new EventsClient();
        public ISavedGameClient SavedGame => new FileSavedGameClient(user);

        /// <summary>
        /// The configuration is ignored here, and EnableSavedGames changes nothing, while in Google
        /// Play Games the configuration turns saved games on.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => Debug.Log("Google Play Games: initialised");
        public static PlayGamesPlatform Activate() => Social.Active = Instance;
        public void Authenticate(Action<bool, string> callback) => user.Authenticate(callback);

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            double old;
            Achievements[achievementID] = Math.Max(progress, Achievements.TryGetValue(achievementID, out old) ? old : 0);
            Debug.Log("Google Play Games: achievement " + achievementID + " at " + Achievements[achievementID] + "%");
            callback(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            long old;
            Scores[board] = Scores.TryGetValue(board, out old) ? Math.Max(score, old) : score;
            Debug.Log("Google Play Games: score " + score + " reported to " + board + " (best " + Scores[board] + ")");
            callback(true);
        }

        /// <summary>
        /// Only logs; Google Play Games opens its achievements screen.
        /// </summary>
        public void ShowAchievementsUI() => Debug.Log("Google Play Games: would show the achievements (" + Achievements.Count + " reported)");
        /// <summary>
        /// Only logs; Google Play Games opens the leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI(string board) => Debug.Log("Google Play Games: would show the leaderboard " + board
            + (Scores.ContainsKey(board) ? " (best " + Scores[board] + ")" : " (no score)"));

        // For tests: sign out, deactivate and forget achievements, scores and events (saved game files stay).
        public static void Reset()
        {
            instance = null;
            Social.Active = null;
            Achievements.Clear();
            Scores.Clear();
            EventCounts.Clear();
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }

    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() => this;
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }

    public class EventsClient
    {
        /// <summary>
        /// Counts in memory only; Google Play Games sends the increment to its servers.
        /// </summary>
        public void IncrementEvent(string eventId, uint stepsToIncrement)
        {
            ulong count;
            PlayGamesPlatform.EventCounts.TryGetValue(eventId, out count);
            PlayGamesPlatform.EventCounts[eventId] = count + stepsToIncrement;
            Debug.Log("Google Play Games: event " + eventId + " +" + stepsToIncrement + " = " + (count + stepsToIncrement));
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy { UseLongestPlaytime, UseOriginal, UseUnmerged }
    public enum SavedGameRequestStatus { Success, AuthenticationError, InternalError }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public class SavedGameMetadataUpdate
    {
        public string Description { get; private set; }

        public class Builder
        {
            string description;
            public Builder WithUpdatedDescription(string text) { description = text; return this; }
            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate { Description = description };
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy strategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback);
    }

    // Saved games as files in the "cloud" folder under Application.persistentDataPath, for a signed-in player.
    class FileSavedGameClient : ISavedGameClient
    {
        class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
        }

        readonly ILocalUser user;
        public FileSavedGameClient(ILocalUser user) { this.user = user; }
        static string PathOf(string filename) => Path.Combine(Application.persistentDataPath, "cloud", filename);

        /// <summary>
        /// source and strategy are ignored, and no conflict can arise because the file is local,
        /// unlike Google Play Games, which keeps the data on its servers.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy strategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!user.authenticated)
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(filename)));
            if (!File.Exists(PathOf(filename)))
            {
                File.WriteAllBytes(PathOf(filename), new byte[0]);
            }
            callback(SavedGameRequestStatus.Success, new Metadata { Filename = filename });
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            // Writes the file with no sign-in check; the description is only logged, where Google
            // Play Games stores it with the saved game.
            File.WriteAllBytes(PathOf(metadata.Filename), data);
            Debug.Log("Google Play Games: saved game " + metadata.Filename + " committed, " + data.Length + " bytes (" + update.Description + ")");
            callback(SavedGameRequestStatus.Success, metadata);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback)
        {
            callback(SavedGameRequestStatus.Success, File.ReadAllBytes(PathOf(metadata.Filename)));
        }
    }
}

/*
 * Loads key=value lines into a dictionary once, in the first Localizer's Awake, and answers text
 * lookups from it; any later copy destroys its own GameObject, so instance keeps that table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Texts of the game's one language, read from Assets/Resources/Localization.txt (key=value lines) beside the game.
public class Localizer : MonoBehaviour
{
    public Font font;

    Dictionary<string, string> texts = new Dictionary<string, string>();

    //Singleton pattern
    public static Localizer instance = null;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Localization.txt")))
            {
                int separator = line.IndexOf('=');
                // A separator above 0 skips lines with no '=' or an empty key; a repeated key
                // keeps its last value, and "a=b=c" gives key a, value b=c.
                if (separator > 0)
                    texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    public Font GetLocalizedFont()
    {
        return font;
    }

    public float GetLocalizedScale()
    {
        return 1f;
    }

    public string GetLocalizedValue(string key)
    {
        string value;
        if (texts.TryGetValue(key, out value))
            return value;
        // A missing key comes back bracketed, e.g. "[txt Score]".
        return "[" + key + "]";
    }
}

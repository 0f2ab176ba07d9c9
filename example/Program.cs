// The start: does the host's part of Unity. Registers the scenes, starts at the main menu and runs the
// player loop on typed commands, one a line, until `quit` or the end of input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Main fills in for the engine's host: each typed line becomes a call on Host, and Host.Step
    /// and Host.Run advance the game's time.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // This is set before Scenes.Register and Host.Start, so any save path built from
            // Application.persistentDataPath (as SaveGame.GetPath builds it) uses this folder from
            // the first scene on.
            Application.persistentDataPath = Environment.GetEnvironmentVariable("BUGS_BALLNOID_DATA") ?? Path.Combine(Environment.CurrentDirectory, "savedata");
            Scenes.Register();
            Host.Start(0);
            string line;
            // QuitRequested is checked before each read, so after a quit command the loop ends
            // without waiting for another line; a null from ReadLine means input is exhausted.
            while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
            {
                // A false result means an unknown command or arguments that failed their guard, so
                // the usage line is printed and the loop goes on.
                if (!Run(line.Trim()))
                    Console.WriteLine("commands: click NAME | key Escape | hold left|right|none | touch X Y | release | wait SECONDS | focus off|on | show | quit");
            }
            // Skipped when a quit command already called Host.Quit, so Quit runs once whichever
            // way the loop ends.
            if (!Host.QuitRequested)
                Host.Quit();
        }

        /// <summary>
        /// When a case's when-guard fails, the switch falls through to the false return; for
        /// example "touch 1 x" fails F(2) and returns false.
        /// </summary>
        static bool Run(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return true;
            // Parsing with the invariant culture means "0.5" is read the same on every system
            // locale; "0,5" is rejected, because NumberStyles.Float does not allow thousands
            // separators.
            bool F(int i, out float f) => float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f);
            switch (w[0])
            {
                // The words are rejoined with single spaces, so "click Play  Again" looks for
                // "Play Again".
                case "click" when w.Length > 1:
                    if (!Host.Click(string.Join(" ", w.Skip(1))))
                        Console.WriteLine("no active button or toggle named " + string.Join(" ", w.Skip(1)));
                    return true;
                case "key" when w.Length > 1 && Enum.TryParse(w[1], out KeyCode key):
                    Host.PressKey(key);
                    return true;
                case "hold" when w.Length > 1:
                    // Any word other than left or right gives 0, so "none" and a misspelled side
                    // both stop the hold.
                    Host.HoldHorizontal(w[1] == "left" ? -1f : w[1] == "right" ? 1f : 0f);
                    return true;
                // Touch and release each advance one 1/30 s step, so the game runs a frame with
                // the new touch state before the next command.
                case "touch" when w.Length > 2 && F(1, out float x) && F(2, out float y):
                    Host.Touch(new Vector2(x, y));
                    Host.Step(1f / 30f);
                    return true;
                case "release":
                    Host.Release();
                    Host.Step(1f / 30f);
                    return true;
                case "wait" when w.Length > 1 && F(1, out float seconds):
                    Host.Run(seconds);
                    return true;
                case "focus" when w.Length > 1:
                    // Only "on" gives focus; any other word takes it away.
                    Host.Focus(w[1] == "on");
                    return true;
                case "show":
                    Show();
                    return true;
                case "quit":
                    Host.Quit();
                    return true;
            }
            return false;
        }

        /// <summary>The screen as text: the scene, every active Text by object name, every shown sprite by name and position.</summary>
        public static void Show()
        {
            Console.WriteLine("== scene " + Host.ActiveScene + ", time scale " + Time.timeScale);
            // Only enabled Texts with some text are listed, and their line breaks become " | ", so
            // each Text prints on one line.
            foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
                if (t.enabled && !string.IsNullOrEmpty(t.text))
                    Console.WriteLine("text " + t.name + ": " + t.text.Replace("\n", " | "));
            // These are the same kinds of control, enabled and interactable, that a click command
            // can name.
            foreach (Selectable s in UnityEngine.Object.FindObjectsOfType<Selectable>())
                if (s.enabled && s.interactable && (s is Button || s is Toggle))
                    Console.WriteLine((s is Toggle tg ? "toggle " + (tg.isOn ? "[x] " : "[ ] ") : "button ") + s.name);
            foreach (SpriteRenderer r in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>())
                if (r.enabled)
                    Console.WriteLine("sprite " + r.name + (r.sprite != null ? " [" + r.sprite.name + "]" : "") + " at " + (Vector2)r.transform.position);
        }
    }
}

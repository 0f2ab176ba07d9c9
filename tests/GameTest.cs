// The tests' start: a fresh data folder, the example's scenes, and the main menu, as a player's launch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppodealAds.Unity.Api;
using Example;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Each test object gets its own folder under the temp path, so saves never carry from one test
    /// to the next. Every Launch in the same test reuses it.
    /// </summary>
    protected readonly string data = Path.Combine(Path.GetTempPath(), "bugs-ballnoid-tests", Guid.NewGuid().ToString("N"));
    protected readonly List<string> log = new List<string>();

    protected GameTest()
    {
        // The log is hooked before the first Launch so that startup messages also reach NoErrors.
        Host.Log = line => log.Add(line);
        Launch();
    }

    /// <summary>Starts the game as a new process would: engine and services reset, the same data folder.</summary>
    protected void Launch()
    {
        // All static state is reset before the data path is set again. A relaunch then sees only
        // what the earlier run saved in the folder.
        Host.Reset();
        PlayGamesPlatform.Reset();
        Appodeal.Reset();
        UnityPurchasing.PayForTests = false;
        Application.persistentDataPath = data;
        Scenes.Register();
        Host.Start(0);
        // The start scene gets 2.5 s of game time before any click.
        Wait(2.5f);
    }

    public void Dispose()
    {
        Host.Reset();
        // Host is reset first. The recursive delete then removes the folder with everything the
        // game saved in it.
        Directory.Delete(data, true);
    }

    protected static void Wait(float seconds) => Host.Run(seconds);

    /// <summary>Opens level n by Play, as after n was last played (the levels before it need not be won); waits for its start dialog.</summary>
    protected static void StartLevel(int n)
    {
        PlayerPrefs.SetInt("LastPlayedLvl", n);
        Click("Play");
        Wait(1f);
        // Level n lives in scene n + 1, with scene 0 as the main menu. Level 5, for example, is
        // scene 6.
        Assert.Equal(n + 1, Host.ActiveScene);
    }

    /// <summary>Runs the game until cond holds (looked at every tenth of a second), at most seconds; tells whether it held.</summary>
    protected static bool WaitUntil(Func<bool> cond, float seconds)
    {
        // This takes steps of 0.1 s, so 1 s is about ten steps. The final check lets a condition
        // that comes true on the last step still count.
        for (float t = 0f; t < seconds && !cond(); t += 0.1f)
            Wait(0.1f);
        return cond();
    }

    protected static void Click(string name) => Assert.True(Host.Click(name), "no active button " + name);

    protected static bool Shown(string name) => GameObject.Find(name) != null;

    protected static string TextOf(string name) => UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.name == name).text;

    protected static GlobalCtrl Global => GlobalCtrl.instance;

    /// <summary>Coins the player has, as the game itself would have saved them.</summary>
    protected static void GiveCoins(int coins)
    {
        Global.CheckCoins();
        // AddCoins takes a difference: going from 25 to 60 adds 35, and a larger current count
        // gives a negative amount.
        Global.AddCoins(coins - Global.saveData.coins);
        Wait(0.1f);
    }

    /// <summary>
    /// Only log lines beginning with "Error" or "Exception" fail a test.
    /// </summary>
    protected void NoErrors() => Assert.DoesNotContain(log, l => l.StartsWith("Error") || l.StartsWith("Exception"));
}

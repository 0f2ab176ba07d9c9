// The main menu: launch, settings, shops, rate us.
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void LaunchShowsMainMenuSignsInAndPlaysMenuMusic()
    {
        // Nothing is launched here, so these checks read the state the game is in when the test
        // starts: main panel shown, sign-in done, the first audio source playing, disablerUI
        // inactive and no rating prompt.
        Assert.True(Shown("MainPanel"));
        // Only the prefix is matched, so the text after it may vary.
        Assert.Contains(log, l => l.StartsWith("Buddy on lvl "));
        Assert.True(Global.GetAuthState());
        Assert.True(Global.GetComponents<AudioSource>()[0].isPlaying);
        Assert.False(Global.disablerUI.activeSelf);
        Assert.False(Shown("RateUs"));
        NoErrors();
    }

    [Fact]
    public void RateUsShowsOnTheSecondLaunchOnly()
    {
        // This extra launch is expected to bring up the rating prompt, since the first test sees
        // no prompt without one.
        Launch();
        Assert.True(Shown("RateUs"));
        // Clicking Rate closes the prompt and logs an OpenURL call; the next launch then no longer
        // shows it.
        Click("Rate");
        Assert.False(Shown("RateUs"));
        Assert.Contains(log, l => l.Contains("OpenURL"));
        Launch();
        Assert.False(Shown("RateUs"));
    }

    [Fact]
    public void ALaunchAfterTheDeviceLanguageChangedStartsAsUsual()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // Removing the stored preferences makes the next launch start without settings, so the
            // Arabic culture is active for that launch and the English one for the launch after
            // it.
            File.Delete(Path.Combine(data, "PlayerPrefs.json"));
            CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
            Launch();
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Launch();
        }
        finally
        {
            // Restored in finally so a failing launch cannot leave the changed culture behind for
            // later tests.
            CultureInfo.CurrentCulture = culture;
        }
        // The prompt appearing shows that the second launch read what the first one stored under
        // the other culture.
        Assert.True(Shown("RateUs"));
        NoErrors();
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Click("Quit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void SettingsAreStoredByBackAndReadOnTheNextLaunch()
    {
        Click("Settings");
        // Music, Buttons, SpeedUp and Hard each change one setting, and Back is the click expected
        // to store them.
        Click("Music");
        Click("Buttons");
        Click("SpeedUp");
        Click("Hard");
        Click("Back");
        Assert.True(Shown("MainPanel"));
        Launch();
        // After the relaunch the values come back from storage: control type 1, platform speed 2,
        // difficulty 2, a music volume at or below -80, and the menu music not playing.
        Assert.Equal(1, GlobalCtrl.controlType);
        Assert.Equal(2, GlobalCtrl.platformSpeed);
        Assert.Equal(2, GlobalCtrl.difficultLevel);
        Assert.True(PlayerPrefs.GetFloat("MusicVolume", 0) <= -80);
        Assert.False(Global.GetComponents<AudioSource>()[0].isPlaying);
    }
}

public class ShopTests : GameTest
{
    [Fact]
    public void BuyingAPlatformAsksFirstThenTakesCoinsUnlocksChoosesAndSaves()
    {
        GiveCoins(100);
        Click("Shop");
        Click("Platform 2");
        // Picking a locked platform with enough coins opens a confirmation and pauses play through
        // a time scale of 0.
        Assert.True(Shown("Confirmation"));
        Assert.Equal(0f, Time.timeScale);
        // Declining keeps all 100 coins and leaves platform index 1 locked, which shows the button
        // "Platform 2" maps to index 1.
        Click("No");
        Assert.Equal(100, Global.saveData.coins);
        Assert.False(Global.CheckPlatform(1));
        Click("Platform 2");
        Click("Yes");
        Assert.Equal(1f, Time.timeScale);
        // Confirming resumes time, charges 60 coins (100 to 40), unlocks index 1 and selects it.
        Assert.Equal(40, Global.saveData.coins);
        Assert.True(Global.CheckPlatform(1));
        Assert.Equal(1, Global.GetChosenPlatform());
        Click("Platform 0");
        // Choosing the first platform reports -1; clicking the bought one again selects it without
        // a second charge, and the coins and the choice both survive the relaunch.
        Assert.Equal(-1, Global.GetChosenPlatform());
        Click("Platform 2");
        Launch();
        Assert.Equal(40, Global.saveData.coins);
        Assert.Equal(1, Global.GetChosenPlatform());
    }

    [Fact]
    public void NoAdsIsBoughtOnce()
    {
        GiveCoins(250);
        Click("Shop");
        Click("NoAds");
        Click("Yes");
        // NoAds takes 200 of the 250 coins and sets the ads flag to 1.
        Assert.Equal(1, Global.saveData.ads);
        Assert.Equal(50, Global.saveData.coins);
    }

    [Fact]
    public void TooFewCoinsOpensTheMoneyShopWhosePurchaseAnswersUnpaid()
    {
        Click("Shop");
        // With no coins given, the platform cannot be paid for, so the money shop opens instead of
        // the confirmation and play is paused.
        Click("Platform 6");
        Assert.False(Shown("Confirmation"));
        Assert.True(Shown("MoneyShopPanel"));
        Assert.Equal(0f, Time.timeScale);
        int coins = Global.saveData.coins;
        // Without PayForTests the purchase is declined, so the coin count is unchanged and the
        // decline is logged.
        Click("BuyMediumPack");
        Assert.Equal(coins, Global.saveData.coins);
        Assert.Contains(log, l => l.Contains("PaymentDeclined"));
        // Escape closes the money shop and sets the time scale back to 1.
        Host.PressKey(KeyCode.Escape);
        Assert.False(Shown("MoneyShopPanel"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void APaidPackHandsItsCoinsToTheSave()
    {
        GiveCoins(10);
        Click("Shop");
        Click("Platform 6");
        // With this flag set the purchase goes through: the large pack adds 1500 to the 10 given
        // coins, and the total is read back after a relaunch.
        UnityEngine.Purchasing.UnityPurchasing.PayForTests = true;
        Click("BuyLargePack");
        Assert.Equal(1510, Global.saveData.coins);
        Launch();
        Assert.Equal(1510, Global.saveData.coins);
    }
}

public class ProgressTests : GameTest
{
    [Fact]
    public void TheEncryptedLocalSaveIsLoadedOnTheNextLaunch()
    {
        GiveCoins(123);
        string file = Path.Combine(data, "SaveGame.dat");
        // The field name must not appear in plain text in the save file, yet the next launch still
        // reads the 123 coins back from it.
        Assert.DoesNotContain("coins", File.ReadAllText(file));
        Launch();
        Assert.Equal(123, Global.saveData.coins);
    }

    [Fact]
    public void CoinsChangedBehindTheSaveArePutBackButNotWhenTheSaveFailed()
    {
        GiveCoins(20);
        // Coins written straight into memory without a save are put back to the saved 20 by
        // CheckCoins.
        Global.saveData.coins = 5000;
        Global.CheckCoins();
        Assert.Equal(20, Global.saveData.coins);

        File.Delete(Path.Combine(data, "SaveGame.dat"));
        // A directory in place of the save file makes the next save fail, so the 30 coins exist
        // only in memory; CheckCoins keeps them and an error is logged.
        Directory.CreateDirectory(Path.Combine(data, "SaveGame.dat"));
        GiveCoins(30);
        Global.CheckCoins();
        Assert.Equal(30, Global.saveData.coins);
        Assert.Contains(log, l => l.StartsWith("Error"));
    }

    [Fact]
    public void TheCloudSaveRestoresProgressWhenTheLocalOneIsGone()
    {
        GiveCoins(77);
        // With both the local save and the settings gone, the 77 coins come from the cloud copy,
        // and the launch writes a new local save file.
        File.Delete(Path.Combine(data, "SaveGame.dat"));
        File.Delete(Path.Combine(data, "PlayerPrefs.json"));
        Launch();
        Assert.Equal(77, Global.saveData.coins);
        Assert.True(File.Exists(Path.Combine(data, "SaveGame.dat")));
    }

    [Fact]
    public void LeaderboardAndAchievementsButtonsShowTheirPages()
    {
        Click("Leaderboard");
        Click("Achievements");
        // Both buttons are checked through the lines they log rather than through a page on
        // screen.
        Assert.Contains(log, l => l.Contains("would show the leaderboard"));
        Assert.Contains(log, l => l.Contains("would show the achievements"));
    }
}

public class MapTests : GameTest
{
    /// <summary>
    /// GameObject.Find returns null for a missing name, so GetComponent then throws.
    /// </summary>
    static Button Level(int n) => GameObject.Find("Level " + n).GetComponent<Button>();

    [Fact]
    public void OnlyLevelsAfterStarredOnesOpenAndAClickLoadsTheLevel()
    {
        // Two stars on level 1 are saved before the map opens, and the short wait comes before the
        // click.
        Global.UpdateStars(1, 2, 40f, 0, 0, 0, 0, 0);
        Wait(0.1f);
        Click("Map");
        Wait(0.5f);
        Assert.Equal(1, Host.ActiveScene);
        // Level 2 is opened by level 1's stars while level 3 stays locked; level 1 shows its
        // second star but not its third.
        Assert.True(Level(1).interactable);
        Assert.True(Level(2).interactable);
        Assert.False(Level(3).interactable);
        Assert.True(Shown("Level 1 star 2"));
        Assert.False(Shown("Level 1 star 3"));
        // NextSeason swaps season 1's page for season 2's; Back from there returns to season 1
        // rather than the menu, so the Level 2 button can still be clicked.
        Click("NextSeason");
        Assert.True(Shown("Season 2"));
        Assert.False(Shown("Season 1"));
        Click("Back");
        Click("Level 2");
        Wait(0.5f);
        Assert.Equal(3, Host.ActiveScene);
    }

    [Fact]
    public void BackFromTheFirstSeasonReturnsToTheMainMenu()
    {
        Click("Map");
        Wait(0.5f);
        // Losing and regaining focus must leave the music playing.
        Host.Focus(false);
        Host.Focus(true);
        Assert.True(Global.GetComponents<AudioSource>()[0].isPlaying);
        // Back on the first season leaves map scene 1 for menu scene 0.
        Click("Back");
        Wait(0.5f);
        Assert.Equal(0, Host.ActiveScene);
        Assert.True(Shown("MainPanel"));
    }
}

// Play on the brick levels (kind 1: level 1) and the infinity level (kind 5: level 5): continue, start,
// platform control, ball and bricks, bonuses, win, lose, pause, the bonus shop, the buddy and ads.
using System;
using System.Linq;
using System.Threading.Tasks;
using GooglePlayGames;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>What the level tests look at: the level's GameControl, player, bricks and balls.</summary>
public abstract class LevelTest : GameTest
{
    /// <summary>
    /// Each read searches the loaded scenes again, so after TryAgain, LoadLevel or a relaunch it
    /// returns the current level's GameControl.
    /// </summary>
    protected static GameControl Game => UnityEngine.Object.FindObjectOfType<GameControl>();

    protected static PlayerController Player => UnityEngine.Object.FindObjectOfType<PlayerController>();

    /// <summary>
    /// The platform is the player's first child, and its position, width scale and sprite are read
    /// from it rather than from the player object.
    /// </summary>
    protected static Transform Platform => Player.transform.GetChild(0);

    protected static BrickSpawn Spawn => UnityEngine.Object.FindObjectOfType<BrickSpawn>();

    /// <summary>Every brick of the level, smashed (inactive) ones included.</summary>
    protected static BrickScript[] Bricks => Spawn.GetComponentsInChildren<BrickScript>(true);

    /// <summary>
    /// Bricks includes inactive bricks, so a smashed brick can still be looked up here. Single
    /// throws if no brick, or more than one, lies within 0.1 of the point on both axes.
    /// </summary>
    protected static BrickScript BrickAt(float x, float y) =>
        Bricks.Single(b => Mathf.Abs(b.transform.position.x - x) < 0.1f && Mathf.Abs(b.transform.position.y - y) < 0.1f);

    /// <summary>
    /// Without the include-inactive flag, only active balls are returned.
    /// </summary>
    protected static BallScript[] Balls => GameObject.FindGameObjectWithTag("BallsInGame").GetComponentsInChildren<BallScript>();

    /// <summary>
    /// Single throws when two or more balls are in play, so only tests that keep one ball read
    /// this.
    /// </summary>
    protected static Vector2 BallVelocity => Balls.Single().GetComponent<Rigidbody2D>().velocity;

    /// <summary>The game's autoplay: the platform follows the lowest ball.</summary>
    protected static void Autoplay() => Player.ballsForAutoPlay = GameObject.FindGameObjectWithTag("BallsInGame");

    /// <summary>Smashes every breakable brick but keep, the detonator last (its blast finds no brick left to hit).</summary>
    protected static void SmashAllBut(BrickScript keep)
    {
        // OrderBy on a bool puts false before true, so every detonator is smashed after all the
        // other bricks.
        foreach (BrickScript b in Bricks.Where(b => b.breakeble && b != keep).OrderBy(b => b.detonator))
            b.SmashTest();
        Wait(0.2f);
    }

    /// <summary>Seeds Random so that its next Range(0, 1) is above (or not above) 0.5.</summary>
    protected static void SeedNextRandom(bool high)
    {
        // Tries seeds 1, 2, 3 and so on, keeping the first seed whose first draw falls on the
        // wanted side. For example, if seed 1 draws 0.3 and high is true, seed 2 is tried next.
        for (int seed = 1; ; seed++)
        {
            UnityEngine.Random.InitState(seed);
            if (UnityEngine.Random.Range(0f, 1f) > 0.5f == high)
            {
                // The check above used up that draw, so the same seed is set again and the game's
                // next Range(0, 1) draws the very value just tested. Call this right before the
                // action whose random choice it should steer.
                UnityEngine.Random.InitState(seed);
                return;
            }
        }
    }

    /// <summary>Lets every ball of the level fall past the platform, which is left alone (3 balls, about 6 s each).</summary>
    protected static void LoseAllBalls()
    {
        // Each pass launches one ball and waits up to 15 s for it to be gone: either Start shows
        // again for the next ball, or time has slowed after the last one.
        for (int i = 0; i < 3; i++)
        {
            Click("Start");
            Assert.True(WaitUntil(() => Shown("Start") || Time.timeScale < 1f, 15f));
        }
        // A time scale of zero is the level's end state, and the callers then look for the won or
        // loose menu.
        Assert.True(WaitUntil(() => Time.timeScale == 0f, 3f));
    }
}

/// <summary>
/// Each test starts in the main menu of a fresh launch made by the GameTest constructor, with its
/// own empty data folder. The assembly disables parallel tests, so the static Host, Global and
/// PlayerPrefs state is never used by two tests at once.
/// </summary>
public class LevelTests : LevelTest
{
    /// <summary>
    /// The scene index is the level number plus one, as StartLevel asserts. Play opens level 1
    /// (scene 2) on fresh data, level 2 after level 1 is won and the game relaunched, and level 5
    /// after level 5 was only played and then left by the pause menu.
    /// </summary>
    [Fact]
    public void PlayContinuesAtTheLevelAfterTheLastOneWon()
    {
        Click("Play");
        Wait(0.5f);
        Assert.Equal(2, Host.ActiveScene);
        Game.testWin = true;
        Wait(3.5f);
        Click("MainMenu");
        Wait(0.5f);
        Assert.Equal(0, Host.ActiveScene);
        // Launch keeps the data folder, so only what the game saved survives into the relaunch.
        Launch();
        Click("Play");
        Wait(0.5f);
        Assert.Equal(3, Host.ActiveScene);
        Global.LoadLevel(5);
        Wait(0.5f);
        Host.PressKey(KeyCode.Escape);
        Click("PauseMainMenu");
        Wait(0.5f);
        Click("Play");
        Wait(0.5f);
        Assert.Equal(6, Host.ActiveScene);
    }

    [Fact]
    public void LevelStartShowsNumberTasksAndChosenSkinAndStartLaunchesTheBall()
    {
        // Platform index 2, unlocked and chosen before the level opens, must show the sprite named
        // platform 3.
        Global.UnlockPlatform(2, 0);
        Global.ChosePlatform(2);
        StartLevel(1);
        Assert.Equal("Level 1", TextOf("LevelText"));
        Assert.Equal("Smash all the bricks", TextOf("TasksText").Trim());
        Assert.Equal("platform 3", Platform.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(Vector2.zero, BallVelocity);
        // No Wait follows the click, so the ball must already move upward when the click returns.
        Click("Start");
        Assert.False(Shown("StartDialog"));
        Assert.True(BallVelocity.y > 5f);
        NoErrors();
    }

    [Fact]
    public void PlatformFollowsTouchAndKeyboardAndTheReverseDebuffMirrorsThem()
    {
        StartLevel(1);
        Click("Start");
        // The platform follows the touched x (1.8, compared after rounding to one decimal), and
        // holding left drives it to -2.4. With reversed control, the same touch lands at the
        // mirrored -1.8.
        Host.Touch(new Vector2(1.8f, -4f));
        Wait(0.6f);
        Assert.Equal(1.8f, Platform.position.x, 1);
        Host.Release();
        Host.HoldHorizontal(-1f);
        Wait(0.6f);
        Assert.Equal(-2.4f, Platform.position.x, 1);
        Host.HoldHorizontal(0f);
        Player.ReverseControl(5f);
        Host.Touch(new Vector2(1.8f, -4f));
        Wait(0.6f);
        Assert.Equal(-1.8f, Platform.position.x, 1);
        Host.Release();
    }

    [Fact]
    public void ButtonControlChosenInSettingsDrivesThePlatformToTheEdgeAtTheChosenSpeed()
    {
        // These settings are changed from the main menu before the level opens: button control,
        // and speed lowered by one step.
        Click("Settings");
        Click("Buttons");
        Click("SpeedDown");
        Click("Back");
        StartLevel(1);
        Assert.True(Shown("TouchLeft"));
        Click("Start");
        // A touch at x 0.6 still carries the platform all the way to the 2.4 edge, so under button
        // control a touch drives the platform rather than being followed by it.
        Host.Touch(new Vector2(0.6f, -4f));
        Wait(0.2f);
        float slow = Platform.position.x;
        Wait(0.6f);
        Assert.Equal(2.4f, Platform.position.x, 1);
        Host.Release();
        // 5f * 0.2f = 1.0 is how far a platform moving 5 units a second gets in the first 0.2 s.
        // The slowed platform must therefore have moved between 0.1 and 1.0.
        Assert.InRange(slow, 0.1f, 5f * 0.2f);
    }

    /// <summary>
    /// With autoplay on, the first brick hit is the one at (2.4, 3.1). The ball must then turn down
    /// with one brick fewer left, bounce left off the wall beyond x 2.5, bounce up off the platform
    /// below y 0, and stay in play.
    /// </summary>
    [Fact]
    public void BallBouncesOffABrickItSmashesTheWallAndThePlatform()
    {
        StartLevel(1);
        Autoplay();
        int left = Spawn.GetBricksLeft();
        BrickScript sand = BrickAt(2.4f, 3.1f);
        Click("Start");
        Assert.True(WaitUntil(() => !sand.gameObject.activeSelf, 2f));
        Assert.True(BallVelocity.y < 0f);
        Assert.Equal(left - 1, Spawn.GetBricksLeft());
        Assert.True(WaitUntil(() => BallVelocity.x < 0f, 1f));
        Assert.True(Balls.Single().transform.position.x > 2.5f);
        Assert.True(WaitUntil(() => BallVelocity.y > 0f, 2f));
        Assert.True(Balls.Single().transform.position.y < 0f);
        Wait(1f);
        Assert.Single(Balls);
        NoErrors();
    }

    [Fact]
    public void CaughtBonusesSplitAndChangeTheBallsPayCoinsAndWidenThePlatform()
    {
        // Seeded before the level is built, so that the bonus layout repeats on every run; the
        // first step relies on coins[1] lying off to the side.
        UnityEngine.Random.InitState(1);
        StartLevel(1);
        Transform bonuses = GameObject.FindGameObjectWithTag("Bonuses").transform;
        BonusScript[] coins = Bricks.SelectMany(b => b.GetComponentsInChildren<BonusScript>()).Where(b => b.bonus == BonusScript.BonusType.Coin).ToArray();
        int cost = coins[0].coinCost;

        // The platform waits at x 0 with the ball: a coin falling at the side goes past it, pays nothing and is gone.
        coins[1].GetComponentInParent<BrickScript>().SmashTest();
        Assert.True(WaitUntil(() => bonuses.childCount == 0, 8f));
        Assert.Equal("+ 0", TextOf("LevelCoins"));
        Assert.Single(Balls);

        // The game's autoplay, led by the falling bonus, puts the platform under each in turn.
        Player.ballsForAutoPlay = bonuses.gameObject;
        // Single throws unless exactly one brick holds each bonus type, and the coin brick is
        // appended last. Split is caught before RockBall, and the checks below expect all three
        // balls to be rock.
        BrickScript[] caught = new[] { BonusScript.BonusType.Split, BonusScript.BonusType.RockBall, BonusScript.BonusType.PlatformScale }
            .Select(t => Bricks.Single(b => b.GetComponentsInChildren<BonusScript>().Any(s => s.bonus == t)))
            .Append(coins[0].GetComponentInParent<BrickScript>()).ToArray();
        foreach (BrickScript brick in caught)
        {
            brick.SmashTest();
            // Each bonus is waited out before the next brick is smashed, so the autoplay follows
            // one falling bonus at a time.
            Assert.True(WaitUntil(() => bonuses.childCount == 0, 8f));
        }
        Assert.Equal(3, Balls.Length);
        Assert.All(Balls, b => Assert.Equal(BallScript.BallType.Rock, b.ballType));
        Assert.Equal("+ " + cost, TextOf("LevelCoins"));
        Player.ballsForAutoPlay = null;
        Wait(0.1f);
        Assert.Equal(1.5f, Platform.localScale.x, 2);
        Assert.True(Shown("ScaleUpBuff"));
    }

    [Fact]
    public void MoreCoinsThanFreeBricksFillEveryFreeBrickWithoutHanging()
    {
        StartLevel(1);
        CoinPlacer placer = UnityEngine.Object.FindObjectOfType<CoinPlacer>();
        placer.coinsOnLvl = 1000;
        // The clone carries coinsOnLvl 1000 and is expected to place that many coins when it
        // starts, far more than the level's free bricks.
        UnityEngine.Object.Instantiate(placer.gameObject, placer.transform.parent);
        // The run goes on another task with a 10 s limit, so an endless placing loop fails this
        // assertion instead of stalling the whole test run.
        Assert.True(Task.Run(() => Wait(0.1f)).Wait(10000), "placing more coins than free bricks hangs");
        // Every breakable brick must then carry a BonusScript in its second-to-last child.
        Assert.All(Bricks.Where(b => b.breakeble), b => Assert.NotNull(b.transform.GetChild(b.transform.childCount - 2).GetComponent<BonusScript>()));
    }

    [Fact]
    public void WinningByRealPlayShowsStarsScoreCoinsSavesThemReportsAndGoesOn()
    {
        StartLevel(1);
        // The brick kept is the one the served ball hits first, so one Start wins the level within
        // a couple of seconds.
        BrickScript last = BrickAt(2.4f, 3.1f);
        SmashAllBut(last);
        Assert.Equal(1, Spawn.GetBricksLeft());
        Click("Start");
        Assert.True(WaitUntil(() => Shown("WonHolder"), 3f));
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shown("Star3"));
        // WonCoins reads "+ N", and Substring(2) drops the plus sign and the space before parsing.
        int coins = int.Parse(TextOf("WonCoins").Substring(2));
        Assert.True(coins > 0);
        Wait(3f);
        // Save arrays are zero-based, so index 0 is level 1. The saved time must fall between 1
        // and 2 s, and the saved coin total must equal exactly the coins shown.
        Assert.Equal(3, Global.saveData.stars[0]);
        Assert.InRange(Global.saveData.times[0], 1f, 2f);
        Assert.Equal(1, Global.saveData.difficult[0]);
        Assert.Equal(coins, Global.saveData.coins);
        // The score saved for level 1 must match both the won menu and the value posted to the
        // leaderboard.
        int score = Global.GetSavedScore(1);
        Assert.Equal("Score " + score, TextOf("Score"));
        Assert.True(Shown("NewRecord"));
        Assert.Equal(score, PlayGamesPlatform.Scores["LEADERBOARD_ID_SCORE"]);
        Assert.Equal(100, PlayGamesPlatform.Achievements["ACHIEVEMENT_ID_FAST_LEVEL"]);
        Click("NextLevel");
        Wait(0.5f);
        Assert.Equal(3, Host.ActiveScene);
        Assert.Equal("Level 2", TextOf("LevelText"));
        NoErrors();
    }

    [Fact]
    public void TheInfinityLevelIsWonWhenTheLastBallIsLostWithStarsBySurvivalTime()
    {
        StartLevel(5);
        Assert.Equal("Survive as long as you can", TextOf("TasksText"));
        LoseAllBalls();
        // On level 5, losing the last ball brings up the won menu, not the loose menu, and a quick
        // loss earns only one star.
        Assert.True(WaitUntil(() => Shown("WonHolder"), 1f));
        Assert.False(Shown("LooseHolder"));
        Assert.True(Shown("Star1"));
        Assert.False(Shown("Star2"));
        Wait(3f);
        // playTime is private, so it is read by reflection to rebuild the saved value.
        float played = (float)typeof(GameControl).GetField("playTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Game);
        Assert.Equal(1, Global.saveData.stars[4]);
        // Level 5's times slot stores 1500 / playTime^0.3, matched to three decimals. For example,
        // 20 s played gives 20^0.3 ≈ 2.456, and 1500 / 2.456 ≈ 610.6.
        Assert.Equal(1500f / Mathf.Pow(played, 0.3f), Global.saveData.times[4], 3);
        Click("TryAgain");
        Wait(0.2f);
        Assert.False(Shown("WonHolder"));
        Assert.True(Shown("StartDialog"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void LosingTheLastBallOpensTheLooseMenuWhoseShopSellsABallAfterYes()
    {
        // The player has 60 coins before the loss. Saying No must keep all 60; saying Yes must
        // take 50, close the loose menu, restore normal time and leave one ball ready to launch.
        GiveCoins(60);
        StartLevel(1);
        LoseAllBalls();
        Assert.True(Shown("LooseHolder"));
        Assert.False(Shown("WonHolder"));
        Wait(1.2f);
        Click("BuyBall");
        Assert.True(Shown("Confirmation"));
        Click("No");
        Assert.False(Shown("Confirmation"));
        Assert.Equal(60, Global.saveData.coins);
        Click("BuyBall");
        Click("Yes");
        Assert.Equal(10, Global.saveData.coins);
        Assert.False(Shown("LooseHolder"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Single(Balls);
        Click("Start");
        Assert.True(BallVelocity.y > 5f);
    }

    [Fact]
    public void TryAgainAfterALossRestartsTheLevelAndMainMenuLeavesIt()
    {
        StartLevel(1);
        int all = Spawn.GetBricksLeft();
        // One brick is smashed first so the restart can be seen to bring it back: the count after
        // TryAgain must match the count taken at the start.
        Bricks.First(b => b.breakeble).SmashTest();
        Click("Start");
        // testLoose forces the loss, and the 1.5 s wait lets the loose menu appear before its
        // buttons are used.
        Game.testLoose = true;
        Wait(1.5f);
        Assert.True(Shown("LooseHolder"));
        Click("TryAgain");
        Wait(0.1f);
        Assert.False(Shown("LooseHolder"));
        Assert.True(Shown("StartDialog"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(all, Spawn.GetBricksLeft());
        Assert.Equal(Vector2.zero, BallVelocity);
        Game.testLoose = true;
        Wait(1.5f);
        Click("MainMenu");
        Wait(0.5f);
        Assert.Equal(0, Host.ActiveScene);
    }

    [Fact]
    public void AFreeBallIsGivenForAWatchedRewardedVideoThenHiddenUntilItsDatePasses()
    {
        StartLevel(1);
        Game.testLoose = true;
        Wait(1.5f);
        // The free ball is offered on the first loss. Clicking it shows a rewarded video, adds a
        // ball and closes the loose menu, leaving the saved coins between 7 and 12.
        Assert.True(Shown("FreeBall"));
        int balls = Balls.Length;
        Click("FreeBall");
        Assert.Contains(log, l => l.Contains("Appodeal: showing rewarded video"));
        Assert.InRange(Global.saveData.coins, 7, 12);
        Assert.False(Shown("LooseHolder"));
        Assert.Equal(balls + 1, Balls.Length);
        Game.testLoose = true;
        Wait(1.5f);
        Assert.False(Shown("FreeBall"));
        // PlayerPrefs survive Launch, so setting LastDate 0.04 days back and relaunching must
        // bring the offer back.
        PlayerPrefs.SetString("LastDate", DateTime.Now.AddDays(-0.04).ToString());
        Launch();
        StartLevel(1);
        Game.testLoose = true;
        Wait(1.5f);
        Assert.True(Shown("FreeBall"));
        // A rewarded video closed without finishing must not count as rewarded.
        Advertising.instance.onRewardedVideoClosed(false);
        Assert.False(Advertising.instance.IsRewarded());
    }

    [Fact]
    public void EscapeOrLostFocusPausesWithBlurAndUnpauseOrEscapeResumes()
    {
        StartLevel(1);
        Click("Start");
        // Escape pauses the game: time stops, blur turns on, and the ball stays put over a second
        // of waiting. A second Escape undoes all of these.
        Host.PressKey(KeyCode.Escape);
        Wait(0.5f);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Camera.main.GetComponent<BlurOptimized>().enabled);
        Assert.True(Shown("PauseHolder"));
        Vector3 ball = Balls.Single().transform.position;
        Wait(1f);
        Assert.Equal(ball, Balls.Single().transform.position);
        Host.PressKey(KeyCode.Escape);
        Wait(0.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Camera.main.GetComponent<BlurOptimized>().enabled);
        Assert.False(Shown("PauseHolder"));
        // Losing focus stops time at once, with no Wait; the pause menu is expected once focus
        // returns.
        Host.Focus(false);
        Assert.Equal(0f, Time.timeScale);
        Host.Focus(true);
        Wait(0.5f);
        Assert.True(Shown("PauseHolder"));
        Click("Unpause");
        Wait(0.5f);
        Assert.Equal(1f, Time.timeScale);
        Host.PressKey(KeyCode.Escape);
        Wait(0.5f);
        Click("PauseMainMenu");
        Wait(0.5f);
        Assert.Equal(0, Host.ActiveScene);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void SideMenuSlowsTimeHidesByItselfAndSellsAGunAndBallsThatGrowOrOpensTheMoneyShop()
    {
        // The player starts with 110 coins. The gun costs 30 (110 to 80), and two power-ball buys
        // spend the remaining 80; after that, BuyGun with no coins opens the money shop instead.
        GiveCoins(110);
        StartLevel(1);
        Click("Start");
        Click("SideMenu");
        // The side menu halves time while it is open and closes by itself, so 10.5 s later time is
        // back to normal.
        Assert.Equal(0.5f, Time.timeScale);
        Wait(10.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(WaitUntil(() => Shown("Start"), 10f));
        Click("Start");
        Click("SideMenu");
        Wait(0.5f);
        Click("BuyGun");
        Assert.Equal(80, Global.saveData.coins);
        Assert.Equal(1, Global.GetGunLvl());
        Wait(0.5f);
        Assert.Equal(1f, Time.timeScale);
        // The bought gun must smash the bricks at x ±0.8 on row y 3.1 within 1.5 s.
        BrickScript left = BrickAt(-0.8f, 3.1f), right = BrickAt(0.8f, 3.1f);
        Assert.True(WaitUntil(() => !left.gameObject.activeSelf && !right.gameObject.activeSelf, 1.5f));
        Assert.Equal(1f / 9f, GameObject.Find("BuyGun").GetComponent<BonusItem>().power.value, 3);
        Autoplay();
        Click("SideMenu");
        Assert.Equal(0.5f, Time.timeScale);
        Click("BuyPowerBall");
        Click("BuyPowerBall");
        Assert.Equal(0, Global.saveData.coins);
        // Ball level 2 turns the single ball into a Shuriken with a damage multiplier of 1.1.
        Assert.Equal(2, Global.GetBallLvl());
        BallScript ball = Balls.Single();
        Assert.Equal(BallScript.BallType.Shuriken, ball.ballType);
        Assert.Equal(1.1f, ball.damageMultiplier, 3);
        Click("BuyGun");
        Assert.True(Shown("MoneyShopPanel"));
        Assert.Equal(1, Global.GetGunLvl());
        Click("CloseMoneyShop");
        Assert.True(WaitUntil(() => Time.timeScale == 1f, 1f), "time stays slowed after a quick buy");
    }

    [Fact]
    public void TheBuddyShowsOnItsLevelOnlyAndAClickSavesItFound()
    {
        // BuggyLocation set to 1 before a relaunch puts the buddy on level 2 only. It is absent on
        // level 1, clickable on level 2, and gone from level 2 once found.
        PlayerPrefs.SetInt("BuggyLocation", 1);
        Launch();
        StartLevel(1);
        Assert.False(Shown("Buddy"));
        Global.LoadLevel(2);
        Wait(1f);
        Click("Buddy");
        Assert.Equal(1, Global.saveData.buddyFound);
        Assert.Equal(100, PlayGamesPlatform.Achievements["ACHIEVEMENT_ID_BUDDY"]);
        Global.LoadLevel(2);
        Wait(1f);
        Assert.False(Shown("Buddy"));
    }

    [Fact]
    public void AnAdMayShowBeforeARetryButNotSoonAfterTheFirstLaunchNorAfterNoAds()
    {
        // While the first launch is recent, no ad shows even on a high draw. After FirstTime is
        // set 0.04 days back, a low draw shows none and a high draw shows one interstitial; after
        // NoAds, no further ad shows.
        StartLevel(1);
        Game.testLoose = true;
        Wait(1.5f);
        SeedNextRandom(true);
        Click("TryAgain");
        Assert.DoesNotContain(log, l => l.StartsWith("Appodeal: showing"));
        PlayerPrefs.SetString("FirstTime", DateTime.Now.AddDays(-0.04).ToString());
        Launch();
        StartLevel(1);
        Game.testLoose = true;
        Wait(1.5f);
        SeedNextRandom(false);
        Click("TryAgain");
        Assert.DoesNotContain(log, l => l.StartsWith("Appodeal: showing"));
        Game.testLoose = true;
        Wait(1.5f);
        SeedNextRandom(true);
        Click("TryAgain");
        Assert.Single(log, l => l.StartsWith("Appodeal: showing interstitial"));
        Wait(0.5f);
        Assert.True(Shown("StartDialog"));
        GiveCoins(200);
        Global.BuyNoAds(200);
        Game.testLoose = true;
        Wait(1.5f);
        SeedNextRandom(true);
        Click("TryAgain");
        // The log is kept across Launch, so this single match is the earlier interstitial, which
        // means no new ad was shown.
        Assert.Single(log, l => l.StartsWith("Appodeal: showing"));
    }
}

// The rules play rests on: GlobalCtrl's score and saved-data merge, brick damage and counts, the win
// conditions, the infinity level's stars, the platform's debuff timers and the boss counts.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ScoreRulesTests : GameTest
{
    [Fact]
    public void ScoreIsStarsCubedOverTimeByLevelAndDifficultyRepeatsEachSeasonAndIsClamped()
    {
        // Difficulty starts at 1. Level 32 is expected to score as level 2, a one-second
        // three-star win on level 30 is clamped at 30000, zero time gives 0, and difficulties 2
        // and 0 turn 550 into 453 and 648.
        Assert.Equal(1, GlobalCtrl.difficultLevel);
        Assert.Equal(550, Global.GetScore(1, 3, 50f));
        Assert.Equal(1265, Global.GetScore(2, 3, 50f));
        Assert.Equal(1265, Global.GetScore(32, 3, 50f));
        Assert.Equal(30000, Global.GetScore(30, 3, 1f));
        Assert.Equal(0, Global.GetScore(1, 3, 0f));
        GlobalCtrl.difficultLevel = 2;
        Assert.Equal(453, Global.GetScore(1, 3, 50f));
        GlobalCtrl.difficultLevel = 0;
        Assert.Equal(648, Global.GetScore(1, 3, 50f));
    }

    [Fact]
    public void SavedScoreKeepsTheDifficultyOfTheWinAndOnlyMoreStarsOrABetterScoreReplaceIt()
    {
        GlobalCtrl.difficultLevel = 2;
        // A difficulty-2 win on level 2 stores its stars at index 1 together with its difficulty,
        // so the saved score stays 308 after the difficulty drops to 0.
        Global.UpdateStars(2, 2, 50f, 0, 0, 0, 0, 0);
        GlobalCtrl.difficultLevel = 0;
        Assert.Equal(308, Global.GetSavedScore(2));
        Assert.Equal(441, Global.GetScore(2, 2, 50f));
        // The 60-second win at difficulty 0 replaces the saved time and difficulty, so it counts
        // as a better score than the earlier win.
        Global.UpdateStars(2, 2, 60f, 0, 0, 0, 0, 0);
        Assert.Equal(60f, Global.saveData.times[1]);
        Assert.Equal(0, Global.saveData.difficult[1]);
        // Fewer stars, even in 5 seconds, and the same stars in a slower time are both ignored;
        // three stars replace the record even at 500 seconds.
        Global.UpdateStars(2, 1, 5f, 0, 0, 0, 0, 0);
        Global.UpdateStars(2, 2, 70f, 0, 0, 0, 0, 0);
        Assert.Equal(2, Global.saveData.stars[1]);
        Assert.Equal(60f, Global.saveData.times[1]);
        Global.UpdateStars(2, 3, 500f, 0, 0, 0, 0, 0);
        Assert.Equal(3, Global.saveData.stars[1]);
        Assert.Equal(500f, Global.saveData.times[1]);
    }

    /// <summary>Puts data as the cloud save and starts as on a new phone: no local save, no settings.</summary>
    void LaunchWithCloudSave(GlobalCtrl.SaveData save)
    {
        // The cloud copy is the save data as JSON in the cloud folder; deleting the local save and
        // the settings makes the launch load it.
        File.WriteAllText(Path.Combine(data, "cloud", "SaveGame.dat"), JsonUtility.ToJson(save));
        File.Delete(Path.Combine(data, "SaveGame.dat"));
        File.Delete(Path.Combine(data, "PlayerPrefs.json"));
        Launch();
    }

    [Fact]
    public void ACloudSaveWithShorterOrLongerArraysIsMergedIntoTheGamesOwnSizes()
    {
        var shorter = new GlobalCtrl.SaveData(2, 3) { coins = 42, ads = 1, gunLvl = 3, ballLvl = 4, buddyFound = 1 };
        shorter.stars[1] = 3;
        shorter.times[1] = 40f;
        shorter.difficult[1] = 2;
        shorter.platforms[2] = true;
        LaunchWithCloudSave(shorter);
        GlobalCtrl.SaveData s = Global.saveData;
        // Whatever lengths the cloud arrays have, the loaded ones are 60, 60, 60 and 6 long; the
        // short save fills only its own slots, the rest stay 0, and the plain fields are copied
        // unchanged.
        Assert.Equal(new[] { 60, 60, 60, 6 }, new[] { s.stars.Length, s.times.Length, s.difficult.Length, s.platforms.Length });
        Assert.Equal(new[] { 0, 3, 0 }, s.stars.Take(3).Select(b => (int)b));
        Assert.Equal(40f, s.times[1]);
        Assert.Equal(2, s.difficult[1]);
        Assert.True(s.platforms[2]);
        Assert.Equal(new[] { 42, 1, 3, 4, 1 }, new[] { s.coins, s.ads, s.gunLvl, s.ballLvl, s.buddyFound });

        // Entries up to index 59 and platform 5 are kept, while star 65 and platform 8 fall
        // outside the game's sizes. stars[1] reads 0 because this launch loads only this save.
        var longer = new GlobalCtrl.SaveData(70, 9);
        longer.stars[59] = 1;
        longer.times[59] = 90f;
        longer.stars[65] = 3;
        longer.platforms[5] = true;
        longer.platforms[8] = true;
        LaunchWithCloudSave(longer);
        s = Global.saveData;
        Assert.Equal(new[] { 60, 60, 60, 6 }, new[] { s.stars.Length, s.times.Length, s.difficult.Length, s.platforms.Length });
        Assert.Equal(1, s.stars[59]);
        Assert.Equal(90f, s.times[59]);
        Assert.Equal(0, s.stars[1]);
        Assert.True(s.platforms[5]);
        NoErrors();
    }
}

public class BrickRulesTests : LevelTest
{
    /// <summary>Sends the level's ball straight up at the brick at (x, y) with the given speed.</summary>
    static void Shoot(float x, float y, float speed)
    {
        // Single throws unless the level has exactly one ball.
        BallScript ball = Balls.Single();
        // The ball starts half a unit below the target point, so it reaches the brick within the
        // 0.3-second wait.
        ball.transform.position = new Vector3(x, y - 0.5f, 0f);
        ball.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, speed);
        Wait(0.3f);
    }

    [Fact]
    public void BallDamageIsSpeedSquaredByMaterialAndDifficultyArmorTakesItsShareAndSpritesStepDown()
    {
        // Hard is chosen before the level starts because the damage depends on difficulty.
        Click("Settings");
        Click("Hard");
        Click("Back");
        StartLevel(1);
        BrickScript sand = BrickAt(0f, 3.1f), armored = BrickAt(-2.4f, 3.1f), wood = BrickAt(0f, 3.5f);
        Assert.True(armored.armored);
        Shoot(0f, 3.1f, 5f);
        Assert.False(sand.gameObject.activeSelf);
        Shoot(0f, 3.5f, 5f);
        // Speed 5 squared is 25; multiplied by 1.4 that takes 35 from the wood brick's 60, leaving
        // 25 and the cracked sprite.
        Assert.Equal(60f - 25f * 1.4f, wood.actHealth, 3);
        Assert.Equal("wood brick cracked", wood.GetComponent<SpriteRenderer>().sprite.name);
        Shoot(-2.4f, 3.1f, 5f);
        // The armored brick loses 25 × 1.5 × 1.4 × 0.4 = 21 of its 30, leaving 9: it stays active,
        // but its sprite has stepped down to broken.
        Assert.Equal(30f - 25f * 1.5f * 1.4f * 0.4f, armored.actHealth, 3);
        Assert.Equal("sand brick broken", armored.GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(armored.gameObject.activeSelf);
    }

    [Fact]
    public void ASmashedDetonatorDamagesTheBricksAroundItByTheirDistance()
    {
        StartLevel(1);
        int left = Spawn.GetBricksLeft();
        BrickScript detonator = Bricks.Single(b => b.detonator);
        Vector3 at = detonator.transform.position;
        // The neighbours are 0.4 apart vertically, and the brick 2.4 to the right lies outside the
        // blast.
        BrickScript above = BrickAt(at.x, at.y + 0.4f), below = BrickAt(at.x, at.y - 0.4f), lowest = BrickAt(at.x, at.y - 0.8f);
        BrickScript diagonal = BrickAt(at.x - 0.8f, at.y - 0.8f), outside = BrickAt(at.x + 2.4f, at.y);
        detonator.SmashTest();
        Wait(0.3f);
        Assert.False(below.gameObject.activeSelf);
        Assert.False(lowest.gameObject.activeSelf);
        // Damage is 120 falling linearly to 0 at distance 1.3: the brick 0.4 above loses about
        // 83.1 of 110, and the diagonal one at √1.28 ≈ 1.13 loses about 15.6 of 30.
        Assert.Equal(110f - 120f * (1f - 0.4f / 1.3f), above.actHealth, 2);
        Assert.Equal(30f - 120f * (1f - Mathf.Sqrt(1.28f) / 1.3f), diagonal.actHealth, 2);
        Assert.Equal(outside.startHealth, outside.actHealth);
        // The detonator and the two bricks below it are gone, so three fewer bricks are left.
        Assert.Equal(left - 3, Spawn.GetBricksLeft());
    }

    [Fact]
    public void InfinityBricksComeBackAfterTheirTimeAndNeverWinTheLevel()
    {
        StartLevel(5);
        int all = Spawn.GetBricksLeft();
        // Passing null smashes every brick of the infinity level.
        SmashAllBut(null);
        Assert.Equal(0, Spawn.GetBricksLeft());
        // After 15 seconds with no bricks, the level is not won and time still runs; by 25 seconds
        // every brick is back and active.
        Wait(15f);
        Assert.False(Shown("WonHolder"));
        Assert.Equal(1f, Time.timeScale);
        Wait(10f);
        Assert.Equal(all, Spawn.GetBricksLeft());
        Assert.All(Bricks, b => Assert.True(b.gameObject.activeSelf));
    }

    [Fact]
    public void AWinNeedsEveryBreakableBrickSmashedAndEveryOtherFlaggedTaskDone()
    {
        StartLevel(21);
        // The two unbreakable bricks are not included in the bricks-left count.
        Assert.Equal(2, Bricks.Count(b => !b.breakeble));
        Assert.Equal(Bricks.Length - 2, Spawn.GetBricksLeft());
        // Trigger wins with a target of 1 add a task besides smashing the bricks.
        Game.toWinTriggers = true;
        Game.triggersNumToWin = 1;
        BrickScript detonator = Bricks.Single(b => b.detonator);
        // The breakable brick farthest from the detonator is kept, so smashing the others cannot
        // remove it through a blast.
        BrickScript last = Bricks.Where(b => b.breakeble).OrderBy(b => Vector3.Distance(b.transform.position, detonator.transform.position)).Last();
        SmashAllBut(last);
        Assert.Equal(1, Spawn.GetBricksLeft());
        // Smashing it empties the count, yet no win shows until the trigger is pushed.
        last.SmashTest();
        Wait(1f);
        Assert.False(Shown("WonHolder"));
        Game.WinTriggerPush();
        Assert.True(WaitUntil(() => Shown("WonHolder"), 1f));
    }

    [Theory]
    [InlineData(301f, 2)]
    [InlineData(601f, 3)]
    public void TheInfinityLevelGivesMoreStarsAfterFiveAndTenMinutes(float played, int stars)
    {
        StartLevel(5);
        // playTime is private, so it is set by reflection to just past 300 or 600 seconds before
        // losing every ball ends the level.
        typeof(GameControl).GetField("playTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, played);
        LoseAllBalls();
        Wait(3f);
        // Index 4 holds level 5's stars.
        Assert.Equal(stars, Global.saveData.stars[4]);
        Assert.True(Shown("Star" + stars));
    }
}

public class DebuffRulesTests : LevelTest
{
    [Fact]
    public void DebuffsActOnThePlatformShowOnTheIndicatorAndRunOutAfterTheirTime()
    {
        StartLevel(1);
        PlayerController p = Player;
        // Reverse is applied twice for one second each, and scale up and scale down are both on,
        // with the width reading 1.
        p.ReverseControl(1f);
        p.ReverseControl(1f);
        p.ScaleUp(1f);
        p.ScaleDown(3f);
        p.Snotty(0.5f, 1f);
        p.MaggotCathed(0.5f, 1f);
        Wait(0.1f);
        Assert.All(new[] { "SnotDebuff", "MaggotDebuff", "ReverseDebuff", "ScaleUpBuff", "ScaleDownDebuff", "Snots" }, n => Assert.True(Shown(n), n));
        Assert.Equal(1f, Platform.localScale.x, 3);
        // With controls reversed, positive horizontal input moves the platform left.
        Host.HoldHorizontal(1f);
        Wait(1f);
        Assert.True(Platform.position.x < -0.2f);
        // After one second the one-second effects have ended and the 0.5 scale-down width shows,
        // while reverse is still on with a 50–60 wide bar, so the two reverse calls together last
        // longer than one second.
        Assert.All(new[] { "SnotDebuff", "MaggotDebuff", "ScaleUpBuff", "Snots" }, n => Assert.False(Shown(n), n));
        Assert.Equal(0.5f, Platform.localScale.x, 3);
        Assert.InRange(((RectTransform)GameObject.Find("ReverseDebuff").transform).sizeDelta.x, 50f, 60f);
        Wait(1f);
        Assert.False(Shown("ReverseDebuff"));
        // Once reverse ends, the same input moves the platform right.
        Assert.True(WaitUntil(() => Platform.position.x > 0.5f, 2f));
        Assert.True(Shown("ScaleDownDebuff"));
        // Scale down runs three seconds, after which the width is back to 1.
        Wait(1f);
        Assert.False(Shown("ScaleDownDebuff"));
        Assert.Equal(1f, Platform.localScale.x, 3);
        // Each of the six calls counts as one caught debuff.
        Assert.Equal(6, p.GetCathedDebuffs());
        // Releasing the input keeps it from carrying into later tests.
        Host.HoldHorizontal(0f);
    }
}

public class BossRulesTests : LevelTest
{
    static BossSpawn Bosses => UnityEngine.Object.FindObjectOfType<BossSpawn>();

    /// <summary>
    /// Applies damage repeatedly until the boss is inactive or at zero health, failing after 10
    /// seconds.
    /// </summary>
    static void Kill(BossScript boss) => Assert.True(WaitUntil(() =>
    {
        boss.ApplyDamageTest();
        return !boss.gameObject.activeInHierarchy || boss.actHealth <= 0f;
    }, 10f));

    [Fact]
    public void BossesLeftCountsTheUnspawnedAndTheLivingKilledOnesAreCountedTheLastWinsAWormLevelAndSpawnPlacesChange()
    {
        // A fixed seed makes the spawn places repeatable.
        Random.InitState(1);
        StartLevel(2);
        // Each child of the spawner is one boss; before any spawn all of them count as left, and
        // none as in game or killed.
        int all = Bosses.transform.childCount;
        Assert.Equal(new[] { all, 0, 0 }, new[] { Bosses.GetBossesLeft(), Bosses.GetBossesInGame(), Bosses.GetBossesKilled() });
        Bosses.Spawn();
        Wait(0.5f);
        Assert.Equal(new[] { all, 1, 0 }, new[] { Bosses.GetBossesLeft(), Bosses.GetBossesInGame(), Bosses.GetBossesKilled() });
        Kill(Bosses.transform.GetChild(0).GetComponent<BossScript>());
        // A spawned boss still counts as left; killing it moves it to the killed count.
        Assert.Equal(new[] { all - 1, 0, 1 }, new[] { Bosses.GetBossesLeft(), Bosses.GetBossesInGame(), Bosses.GetBossesKilled() });
        Assert.False(Shown("WonHolder"));
        // The remaining bosses are spawned and killed in child order, and the last kill wins the
        // level.
        for (int i = 1; i < all; i++)
        {
            Bosses.Spawn();
            Wait(0.5f);
            Kill(Bosses.transform.GetChild(i).GetComponent<BossScript>());
        }
        Assert.Equal(0, Bosses.GetBossesLeft());
        Assert.True(WaitUntil(() => Shown("WonHolder"), 2f));

        Wait(3f);
        // Try again restarts the level with the full boss count.
        Click("TryAgain");
        Wait(1f);
        Assert.False(Shown("WonHolder"));
        Assert.True(Shown("Start"));
        Assert.Equal(all, Bosses.GetBossesLeft());
        // With infinityBosses on, eight spawns reuse children through i % all; the first spawn is
        // skipped, and the remaining x positions must not all be equal.
        Bosses.infinityBosses = true;
        var places = new HashSet<float>();
        for (int i = 0; i < 8; i++)
        {
            Bosses.Spawn();
            if (i > 0)
                places.Add(Bosses.transform.GetChild(i % all).position.x);
        }
        Assert.True(places.Count > 1, "every later boss comes at the same place");
    }
}

// Bosses and their debuffs, ant builders, spiders; and the rules they rest on (BossScript/BossFlying
// damage and death, what the debuffs do to the platform). Levels 2 and 3 (kinds 2, 3). BossSpawn's counts and the
// debuff timers are in RulesTests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Random = UnityEngine.Random;

/// <summary>Tests that play inside a level (on LevelTests' LevelTest): the ball in play, the bonuses, the bosses.</summary>
public abstract class InPlayTest : LevelTest
{
    /// <summary>Each test plays the same game: the bosses' and spiders' timers and places come from the seeded Random.</summary>
    protected InPlayTest()
    {
        // xUnit makes a new instance for each test, so every test reseeds Random before it starts
        // a level.
        Random.InitState(1);
    }

    /// <summary>
    /// These are looked up on each use, so they still find the objects after a scene is loaded
    /// again.
    /// </summary>
    protected static Transform BallsInGame => GameObject.FindGameObjectWithTag("BallsInGame").transform;

    protected static Transform Bonuses => GameObject.FindGameObjectWithTag("Bonuses").transform;

    protected static BossSpawn Bosses => UnityEngine.Object.FindObjectOfType<BossSpawn>();

    /// <summary>
    /// Transform.Find with a plain name searches only BossSpawn's direct children; a missing name
    /// throws at GetComponent.
    /// </summary>
    protected static T Boss<T>(string name) where T : Component => Bosses.transform.Find(name).GetComponent<T>();

    /// <summary>Start: launches the ball, the platform following it (the game's autoplay) so that it stays in play.</summary>
    protected static void Serve()
    {
        // Autoplay is switched on before the click, so the platform is already following when the
        // ball leaves.
        Autoplay();
        Click("Start");
    }

    /// <summary>Puts the ball in play at a point, flying with a velocity.</summary>
    protected static void Throw(Vector2 from, Vector2 velocity)
    {
        // Child 0 of BallsInGame is taken as the ball; setting its Rigidbody2D position and
        // velocity moves it without waiting for a physics step.
        Rigidbody2D ball = BallsInGame.GetChild(0).GetComponent<Rigidbody2D>();
        ball.position = from;
        ball.velocity = velocity;
    }

    /// <summary>Ends the level as lost (the game's test hook) and waits until its counts are saved.</summary>
    protected static void EndLevel()
    {
        Game.testLoose = true;
        Wait(1.4f);
    }
}

public class BossTests : InPlayTest
{
    /// <summary>
    /// This takes the last FloatTextScript that FindObjectsOfType returns.
    /// </summary>
    static string FloatingText => UnityEngine.Object.FindObjectsOfType<FloatTextScript>().Last().GetComponent<Text>().text;

    /// <summary>
    /// The percentage is truncated, not rounded: health 33 of 40 gives 82.5, which prints as "82
    /// %".
    /// </summary>
    static string Percent(float health, float start) => (int)(health / start * 100f) + " %";

    [Fact]
    public void WalkingBossesComeOnTheirTimerOnceTheGameRunsWalkAndDropSnotOnThePlatform()
    {
        StartLevel(2);
        // Five seconds pass before Serve with no boss, showing that the boss timer only runs once
        // the ball is in play.
        Wait(5f);
        Assert.Equal(0, Bosses.GetBossesInGame());
        Serve();
        BossScript worm = Boss<BossScript>("SnotWorm");
        Assert.True(WaitUntil(() => worm.gameObject.activeSelf, 4f));
        Assert.Equal(1, Bosses.GetBossesInGame());
        float x = worm.transform.position.x;
        Assert.True(WaitUntil(() => Mathf.Abs(worm.transform.position.x - x) > 0.5f, 3f));
        Assert.True(WaitUntil(() => Bonuses.GetComponentInChildren<Snot>() != null, 12f));

        // Clearing ballsForAutoPlay hands the platform back to input, so the touch at the snot's x
        // moves it there to catch the snot.
        Player.ballsForAutoPlay = null;
        Throw(new Vector2(0f, -0.5f), new Vector2(6f, 0f));
        Host.Touch(new Vector2(Bonuses.GetComponentInChildren<Snot>().transform.position.x, -4f));
        Assert.True(WaitUntil(() => Shown("SnotDebuff"), 4f));
        Assert.True(Shown("Snots"));
        // The debuff and its Snots picture must both be gone within 5.2 s of being caught.
        Assert.True(WaitUntil(() => !Shown("SnotDebuff"), 5.2f));
        Assert.False(Shown("Snots"));
    }

    [Fact]
    public void ABallHittingTheBeamUnderAWormHurtsItWithAFloatingPercentUntilItDies()
    {
        StartLevel(2);
        Serve();
        BossScript worm = Boss<BossScript>("SnotWorm");
        Assert.True(WaitUntil(() => worm.gameObject.activeSelf, 5f));
        Wait(0.5f);
        // The ball starts at y 3.1 below the worm and flies straight up at it, so a hit registers
        // within 0.15 s.
        Throw(new Vector2(worm.transform.position.x, 3.1f), new Vector2(0f, 8f));
        Wait(0.15f);
        Assert.True(worm.actHealth < worm.startHealth);
        Assert.Equal(Percent(worm.actHealth, worm.startHealth), FloatingText);

        // Up to ten more hits, one each second, stop as soon as the health reaches zero.
        for (int i = 0; i < 10 && worm.actHealth > 0f; i++)
        {
            Throw(new Vector2(worm.transform.position.x, 3.1f), new Vector2(0f, 8f));
            Wait(1f);
        }
        Assert.Equal(1, Bosses.GetBossesKilled());
        // The sprite is hidden at once, while the object stays active for up to 1.2 s more.
        Assert.False(worm.GetComponent<SpriteRenderer>().enabled);
        Assert.True(WaitUntil(() => !worm.gameObject.activeSelf, 1.2f));
    }

    [Fact]
    public void AFlyingBossFliesInDropsThreeAttacksThenFliesAwayAndComesBack()
    {
        StartLevel(3);
        BossFlying fly = Boss<BossFlying>("FlyReverse");
        // Spawn is called directly instead of waiting for the timer; the start point must be one
        // of FlySpawnPlaces.
        Bosses.Spawn();
        Assert.True(fly.gameObject.activeSelf);
        Vector2 home = fly.transform.position;
        Assert.Contains(home, Bosses.FlySpawnPlaces);
        Wait(0.5f);
        Assert.NotEqual(home, (Vector2)fly.transform.position);

        // A set keeps each Reverse drop once, however many polls see it; a disabled collider marks
        // the boss flying away, and exactly three drops must exist by then.
        var drops = new HashSet<Reverse>();
        Collider2D body = fly.GetComponent<Collider2D>();
        Assert.True(WaitUntil(() =>
        {
            drops.UnionWith(Bonuses.GetComponentsInChildren<Reverse>());
            return !body.enabled;
        }, 30f));
        Assert.Equal(3, drops.Count);
        Wait(2f);
        // Two seconds after leaving it is more than 2 units from home, and when its collider comes
        // back on it is within 0.3 of home.
        Assert.True(Vector2.Distance(home, fly.transform.position) > 2f);
        Assert.True(WaitUntil(() => body.enabled, 6.5f));
        Assert.True(Vector2.Distance(home, fly.transform.position) < 0.3f);
    }

    [Fact]
    public void AFlyingBossFacesItsFlightAndDropsItsAttackOnThatSide()
    {
        StartLevel(3);
        BossFlying fly = Boss<BossFlying>("FlyReverse");
        // The shift's x is 0.4; once the boss faces the other way (negative x scale), its attack
        // lands at x minus 0.4, compared to three decimals.
        fly.atackPosShift = new Vector3(0.4f, -0.4f, 0f);
        fly.Spawn(new Vector3(2.5f, 2f, 0f));
        Assert.True(WaitUntil(() => fly.transform.localScale.x < 0f, 3f));
        fly.SpawnAtack();
        Assert.Equal(fly.transform.position.x - 0.4f, Bonuses.GetComponentsInChildren<Reverse>().Last().transform.position.x, 3);
        // Spawning at the origin resets the x scale to 1, so the facing is set again on every
        // spawn.
        fly.Spawn(Vector3.zero);
        Assert.Equal(1f, fly.transform.localScale.x);
    }

    [Fact]
    public void BallsAndBulletsHurtAFlyingBossUntilItFallsApart()
    {
        StartLevel(3);
        Serve();
        BossFlying fly = Boss<BossFlying>("FlyReverse");
        Assert.True(WaitUntil(() => fly.gameObject.activeSelf, 5f));
        // A hit of 1 must still take minimalDamage off the health.
        fly.SendMessage("ApplyDamage", 1f);
        Assert.Equal(fly.startHealth - fly.minimalDamage, fly.actHealth);

        Player.guns.Fire(1f);
        Bullet bullet = null;
        // The first bullet with an enabled collider is used; moving the boss 0.6 above it makes
        // the bullet hit within 0.1 s for exactly its baseDamage.
        Assert.True(WaitUntil(() => (bullet = Player.GetComponentsInChildren<Bullet>().FirstOrDefault(b => b.GetComponent<Collider2D>().enabled)) != null, 1f));
        float health = fly.actHealth;
        fly.transform.position = bullet.transform.position + new Vector3(0f, 0.6f, 0f);
        Wait(0.1f);
        Assert.Equal(health - bullet.baseDamage, fly.actHealth);
        Assert.Equal(Percent(fly.actHealth, fly.startHealth), FloatingText);

        for (int i = 0; i < 10 && fly.actHealth > 0f; i++)
        {
            // Each ball starts 0.6 below the boss and flies up into it.
            Throw(fly.transform.position - new Vector3(0f, 0.6f, 0f), new Vector2(0f, 8f));
            Wait(0.1f);
        }
        Assert.True(fly.actHealth <= 0f);
        Assert.False(fly.GetComponent<Collider2D>().enabled);
        // At zero health the collider and the renderer object turn off at once, and the boss
        // itself is deactivated within 1.2 s.
        Assert.False(fly.rendererObject.activeSelf);
        Assert.True(WaitUntil(() => !fly.gameObject.activeSelf, 1.2f));
    }

    [Fact]
    public void AWormTakesAtLeastItsMinimalDamageJumpsSquashedShowsTheHealthLeftAndDiesOnce()
    {
        StartLevel(2);
        Bosses.Spawn();
        BossScript worm = Boss<BossScript>("SnotWorm");
        Wait(0.5f);
        Vector3 scale = worm.transform.localScale;
        worm.SendMessage("ApplyDamage", 1f);
        Assert.Equal(worm.startHealth - worm.minimalDamage, worm.actHealth);
        Assert.True(worm.GetComponent<Rigidbody2D>().velocity.y >= worm.jumpMin);
        // The squash is a wider x and a shorter y scale; one second later the scale must be back
        // to what it was.
        Assert.True(worm.transform.localScale.x > scale.x && worm.transform.localScale.y < scale.y);
        Assert.Equal((int)(worm.actHealth / worm.startHealth * 100f) + " %", UnityEngine.Object.FindObjectOfType<FloatTextScript>().GetComponent<Text>().text);
        Wait(1f);
        Assert.Equal(scale, worm.transform.localScale);
        Assert.Equal(0, Bosses.GetBossesKilled());
        // Two killing hits in a row must count one kill and leave no boss in play.
        worm.SendMessage("ApplyDamage", 1000f);
        worm.SendMessage("ApplyDamage", 1000f);
        Assert.Equal(1, Bosses.GetBossesKilled());
        Assert.Equal(0, Bosses.GetBossesInGame());
    }
}

public class DebuffTests : InPlayTest
{
    /// <summary>Brings a flying boss in over the platform (dx to its right) and has it drop its attack, as its Atack clip's event does.</summary>
    static void DropOverPlatform(string boss, float dx = 0f)
    {
        BossFlying fly = Boss<BossFlying>(boss);
        // The boss is placed at y -1, over the platform, and SpawnAtack is called directly instead
        // of waiting for the clip's event.
        fly.Spawn(new Vector3(Platform.position.x + dx, -1f, 0f));
        fly.SpawnAtack();
    }

    [Fact]
    public void ACaughtReverseTurnsTheControlsAround()
    {
        StartLevel(3);
        DropOverPlatform("FlyReverse");
        Assert.True(WaitUntil(() => Shown("ReverseDebuff"), 3f));
        Host.HoldHorizontal(1f);
        Wait(1f);
        // With the controls reversed, holding right moves the platform left past -0.5.
        Assert.True(Platform.position.x < -0.5f);
    }

    [Fact]
    public void ACaughtBombBlowsThePlatformAwayFromIt()
    {
        StartLevel(3);
        // The bomb lands 0.3 to the platform's right, so the blast must push the platform left
        // past -1.2.
        DropOverPlatform("FlyBomb", 0.3f);
        Assert.True(WaitUntil(() => Platform.position.x < -1.2f, 3f));
    }

    /// <summary>
    /// This is the angle from upright whichever way the platform turned: eulerAngles.z 350 gives
    /// 10, and 100 gives 100.
    /// </summary>
    static float Tilt => Mathf.Min(Platform.eulerAngles.z, 360f - Platform.eulerAngles.z);

    [Fact]
    public void ACaughtFlipperTurnsThePlatformOverOnceAndGoesAlsoWithoutItsSound()
    {
        StartLevel(3);
        DropOverPlatform("FlyFlipper");
        // The platform turns past 90 degrees, then after 1.5 s it is back within 1 degree of
        // upright.
        Assert.True(WaitUntil(() => Tilt > 90f, 3f));
        Wait(1.5f);
        Assert.True(Tilt < 1f);

        DropOverPlatform("FlyFlipper");
        Flipper silent = Bonuses.GetComponentInChildren<Flipper>();
        silent.flippingSound = null;
        // Unity's == reports a destroyed object as null, so this waits for the soundless Flipper
        // to be destroyed, which must happen without logging an error.
        Assert.True(WaitUntil(() => silent == null, 3f));
        NoErrors();
    }

    [Fact]
    public void ACaughtStingShrinksThePlatform()
    {
        StartLevel(3);
        DropOverPlatform("FlySting");
        Assert.True(WaitUntil(() => Platform.localScale.x == 0.5f, 3f));
        Assert.True(Shown("ScaleDownDebuff"));
    }

    [Fact]
    public void ACaughtLightningSpeedsTheBallsUp()
    {
        StartLevel(3);
        Throw(new Vector2(0f, -0.5f), new Vector2(5f, 0f));
        Wait(0.5f);
        Rigidbody2D ball = BallsInGame.GetChild(0).GetComponent<Rigidbody2D>();
        // A ball thrown at speed 5 stays under 5.5; the lightning must push it over 7.
        Assert.True(ball.velocity.magnitude < 5.5f);
        DropOverPlatform("FlyLightning");
        Assert.True(WaitUntil(() => ball.velocity.magnitude > 7f, 3f));
    }

    [Fact]
    public void ACaughtCheaseTurnsEveryBrickToCheaseForAWhile()
    {
        StartLevel(3);
        MyMaterial[] bricks = UnityEngine.Object.FindObjectsOfType<BrickScript>().Select(b => b.GetComponent<MyMaterial>()).ToArray();
        DropOverPlatform("FlyChease");
        // Every brick turns to Chease within 3 s, and all of them turn back within 7.5 s more.
        Assert.True(WaitUntil(() => bricks.All(b => b.material == MyMaterial.MyMaterialType.Chease), 3f));
        Assert.True(WaitUntil(() => bricks.All(b => b.material != MyMaterial.MyMaterialType.Chease), 7.5f));
    }

    [Fact]
    public void TheMaggotBossTurnsIntoAMaggotCountedKilledThatShowsOnThePlatform()
    {
        StartLevel(2);
        BossScript boss = Boss<BossScript>("MaggotWorm");
        // Subtracting atackPosShift.x puts the attack point over the platform; SpawnAtack must
        // deactivate the boss and count it killed.
        boss.Spawn(new Vector3(Platform.position.x - boss.atackPosShift.x, 4f, 0f), true);
        boss.SpawnAtack();
        Assert.False(boss.gameObject.activeSelf);
        Assert.Equal(1, Bosses.GetBossesKilled());
        Assert.True(WaitUntil(() => Shown("MaggotDebuff"), 4f));
    }

    /// <summary>How far the platform gets in a third of a second toward the side held.</summary>
    static float Travel(float direction)
    {
        // The platform is first held the other way for a second, so the measured 0.33 s starts
        // with room to travel toward the held side.
        Host.HoldHorizontal(-direction);
        Wait(1f);
        float from = Platform.position.x;
        Host.HoldHorizontal(direction);
        Wait(0.33f);
        return Mathf.Abs(Platform.position.x - from);
    }

    [Fact]
    public void SnotAndMaggotSlowThePlatformOnlyWhileTheyLast()
    {
        StartLevel(1);
        float normal = Travel(1f);
        // Travel takes 1.33 s, and the wait below brings that to 2.83 s, past the 2.5 s duration;
        // so Snots is hidden afterwards and the maggot's slowdown has ended by the final
        // measurement.
        Player.Snotty(0.33f, 2.5f);
        Assert.True(Travel(-1f) < normal * 0.5f);
        Assert.True(Shown("Snots"));
        Wait(1.5f);
        Assert.False(Shown("Snots"));
        Player.MaggotCathed(0.7f, 2.5f);
        Assert.True(Travel(1f) < normal * 0.7f);
        Wait(1.5f);
        Assert.False(Shown("MaggotDebuff"));
        // The distance must match the unhindered travel to two decimal places.
        Assert.Equal(normal, Travel(-1f), 2);
    }

    [Fact]
    public void ANewBallClearsTheDebuffsAndStopsTheGunAndTheDebuffsAreCountedWhenTheLevelEnds()
    {
        StartLevel(1);
        Serve();
        Player.guns.Fire(1f);
        Player.Snotty(0.33f, 9f);
        Player.ReverseControl(9f);
        Player.ScaleDown(9f);
        Player.MaggotCathed(0.7f, 9f);
        Player.ballsForAutoPlay = null;
        // With autoplay cleared, the ball is thrown downward from y -5 to be lost, and the game
        // returns to the Start button.
        Throw(new Vector2(0f, -5f), new Vector2(0f, -8f));
        Assert.True(WaitUntil(() => Shown("Start"), 2f));
        Wait(0.1f);
        // The Shown method is used as the predicate, so none of these names may still be shown.
        Assert.DoesNotContain(new[] { "SnotDebuff", "ReverseDebuff", "ScaleDownDebuff", "MaggotDebuff", "Snots" }, Shown);
        Assert.Equal(1f, Platform.localScale.x);
        Assert.False(Player.guns.GetComponent<Animator>().GetBool("Fire"));
        EndLevel();
        // The four debuffs caught above (snot, reverse, scale-down, maggot) are saved as 4 when
        // the level ends.
        Assert.Equal(4, Global.saveData.cathedDebuffs);
    }
}

public class AntBuilderTests : InPlayTest
{
    [Fact]
    public void TheAntBossDropsAntBuildersThatWalkOnBricksRepairThemAndAreSquashedByABall()
    {
        StartLevel(2);
        // Bricks above y 1.3 are set to half health, so a rising total can only come from repairs.
        BrickScript[] top = UnityEngine.Object.FindObjectsOfType<BrickScript>().Where(b => b.transform.position.y > 1.3f).ToArray();
        foreach (BrickScript b in top)
            b.actHealth = b.startHealth / 2f;
        float damaged = top.Sum(b => b.actHealth);
        BossScript queen = Boss<BossScript>("AntQueen");
        queen.Spawn(new Vector3(-0.7f, 4f, 0f), true);
        AntBuilder ant = null;
        Assert.True(WaitUntil(() => (ant = Bonuses.GetComponentInChildren<AntBuilder>()) != null, 11f));
        // The queen is killed once the first ant appears, so the ant tracked here is the one being
        // checked.
        queen.SendMessage("ApplyDamage", 1000f);
        Assert.True(WaitUntil(() => ant.transform.position.y < 2f, 3f));
        float x = ant.transform.position.x;
        Assert.True(WaitUntil(() => Mathf.Abs(ant.transform.position.x - x) > 0.1f, 3f));
        Assert.True(WaitUntil(() => top.Sum(b => b.actHealth) > damaged, 8f));

        Serve();
        // The ball is dropped onto the ant from 0.5 above it, and one killed ant is saved when the
        // level ends.
        Throw(ant.transform.position + new Vector3(0f, 0.5f, 0f), new Vector2(0f, -6f));
        Assert.True(WaitUntil(() => ant == null, 2f));
        EndLevel();
        Assert.Equal(1, Global.saveData.killedAnts);
    }
}

public class SpiderTests : InPlayTest
{
    /// <summary>
    /// Squashed spiders stay children here until their Die clip ends, which is why Alive checks the
    /// shadow instead of the child count.
    /// </summary>
    static Transform Spiders => GameObject.Find("SpiderHolder").transform;

    /// <summary>A squashed spider hides its shadow.</summary>
    static bool Alive(Spider s) => s.transform.GetChild(1).gameObject.activeSelf;

    static Spider NextSpider()
    {
        Spider spider = null;
        // This waits up to 8 s for the first spider whose shadow still shows.
        Assert.True(WaitUntil(() => (spider = Spiders.GetComponentsInChildren<Spider>().FirstOrDefault(Alive)) != null, 8f));
        return spider;
    }

    [Fact]
    public void SpidersComeOnlyWhileTheGameRunsAndBallAndPlatformSquashThemCountedWhenTheLevelEnds()
    {
        StartLevel(2);
        // Eight seconds without Serve must bring no spider at all.
        Wait(8f);
        Assert.Equal(0, Spiders.childCount);
        Serve();
        Spider byPlatform = NextSpider();
        byPlatform.transform.position = Platform.position;
        Host.Step(Time.fixedDeltaTime);
        Assert.False(Alive(byPlatform));
        Spider byBall = NextSpider();
        Rigidbody2D ball = BallsInGame.GetChild(0).GetComponent<Rigidbody2D>();
        // The spider is placed where the ball will be after one fixed step, so a single step
        // brings them together.
        byBall.transform.position = ball.position + ball.velocity * Time.fixedDeltaTime;
        Host.Step(Time.fixedDeltaTime);
        Assert.False(Alive(byBall));
        Assert.True(WaitUntil(() => byPlatform == null && byBall == null, 1.5f), "squashed spiders stay after their Die clip");
        int squashed = Spiders.parent.GetComponent<SpiderSpawner>().GetSquashedSpiders();
        // Autoplay may squash other spiders too, so the count is at least 2, and the saved total
        // must equal it.
        Assert.True(squashed >= 2);
        EndLevel();
        Assert.Equal(squashed, Global.saveData.killedSpiders);
    }
}

// The mechanisms of level 4 (kind 4: levels 4, 9 ...; two fields from level 29 on) and the trigger fields that win it.
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

/// <summary>
/// Each test opens a mechanism level and checks one mechanism. Where the test name says so, it then
/// ends the game with EndLevel and TryAgain to check that the new game restores that mechanism.
/// </summary>
public class MechanismTests : InPlayTest
{
    /// <summary>
    /// GameObject.Find sees only active objects, so this throws a NullReferenceException when the
    /// named part is inactive or absent.
    /// </summary>
    static T Part<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    static Rigidbody2D Ball => BallsInGame.GetChild(0).GetComponent<Rigidbody2D>();

    [Fact]
    public void ABlockKnockedOntoEachFieldCountsWhileSettledAndTheLastOneWinsTheLevelAlsoInANewGame()
    {
        StartLevel(29);
        Serve();
        // A block within placedRange of Field1 does not count at once. GetState turns true only
        // after plcedTime (checked with a 0.2 s margin), and FieldLamp is then found under that
        // field.
        FieldTrigger first = Part<FieldTrigger>("Field1");
        Transform block = GameObject.Find("TriggerBlock1").transform;
        Throw(new Vector2(-1.5f, -1.6f), new Vector2(0f, 8f));
        Assert.True(WaitUntil(() => Vector3.Distance(block.position, first.transform.position) < first.placedRange, 3f));
        Assert.False(first.GetState());
        Assert.True(WaitUntil(first.GetState, first.plcedTime + 0.2f));
        Assert.Equal(first.transform, GameObject.Find("FieldLamp").transform.parent);
        Wait(1f);
        Assert.False(Shown("WonHolder"));
        // Moving the settled block 0.3 sideways must drop the state within 0.1 s and let it settle
        // again. One field alone must not win the level.
        block.position += new Vector3(0.3f, 0f, 0f);
        Assert.True(WaitUntil(() => !first.GetState(), 0.1f));
        Assert.True(WaitUntil(first.GetState, 1.5f));
        Assert.False(WaitUntil(() => Shown("WonHolder"), 3f));

        EndLevel();
        Click("TryAgain");
        Serve();
        Throw(new Vector2(-1.5f, -1.6f), new Vector2(0f, 8f));
        Assert.True(WaitUntil(first.GetState, 3f));
        // In the new game, settling the first field and then throwing at x 0 must win the level
        // within 5 s.
        Throw(new Vector2(0f, -1.6f), new Vector2(0f, 8f));
        Assert.True(WaitUntil(() => Shown("WonHolder"), 5f));
    }

    [Fact]
    public void ABallKnockingThePusherIntoTheButtonSwitchesTheFanThatBlowsBallsAway()
    {
        StartLevel(4);
        Fan fan = Part<Fan>("Fan");
        MyButton button = Part<MyButton>("FanButton");
        Collider2D grate = Part<Collider2D>("Flow");
        Assert.False(grate.isTrigger);
        // The first knock turns the button on, which starts the fan, sets its sorting order to 20
        // and, half a second later, makes the grate a trigger. The second knock reverses all
        // three.
        Throw(new Vector2(-1.5f, -1.5f), new Vector2(-8f, 0f));
        Assert.True(WaitUntil(() => button.state, 1f));
        Assert.True(fan.work);
        Assert.Equal(20, fan.GetComponent<SortingGroup>().sortingOrder);
        Wait(0.5f);
        Assert.True(grate.isTrigger);
        foreach (float y in new[] { -2.2f, -3f, -2.6f })
        {
            // With a zero throw velocity, the ball at each of three heights must be moving right
            // faster than 1 within 0.3 s.
            Throw(new Vector2(-1.5f, y), Vector2.zero);
            Wait(0.3f);
            Assert.True(Ball.velocity.x > 1f, "no wind at y " + y);
        }

        Throw(new Vector2(-1.5f, -1.5f), new Vector2(-8f, 0f));
        Assert.True(WaitUntil(() => !button.state, 1f));
        Assert.False(fan.work);
        Wait(0.5f);
        Assert.False(grate.isTrigger);
    }

    [Fact]
    public void TouchingTheFreezerFreezesTheIceBricksForItsTime()
    {
        StartLevel(4);
        // The ice is each IceBrick's first child. It must stay active from the click until
        // frozenTime - 0.5 s and be gone within 1.5 s after that.
        GameObject[] ice = { GameObject.Find("IceBrick0").transform.GetChild(0).gameObject, GameObject.Find("IceBrick1").transform.GetChild(0).gameObject };
        Assert.DoesNotContain(ice, b => b.activeSelf);
        Click("FreezerSensor");
        Assert.All(ice, b => Assert.True(b.activeSelf));
        Wait(Part<Freezer>("Freezer").frozenTime - 0.5f);
        Assert.All(ice, b => Assert.True(b.activeSelf));
        Assert.True(WaitUntil(() => ice.All(b => !b.activeSelf), 1.5f));
    }

    [Fact]
    public void TheRopeHoldsItsBrickLetsGoWhenTheBrickIsSmashedAndANewGameHangsItBack()
    {
        StartLevel(4);
        Serve();
        BrickScript brick = GameObject.Find("RopeCluster").GetComponentInChildren<BrickScript>();
        LineRenderer line = Part<LineRenderer>("Rope");
        Vector3 hanging = brick.transform.position;
        Wait(2f);
        // The hanging brick must move no more than 0.05 in 2 s, and the rope's last point must sit
        // exactly on it.
        Assert.True(Vector3.Distance(hanging, brick.transform.position) < 0.05f);
        Assert.Equal(brick.transform.position, line.GetPosition(line.positionCount - 1));

        brick.SmashTest();
        Wait(1.5f);
        // Smashing the brick disables the second hinge on Joint (3) and fades the rope's second
        // alpha key to 0. The new game re-enables both and hangs the brick back in place.
        HingeJoint2D[] last = GameObject.Find("Joint (3)").GetComponents<HingeJoint2D>();
        Assert.False(last[1].enabled);
        Assert.Equal(0f, line.colorGradient.alphaKeys[1].alpha);

        EndLevel();
        Click("TryAgain");
        Wait(0.5f);
        Assert.True(brick.gameObject.activeInHierarchy);
        Assert.True(last[1].enabled);
        Assert.Equal(1f, line.colorGradient.alphaKeys[1].alpha);
        Assert.True(Vector3.Distance(hanging, brick.transform.position) < 0.05f);
    }

    [Fact]
    public void BalksKeepToTheirPlacesAFreeOneFallsWithItsBricksAndANewGamePutsThemBack()
    {
        StartLevel(4);
        Serve();
        Rigidbody2D rotary = Part<Rigidbody2D>("RotaryBeam"), fixedBalk = Part<Rigidbody2D>("FixedBalk");
        Transform free = GameObject.Find("FreeBalk").transform;
        Vector3 axis = rotary.transform.position, place = free.position;
        float angle = fixedBalk.transform.eulerAngles.z;
        // Both beams are spun by hand. The rotary beam must turn yet keep its axis, and the fixed
        // balk must return to its angle to the nearest degree.
        rotary.angularVelocity = 300f;
        fixedBalk.angularVelocity = 200f;
        // Smashing the bricks above y 3.5 within 0.8 of the free balk's x must let it drop more
        // than 0.3.
        foreach (BrickScript b in UnityEngine.Object.FindObjectsOfType<BrickScript>().Where(b => Mathf.Abs(b.transform.position.x - place.x) < 0.8f && b.transform.position.y > 3.5f))
            b.SmashTest();
        Wait(2.5f);
        Assert.Equal(axis, rotary.transform.position);
        Assert.NotEqual(0f, rotary.transform.eulerAngles.z);
        Assert.Equal(angle, fixedBalk.transform.eulerAngles.z, 0);
        Assert.True(free.position.y < place.y - 0.3f);

        EndLevel();
        Click("TryAgain");
        Wait(0.1f);
        Assert.Equal(0f, rotary.transform.eulerAngles.z);
        Assert.True(Vector3.Distance(place, free.position) < 0.05f);
    }

    [Fact]
    public void BricksMoveDownARowAfterTheArrowsShowAndAgainInANewGame()
    {
        StartLevel(4);
        // brickMoveCount 1 is set before serving. The arrows must start blinking within
        // brickMoveTime, and the bricks must hold still for 3.5 s more, then move by
        // brickMoveDelta.y once the arrows hide.
        Game.brickMoveCount = 1;
        Serve();
        Animator arrows = UnityEngine.Object.FindObjectOfType<DownArrowsCtrl>().GetComponent<Animator>();
        Transform brick = UnityEngine.Object.FindObjectsOfType<BrickScript>().First(b => b.transform.position.y > 3.5f).transform;
        float y = brick.position.y;
        Assert.True(WaitUntil(() => arrows.GetCurrentAnimatorStateInfo(0).IsName("ArrowsBlink"), Game.brickMoveTime));
        Wait(3.5f);
        Assert.Equal(y, brick.position.y, 2);
        Assert.True(WaitUntil(() => arrows.GetCurrentAnimatorStateInfo(0).IsName("ArrowsHide"), 1f));
        Assert.True(WaitUntil(() => Mathf.Abs(brick.position.y - (y + Game.brickMoveDelta.y)) < 0.02f, 1.5f));

        EndLevel();
        Click("TryAgain");
        Serve();
        // The new game must move the bricks again, within brickMoveTime plus 1.5 s.
        Assert.True(WaitUntil(() => Mathf.Abs(brick.position.y - (y + Game.brickMoveDelta.y)) < 0.02f, Game.brickMoveTime + 1.5f));
    }
}

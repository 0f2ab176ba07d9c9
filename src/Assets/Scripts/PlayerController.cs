/*
 * Moves the player's platform (child 0) along x and applies timed debuffs to it. Each Update reads
 * mouse, touch and the Horizontal axis into a target x, limited to midlePosition ±
 * fixedMoveAmplitude. It then moves the platform there with SmoothDamp, whose speed and smoothing
 * the active debuffs change. When ballsForAutoPlay is set, the platform instead snaps under the
 * lowest ball, and no input or timers are processed. The public debuff methods set timers that
 * Update counts down and reports to debuffIndicator by slot: 0 snot, 1 maggot, 2 reverse, 3 scale
 * up, 4 scale down.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour
{
    public GameObject ballsForAutoPlay;
    public GunControl guns;
    public BebuffIndicator debuffIndicator;

    public float midlePosition;
    public float moveAmplitude;
    public float flippingSpeed;
    public GameObject snots;
    public Text coins;

    Transform platform;
    /// <summary>
    /// 0 means the platform follows the finger's x; 1 means presses on the left or right side send
    /// it to that end of the range.
    /// </summary>
    int controlType;

    public bool disableControl = false;
    [Space(5)]
    [Header("Touch Control")]
    public float[] touchSpeed;
    public Vector2 touchOffset;
    public Vector2 touchSize;
    /// <summary>
    /// World-space area where presses count. It is built once in Awake, so later changes to
    /// touchOffset or touchSize have no effect.
    /// </summary>
    Rect touchRect;

    [Header("Button Control")]
    public float[] buttonSpeed;
    public float buttonScaleS;
    public float buttonScale;
    public float buttonAlphaS;
    public float buttonTAlpha;
    public float buttonTPos;
    /// <summary>
    /// Half-width of the dead zone around x = 0 for control type 1; presses inside it move the
    /// platform in neither direction.
    /// </summary>
    public float touchAreaMid;
    Transform touchLeft;
    Transform touchRight;
    SpriteRenderer leftSprite;
    SpriteRenderer rightSprite;
    float leftAlpha = 1f;
    float rightAlpha = 1f;

    Vector3 pressPos = new Vector3();
    Vector3 targetPositionVector = new Vector3();
    int platformSpeedSet;
    Vector3 targetRotation;
    bool newPos;
    Vector3 autoPos;
    float lowestY;
    float platformSpeed;
    float platformAcc;
    Vector3 leftScale;
    Vector3 rightScale;
    float leftTargetAlpha;
    float rightTargetAlpha;
    float fixedMoveAmplitude;
    Vector3 actPlatformSpeed;
    Vector3 actPlatformRotSpeed;
    Vector3 actPlatformRot;
    Vector3 platformScale = Vector3.one;
    float actBlowTime;
    Vector3 blowedPos;
    float actReverseTime;
    bool reverseControl;
    float actSnotTime;
    float snotSpeed;
    float actMaggotTime;
    float maggotAcc;
    /// <summary>
    /// Number of debuffs caught since the last ResetCathedDebuffs, including bomb blows and flips.
    /// </summary>
    int cathedDebuffs;


    float scaleUpTime;
    float scaleDownTime;

    public float testf;


    void Awake()
    {
        platform = transform.GetChild(0);
        touchLeft = transform.GetChild(1).GetChild(0);
        touchRight = transform.GetChild(1).GetChild(1);
        leftSprite = touchLeft.GetComponent<SpriteRenderer>();
        rightSprite = touchRight.GetComponent<SpriteRenderer>();


        // The rect is centred on touchOffset: offset (0, -3) with size (8, 2) spans x from -4 to 4
        // and y from -4 to -2.
        touchRect = new Rect(touchOffset - (touchSize / 2f), touchSize);
    }

    void Start ()
    {
        platformSpeedSet = GlobalCtrl.platformSpeed;
        controlType = GlobalCtrl.controlType;
        fixedMoveAmplitude = moveAmplitude;
        if (controlType == 0)
        {
            // Child 1 holds the left and right button sprites, which only control type 1 uses.
            transform.GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            transform.GetChild(1).gameObject.SetActive(true);
        }
        targetPositionVector = transform.position;

    }

    public void Respawn()
    {
        // Timers are cleared, but reverseControl stays true until the next Update sees
        // actReverseTime at zero.
        platform.position = transform.position;
        scaleUpTime = 0f;
        scaleDownTime = 0f;
        actMaggotTime = 0f;
        actSnotTime = 0f;
        actReverseTime = 0f;
        actBlowTime = 0f;
        debuffIndicator.UpdateIndicator(0, 0f);
        debuffIndicator.UpdateIndicator(1, 0f);
        debuffIndicator.UpdateIndicator(2, 0f);
        debuffIndicator.UpdateIndicator(3, 0f);
        debuffIndicator.UpdateIndicator(4, 0f);
        guns.Restart();
    }

    public void UpdateCoins(int value)
    {
        coins.text = "+ " + value;
    }

	void Update ()
    {
        newPos = false;
        // Shrinking the platform widens the range and growing it narrows it. With moveAmplitude 2,
        // scale 0.5 gives 2.5 and scale 1.5 gives 1.5. This uses last frame's platformScale, which
        // is set further down.
        fixedMoveAmplitude = moveAmplitude + (1f - platformScale.x) * 1f;
        if (ballsForAutoPlay != null)
        {
            autoPos = platform.position;
            lowestY = float.MaxValue;
            // Keeps the x of the ball with the lowest y. The early return below skips input,
            // debuff timers and rotation.
            foreach (Transform ball in ballsForAutoPlay.transform)
            {
                if (lowestY > ball.position.y)
                {
                    autoPos.x = Mathf.Clamp(ball.position.x, midlePosition - fixedMoveAmplitude, midlePosition + fixedMoveAmplitude);
                    lowestY = ball.position.y;
                }
            }
            platform.position = autoPos;
            return;
        }

        platformSpeed = 0f;
        // With no press, the target stays at the current position, so the platform comes to rest
        // near where it is.
        targetPositionVector = platform.position;
        // The mouse takes priority. Otherwise touches are checked from the last to the first, and
        // the first one inside touchRect wins.
        if (Input.GetMouseButton(0))
        {
            pressPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (touchRect.Contains(pressPos))
                newPos = true;
        }
        else for (int i = Input.touches.Length - 1; i >= 0; --i)
        {
            pressPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(i).position);
            if (touchRect.Contains(pressPos))
            {
                newPos = true;
                break;
            }
        }

        switch (controlType)
        {
            case 0:
                platformSpeed = touchSpeed[platformSpeedSet];
                if (newPos)
                {
                    targetPositionVector.x = Mathf.Clamp(pressPos.x, midlePosition - fixedMoveAmplitude, midlePosition + fixedMoveAmplitude);
                    if (reverseControl)
                    {
                        // Negation mirrors the target about x = 0.
                        targetPositionVector.x = -targetPositionVector.x;
                    }
                }
                break;
            case 1:
                platformSpeed = buttonSpeed[platformSpeedSet];

                leftScale = Vector3.one;
                rightScale = Vector3.one;
                leftTargetAlpha = 1f;
                rightTargetAlpha = 1f;

                if (newPos)
                {
                    if (pressPos.x < -touchAreaMid)
                    {
                        targetPositionVector.x = midlePosition - fixedMoveAmplitude;
                        leftScale.x = buttonScale;
                        leftScale.y = buttonScale;
                    }
                    if (pressPos.x > touchAreaMid)
                    {
                        targetPositionVector.x = midlePosition + fixedMoveAmplitude;
                        rightScale.x = buttonScale;
                        rightScale.y = buttonScale;
                    }
                    // Only flips when a side was pressed, so a dead-zone press keeps the
                    // platform's own x.
                    if (reverseControl && Mathf.Abs(pressPos.x) > touchAreaMid)
                    {
                        targetPositionVector.x = -targetPositionVector.x;
                    }

                }
                // The pressed button scales toward buttonScale and released ones return to 1, at
                // buttonScaleS per second.
                touchLeft.localScale = Vector3.MoveTowards(touchLeft.localScale, leftScale, buttonScaleS * Time.deltaTime);
                touchRight.localScale = Vector3.MoveTowards(touchRight.localScale, rightScale, buttonScaleS * Time.deltaTime);

                // A button fades to buttonTAlpha while the platform is within buttonTPos of it in
                // x.
                if (Mathf.Abs(platform.position.x - touchLeft.position.x) < buttonTPos)
                {

                    leftTargetAlpha = buttonTAlpha;
                }

                if (Mathf.Abs(platform.position.x - touchRight.position.x) < buttonTPos)
                {

                    rightTargetAlpha = buttonTAlpha;
                }

                // buttonAlphaS is a step per frame, not per second, since it is not multiplied by
                // deltaTime.
                leftAlpha = Mathf.MoveTowards(leftAlpha, leftTargetAlpha, buttonAlphaS);
                rightAlpha = Mathf.MoveTowards(rightAlpha, rightTargetAlpha, buttonAlphaS);
                leftSprite.color = new Color(1f, 1f, 1f, leftAlpha);
                rightSprite.color = new Color(1f, 1f, 1f, rightAlpha);
                break;
            default:
                break;
        }

        // Axis input is applied after touch, so it overrides a touch target in the same frame.
        if (Input.GetAxis("Horizontal") < -float.Epsilon)
        {
            targetPositionVector.x = midlePosition - fixedMoveAmplitude;
            if (reverseControl)
            {
                targetPositionVector.x = -targetPositionVector.x;
            }
        }
        if (Input.GetAxis("Horizontal") > float.Epsilon)
        {
            targetPositionVector.x = midlePosition + fixedMoveAmplitude;
            if (reverseControl)
            {
                targetPositionVector.x = -targetPositionVector.x;
            }
        }

        if (reverseControl)
        {
            // The flag clears one frame after the timer runs out; until then the indicator gets
            // the decreasing time.
            if (actReverseTime > 0f)
            {
                actReverseTime -= Time.deltaTime;
                debuffIndicator.UpdateIndicator(2, actReverseTime);
            }
            else
            {
                reverseControl = false;
            }
        }

        // Reset each frame. Active scale up and scale down each shift it by 0.5, so both together
        // leave the width at 1.
        platformScale.x = 1f;

        if (scaleUpTime > 0f)
        {
            scaleUpTime -= Time.deltaTime;
            platformScale.x += 0.5f;
            debuffIndicator.UpdateIndicator(3, scaleUpTime);
        }

        if (scaleDownTime > 0f)
        {
            scaleDownTime -= Time.deltaTime;
            platformScale.x -= 0.5f;
            debuffIndicator.UpdateIndicator(4, scaleDownTime);
        }

        platform.localScale = platformScale;

        if (actSnotTime > 0f)
        {
            actSnotTime -= Time.deltaTime;
            // snotSpeed multiplies the max speed: 0.4 turns a speed of 10 into 4.
            platformSpeed *= snotSpeed;
            debuffIndicator.UpdateIndicator(0, actSnotTime);
        }
        snots.SetActive(actSnotTime > 0f);

        if (actMaggotTime > 0f)
        {
            actMaggotTime -= Time.deltaTime;
            // The maggot value becomes SmoothDamp's smooth time in place of the default 0.1; a
            // larger value makes the platform respond more slowly.
            platformAcc = maggotAcc;
            debuffIndicator.UpdateIndicator(1, actMaggotTime);
        }
        else
        {
            platformAcc = 0.1f;
        }

        debuffIndicator.SortIndicators();

        if (disableControl)
        {
            // The target is also limited to [-1, 1], and the max speed is halved.
            targetPositionVector.x = Mathf.Clamp(targetPositionVector.x, -1f, 1f);
            platformSpeed *= 0.5f;
        }

        if (actBlowTime > 0f)
        {
            actBlowTime -= Time.deltaTime;
            // During a blow, input is ignored and the platform drifts toward blowedPos with smooth
            // time 0.7 and max speed 50.
            platform.position = Vector3.SmoothDamp(platform.position, blowedPos, ref actPlatformSpeed, 0.7f, 50f, Time.deltaTime);
        }
        else
        {
            platform.position = Vector3.SmoothDamp(platform.position, targetPositionVector, ref actPlatformSpeed, platformAcc, platformSpeed, Time.deltaTime);
        }

        // Rotation eases toward targetRotation, which PlatformFlip moves by a full turn per catch.
        actPlatformRot = Vector3.SmoothDamp(actPlatformRot, targetRotation, ref actPlatformRotSpeed, 0.1f, flippingSpeed, Time.deltaTime);

        platform.rotation = Quaternion.Euler(actPlatformRot);

    }

    public int GetCathedDebuffs()
    {
        return cathedDebuffs;
    }
    public void ResetCathedDebuffs()
    {
        cathedDebuffs = 0;
    }

    public void ScaleUp(float time)
    {
        // Scale up, scale down and reverse add to the remaining time, so repeated catches extend
        // them; maggot and snot replace both their value and their time.
        scaleUpTime += time;
        debuffIndicator.StartIndicator(3, scaleUpTime);
        cathedDebuffs++;
    }
    public void ScaleDown(float time)
    {
        scaleDownTime += time;
        debuffIndicator.StartIndicator(4, scaleDownTime);
        cathedDebuffs++;
    }

    public void MaggotCathed(float newAcc, float time)
    {
        maggotAcc = newAcc;
        actMaggotTime = time;
        debuffIndicator.StartIndicator(1, actMaggotTime);
        cathedDebuffs++;
    }

    public void Snotty(float speedPercent, float time)
    {
        snotSpeed = speedPercent;
        actSnotTime = time;
        debuffIndicator.StartIndicator(0, actSnotTime);
        cathedDebuffs++;
    }

    public void ReverseControl(float time)
    {
        actReverseTime += time;
        reverseControl = true;
        debuffIndicator.StartIndicator(2, actReverseTime);
        cathedDebuffs++;
    }

    public void BombBlow(Vector3 pos, float time)
    {
        blowedPos = platform.position;
        // A bomb on the right pushes the platform 4 units left and kicks its velocity by 10 to the
        // left. The target is then clamped into the movement range.
        if (pos.x > platform.position.x)
        {
            blowedPos.x -= 4f;
            actPlatformSpeed.x -= 10f;
        }
        else
        {
            blowedPos.x += 4f;
            actPlatformSpeed.x += 10f;
        }
        blowedPos.x = Mathf.Clamp(blowedPos.x, midlePosition - fixedMoveAmplitude, midlePosition + fixedMoveAmplitude);
        actBlowTime += time;
        cathedDebuffs++;
    }

    public void PlatformFlip(Vector3 pos)
    {
        if (pos.x > platform.position.x)
        {
            // targetRotation.z keeps accumulating multiples of 360, so each flip adds one more
            // full turn, negative on z when hit from the right. The velocity kick of half
            // flippingSpeed starts the turn quickly.
            targetRotation.z -= 360f;
            actPlatformRotSpeed.z -= flippingSpeed * 0.5f;
        }
        else
        {
            targetRotation.z += 360f;
            actPlatformRotSpeed.z += flippingSpeed * 0.5f;
        }
        cathedDebuffs++;
    }

    void OnDrawGizmos()
    {
        
        // Draws the two button zones. Each is half the touch width minus twice touchAreaMid wide
        // and is centred a quarter width plus touchAreaMid from touchOffset. With width 8 and
        // touchAreaMid 0.5, each box is 3 wide and centred 2.5 to either side.
        Vector3 leftCenter = new Vector3(
            touchOffset.x - (touchSize.x / 4f + touchAreaMid),
            touchOffset.y,
            transform.position.z);
        Vector3 rightCenter = new Vector3(
            touchOffset.x + (touchSize.x / 4f + touchAreaMid),
            touchOffset.y,
            transform.position.z);

        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(leftCenter, new Vector3(
                        touchSize.x / 2f - touchAreaMid * 2f,
                        touchSize.y,
                        1f));
        Gizmos.DrawWireCube(rightCenter, new Vector3(
                        touchSize.x / 2f - touchAreaMid * 2f,
                        touchSize.y,
                        1f));
    }

}

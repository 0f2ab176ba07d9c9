/*
 * Runs a ball's motion and hits. FixedUpdate keeps the speed between difficulty-scaled limits,
 * which a timed multiplier can raise, and aims the sprite along the flight direction.
 * OnCollisionEnter2D reflects the velocity recorded in the last FixedUpdate. It then applies boss
 * and material damage, changes speed by material, and counts brick hits. When the hits run out,
 * the ball is replaced by a rubber ball. BallChange and BallSplit replace the ball with new
 * instances; the dieing flag blocks a second replacement and makes Update fade the ball out.
 */
using UnityEngine;

public class BallScript : MonoBehaviour
{
    public float damageMultiplier = 1f;
    /// <summary>
    /// Both arrays are indexed by GlobalCtrl.difficultLevel, so they need an entry for every level;
    /// level 2 gives 1.4x damage and 0.8x speed limits.
    /// </summary>
    public float[] diffcultDamagePercent = { 1f, 1.2f, 1.4f };
    public float[] diffcultSpeedPercent = { 1f, 0.9f, 0.8f };


    [Header("Boss Damage")]
    public float bossHitSize;
    public float bossDamageFactor;

    [Space(5)]
    [Header("Speed")]
    public Vector2 launchSpeed;
    [Range(0,10)]
    public float minSpeed;
    [Range(3, 20)]
    public float maxSpeed;
    [Range(0, 20)]
    [Space(5)]
    public float curSpeed;
    /// <summary>
    /// Difficulty-scaled limits, fixed once in Start.
    /// </summary>
    private float fixedMinSpeed;
    private float fixedMaxSpeed;

    [Space(5)]
    [Header("Other")]
    public BallType ballType;

    public enum BallType { Rubber, Wooden, Rock, Snow, Shuriken }

    public int hitCounter;
    /// <summary>
    /// Brick hits left before the ball turns back into a rubber ball, reset from hitCounter in
    /// Start.
    /// </summary>
    private int actHitCounter;
    public float blastRadius;
    public float deathTime;
    public AudioClip dieingSound;
    public float boaringAngle;
    public float rotationEffect;
    public GameObject prefRubberBall;

    private SpriteRenderer sr;
    private Rigidbody2D rb;
    private PlaySoundScript pss;
    private Transform child;
    private ParticleEffect contactFX;
    private Animator anim;
    [Space(10)]
    public ColissionParam[] collParam;
    [System.Serializable]
    public struct ColissionParam
    {
        public CollFunc function;
        public float parameter;
        [Space(5)]
        public float damageFactor;
    }
    public enum CollFunc { Add, Mul }
    private float collSpeed;
    /// <summary>
    /// Starting value for the repeated-angle check in OnCollisionEnter2D.
    /// </summary>
    private float prevCollAngle = 90f;
    private float collAngle;
    private float normAngle;
    private float newFlyAngle;
    private float flyAngle;
    private int speedPercentHash;
    private bool dieing;
    private float dieingTime;
    private float rotationSpeed;
    private float rotationAngle;
    /// <summary>
    /// Set on newly created balls; their first FixedUpdate re-enables the collider and then clears
    /// the flag.
    /// </summary>
    private bool firstCall;
    private float speedLimitBuf;
    /// <summary>
    /// Pre-impact velocity, since by the time OnCollisionEnter2D runs the physics solver has
    /// already changed rb.velocity.
    /// </summary>
    private Vector2 prevRbVelo;
    private float speedMultiplier = 1f;
    private int contacts;
    private float actCurSpeedChangeVelo;
    private float multMaxSpeed;
    private float multMinSpeed;
    private ContactPoint2D lastContact;
    private Vector2 contactNormal;
    private bool testBool;
    /// <summary>
    /// Seconds left during which speedMultiplier scales the limits.
    /// </summary>
    private float speedUpTime;


    // Start is called before the frame update
    void Start()
    {
        dieing = false;
        dieingTime = deathTime;
        child = transform.GetChild(0);
        sr = child.GetComponentInChildren<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        pss = GetComponent<PlaySoundScript>();
        anim = GetComponent<Animator>();
        contactFX = transform.GetChild(1).GetComponent<ParticleEffect>();

        TrailRenderer tr = child.GetComponent<TrailRenderer>();
        if (tr != null)
        {
            tr.sortingLayerName = "Game";
            tr.sortingOrder = 1;
        }
        actHitCounter = hitCounter;
        // Example: minSpeed 4 at level 1 gives 4 * 0.9 = 3.6.
        fixedMinSpeed = minSpeed * diffcultSpeedPercent[GlobalCtrl.difficultLevel];
        fixedMaxSpeed = maxSpeed * diffcultSpeedPercent[GlobalCtrl.difficultLevel];
        speedPercentHash = Animator.StringToHash("SpeedPercent");
    }

    void Update()
    {
        if (ballType != BallType.Rubber)
        {
            // Balls other than rubber spin their sprite child at the rotationSpeed set on each
            // collision.
            rotationAngle += rotationSpeed * Time.deltaTime;
            child.rotation = Quaternion.Euler(0f, 0f, rotationAngle);
        }

        if (dieing)
        {
            Color color = sr.color;
            // Alpha is the share of time left, so it fades from 1 to 0 over deathTime; then the
            // ball is destroyed.
            color.a = dieingTime / deathTime;
            sr.color = color;
            dieingTime -= Time.deltaTime;
            if (dieingTime <= 0f)
            {
                Destroy(gameObject);
            }
        }
    }

    void FixedUpdate()
    {
        curSpeed = rb.velocity.magnitude;
        prevRbVelo = rb.velocity;

        // The multiplier only takes effect while boost time remains; after that the base limits
        // apply again.
        if (speedUpTime > 0f)
        {
            speedUpTime -= Time.fixedDeltaTime;
            multMaxSpeed = fixedMaxSpeed * speedMultiplier;
            multMinSpeed = fixedMinSpeed * speedMultiplier;
        }
        else
        {
            multMaxSpeed = fixedMaxSpeed;
            multMinSpeed = fixedMinSpeed;
        }

        if (ballType == BallType.Rubber)
        {
            // SpeedPercent is the fraction of the top speed, so 6 of 12 gives 0.5.
            anim.SetFloat(speedPercentHash, curSpeed / multMaxSpeed);
        }
        else
        {
            anim.SetFloat(speedPercentHash, 0f);
        }

        // A moving ball slower than the minimum is eased toward it by SmoothDamp (0.1 s smoothing,
        // at most 4 units/s change). A stopped ball is left alone because it has no direction to
        // scale.
        if (curSpeed > float.Epsilon && curSpeed < multMinSpeed)
        {
            curSpeed = Mathf.SmoothDamp(curSpeed, multMinSpeed, ref actCurSpeedChangeVelo, 0.1f, 4f, Time.fixedDeltaTime);
            rb.velocity = rb.velocity.normalized * curSpeed;
        }
        // This uses the speed measured at the start of the step and caps the velocity at the
        // maximum.
        if (curSpeed > multMaxSpeed)
        {
            rb.velocity = rb.velocity.normalized * multMaxSpeed;
        }

        if (curSpeed > float.Epsilon)
        {
            // Atan2 measures from +x, so subtracting 90 makes straight up 0 and moving right -90;
            // the other angles in this class use the same convention.
            flyAngle = Mathf.Atan2(rb.velocity.y, rb.velocity.x) * Mathf.Rad2Deg - 90f;

        }
        else
        {
            flyAngle = 0f;
        }

        RotateBall(flyAngle);

        if (firstCall)
        {
            GetComponent<Collider2D>().enabled = true;
        }
        firstCall = false;

    }

    private void RotateBall(float angle)
    {
        // Only rubber balls aim along the angle; the inner child is reset to zero world rotation
        // so it stays upright.
        if (ballType == BallType.Rubber)
        {
            child.rotation = Quaternion.Euler(0f, 0f, angle);
            child.GetChild(0).rotation = Quaternion.Euler(0f, 0f, 0f);
        }
    }

    public void BallBlast()
    {
        // Every brick within blastRadius is detonated from the ball's position, then the ball is
        // swapped for a rubber ball and fades out.
        Collider2D[] colls = Physics2D.OverlapCircleAll(transform.position, blastRadius);
        transform.GetChild(2).GetComponent<ParticleEffect>().Burst(transform.position, transform.rotation);
        foreach (Collider2D coll in colls)
        {
            if (coll.gameObject.tag == "Brick")
            {
                coll.gameObject.GetComponent<BrickScript>().Detonate(transform.position);
            }
        }
        sr.enabled = false;
        BallChange(prefRubberBall);
        dieing = true;
    }

    public void Unfreeze() {
        // Only a snow ball thaws back into a rubber ball; other types ignore the call.
        if (ballType == BallType.Snow) {
            BallChange(prefRubberBall);
        }
    }

    public void BallChange(GameObject BallPrefab)
    {
        BallChange(BallPrefab, 0f);
        
    }

    public void BallChange(GameObject BallPrefab, float _damageMultAdd)
    {
        // The guard makes the replacement happen at most once, even if several collisions or
        // bonuses arrive in the same frame.
        if (!dieing)
        {
            dieing = true;
            // Destroy waits until the end of the frame, so transform and rb can still be read
            // below; the disabled collider stops further contacts meanwhile.
            Destroy(gameObject);
            GetComponent<Collider2D>().enabled = false;
            GameObject obj = Instantiate(BallPrefab, transform.position, transform.rotation, transform.parent);
            // The replacement keeps this ball's position, parent and velocity, and its sprite
            // rotations are reset.
            obj.GetComponent<Rigidbody2D>().velocity = rb.velocity;
            obj.transform.GetChild(0).rotation = Quaternion.identity;
            obj.transform.GetChild(0).GetChild(0).rotation = Quaternion.Euler(0f, 0f, 0f);
            BallScript bs = obj.GetComponent<BallScript>();
            bs.firstCall = true;
            // The added bonus stacks on the prefab's damageMultiplier; the one-argument overload
            // adds 0.
            bs.damageMultiplier += _damageMultAdd;
        }
    }

    public void BallSplit(int num, float splitAngle)
    {
        if (!dieing)
        {
            GetComponent<Collider2D>().enabled = false;
            // Angle step between copies: num 3 over 30 degrees gives 15, so the copies fly at
            // flyAngle-15, flyAngle and flyAngle+15.
            float splitDirection = splitAngle / (num - 1);
            // Spacing grows with the count, e.g. radius 0.1 with num 3 gives 0.8.
            float distance = GetComponent<CircleCollider2D>().radius * 4 * (num - 1);
            float actAngle = flyAngle;
            actAngle -= splitAngle / 2f;
            Vector3 objPos = transform.position;
            for (int i = 0; i < num; i++)
            {
                // Each copy sits on a circle of that radius, shifted so that the copy at flyAngle
                // lands exactly on the current position and the others fan out beside it.
                objPos.x = transform.position.x - distance * Mathf.Sin(Mathf.Deg2Rad * actAngle) + distance * Mathf.Sin(Mathf.Deg2Rad * flyAngle);
                objPos.y = transform.position.y + distance * Mathf.Cos(Mathf.Deg2Rad * actAngle) - distance * Mathf.Cos(Mathf.Deg2Rad * flyAngle);
                // The copies start with the collider disabled above; firstCall makes each turn it
                // back on.
                GameObject obj = Instantiate(gameObject, objPos, transform.rotation, transform.parent);
                // Each copy keeps the current speed, pointed along actAngle in the up-based
                // convention; angle 0 gives (0, speed).
                obj.GetComponent<Rigidbody2D>().velocity = new Vector2(-rb.velocity.magnitude * Mathf.Sin(Mathf.Deg2Rad * actAngle), rb.velocity.magnitude * Mathf.Cos(Mathf.Deg2Rad * actAngle));
                obj.transform.GetChild(0).rotation = Quaternion.Euler(0f, 0f, actAngle);
                obj.transform.GetChild(0).GetChild(0).rotation = Quaternion.Euler(0f, 0f, 0f);
                obj.GetComponent<BallScript>().firstCall = true;
                actAngle += splitDirection;
            }
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        // Crossing the loser line disables the collider, starts the fade-out and plays the dying
        // sound scaled by speed.
        if (coll.gameObject.tag == "LooserLine")
        {
            GetComponent<Collider2D>().enabled = false;
            dieing = true;
            pss.PlaySound(curSpeed, dieingSound);
        }

        if (coll.gameObject.name == "Blades")
        {
            // Blades push the ball with a random impulse between -25 and 25 on each axis.
            float imp = 25;
            Vector2 impulse = new Vector2(Random.Range(-imp, imp), Random.Range(-imp, imp));
            rb.AddForce(impulse, ForceMode2D.Impulse);
        }

        
    }

    /// <summary>
    /// Editor view of the boss-hit radius and a velocity line scaled by 0.1.
    /// </summary>
    private void  OnDrawGizmos()
    {
        Gizmos.color = Color.black;
        Gizmos.DrawWireSphere(transform.position, bossHitSize);
        if(rb!= null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, transform.TransformPoint(rb.velocity * 0.1f));
        }
    }

    void OnCollisionEnter2D(Collision2D coll)
    {

        if (coll.contacts == null) return;

        if (coll.contacts.Length == 0)
            return;


        //find the resulatant normal from all contact points
        lastContact = coll.contacts[0];

        // Normals of the non-trigger contacts are summed and normalized; touching a corner with
        // normals (1,0) and (0,1) gives about (0.707, 0.707).
        contactNormal = Vector2.zero;
        for (int i = 0; i < coll.contacts.Length; i++)
        {
            if (!coll.contacts[i].collider.isTrigger)
                contactNormal += coll.contacts[i].normal;

        }
        contactNormal = contactNormal.normalized;

        // The part of the pre-impact velocity along the normal; its magnitude is the impact
        // strength used for sound and damage.
        Vector3 objVelo = Vector3.Project(new Vector3(prevRbVelo.x, prevRbVelo.y, 0), new Vector3(contactNormal.x, contactNormal.y, 0));

        // The solver's bounce is replaced by a mirror of the pre-impact velocity.
        rb.velocity = Vector2.Reflect(prevRbVelo, contactNormal);
        
        collSpeed = curSpeed;

        if (coll.gameObject.tag != "Ball")
        {
            PlaySoundScript balkSound = coll.gameObject.GetComponent<PlaySoundScript>();
            if (balkSound != null)
            {
                balkSound.PlaySound(objVelo.magnitude);
            }
        }

        // Boss damage is multiplier * impact² * factor * difficulty: impact 5, factor 0.2,
        // multiplier 1, level 0 gives 5. It reaches every Boss collider within bossHitSize.
        if (coll.gameObject.tag == "BossBalk")
        {
            Collider2D[] colls = Physics2D.OverlapCircleAll(transform.position, bossHitSize);
            foreach (Collider2D col in colls)
            {
                if (col.gameObject.tag == "Boss")
                {
                    col.gameObject.SendMessage("ApplyDamage", damageMultiplier * objVelo.magnitude * objVelo.magnitude * bossDamageFactor * diffcultDamagePercent[GlobalCtrl.difficultLevel]);
                }
            }
        }
        else if (coll.gameObject.tag == "FlyBoss")
        {
            coll.gameObject.SendMessage("ApplyDamage", damageMultiplier * objVelo.magnitude * objVelo.magnitude * bossDamageFactor * diffcultDamagePercent[GlobalCtrl.difficultLevel]);
        }
        normAngle = Mathf.Atan2(contactNormal.y, contactNormal.x) * Mathf.Rad2Deg - 90f;
        RotateBall(normAngle);

        if (ballType == BallType.Rubber)
        {
            anim.SetBool("Bounce", true);
        }
        contactFX.Burst(new Vector3(lastContact.point.x, lastContact.point.y, transform.position.z), Quaternion.Euler(new Vector3(0f, 0f, normAngle + 45f)));
        
        newFlyAngle = Mathf.Atan2(rb.velocity.y, rb.velocity.x) * Mathf.Rad2Deg - 90f;
        // The difference is wrapped into -180..180, so 200 becomes -160.
        collAngle = normAngle - newFlyAngle;
        if (collAngle > 180)
        {
            collAngle = collAngle - 360;
        }
        else if (collAngle < -180)
        {
            collAngle = 360 + collAngle;
        }
        
        if (ballType != BallType.Shuriken)
        {
            // The spin grows with how glancing the hit was, from the pre-hit flight angle, times
            // the new speed; a head-on hit gives almost none. A shuriken always spins at
            // rotationEffect.
            rotationSpeed = Mathf.Sin(Mathf.Deg2Rad * (flyAngle - normAngle)) * rb.velocity.magnitude * rotationEffect;
        }
        else
        {
            rotationSpeed = rotationEffect;
        }
        

        // When this bounce repeats the previous angle within 1 degree, the velocity is turned 1
        // degree, which breaks up a repeating bounce path.
        if (Mathf.Abs(Mathf.Abs(collAngle) - Mathf.Abs(prevCollAngle)) < 1)
        {
            rb.velocity = Quaternion.Euler(0f, 0f, -1f * Mathf.Sign(collAngle)) * rb.velocity;
            newFlyAngle = Mathf.Atan2(rb.velocity.y, rb.velocity.x) * Mathf.Rad2Deg - 90f;
            collAngle = normAngle - newFlyAngle;
            if (collAngle > 180)
            {
                collAngle = collAngle - 360;
            }
            else if (collAngle < -180)
            {
                collAngle = 360 + collAngle;
            }

        }
        prevCollAngle = collAngle;

        if (coll.gameObject.tag == "Brick")
        {
            // Each brick hit uses one of the remaining hits, and a snow ball freezes the brick.
            actHitCounter--;
            if (ballType == BallType.Snow) {
                coll.gameObject.SendMessage("Freeze");
            }
        }

        MyMaterial mm = coll.gameObject.GetComponent<MyMaterial>();
        if (mm != null)
        {
            MyMaterial.MyMaterialType myMat = mm.material;
            // Damage follows the same square law, and is sent only when the material's factor is
            // positive.
            if (collParam[(int)myMat].damageFactor > float.Epsilon)
            {
                coll.gameObject.SendMessage("ApplyDamage", damageMultiplier * objVelo.magnitude * objVelo.magnitude * collParam[(int)myMat].damageFactor  * diffcultDamagePercent[GlobalCtrl.difficultLevel]);
            }

            // Rubber adds to or scales the reflected velocity, so Mul 1.2 speeds each bounce by
            // 20%. Other materials rebuild the speed from collSpeed: Add -1 at 8 gives 7.
            // FixedUpdate clamps the result on the next step.
            if (myMat == MyMaterial.MyMaterialType.rubber)
            {
                switch (collParam[(int)myMat].function)
                {
                    case CollFunc.Add:
                        rb.velocity += rb.velocity.normalized * collParam[(int)myMat].parameter;
                        break;
                    case CollFunc.Mul:
                        rb.velocity *= collParam[(int)myMat].parameter;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (collParam[(int)myMat].function)
                {
                    case CollFunc.Add:
                        rb.velocity = rb.velocity.normalized * (collSpeed + collParam[(int)myMat].parameter);
                        break;
                    case CollFunc.Mul:
                        rb.velocity = rb.velocity.normalized * collSpeed * collParam[(int)myMat].parameter;
                        break;
                    default:
                        break;
                }
            }
        }
        
        
        // Once the hits run out the ball becomes a rubber ball; otherwise it plays a hit sound
        // scaled by impact.
        if (actHitCounter <= 0)
        {
            BallChange(prefRubberBall);
        }
        else
        {
            pss.PlaySound(objVelo.magnitude);
        }
    }

    public void MultiplySpeed(float speedMult, float time)
    {
        // The multiplier is replaced while the times add up, so two 3 s calls give 6 s at the
        // latest multiplier.
        speedMultiplier = speedMult;
        speedUpTime += time;
    }

    private void LaunchBall()
    {
        // firstCall makes the next FixedUpdate enable the collider.
        firstCall = true;
        rb.velocity = launchSpeed;
    }
}

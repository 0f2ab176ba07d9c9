/*
 * Drives a flying boss that is pooled inactive and brought into play by Spawn, which resets its
 * state and calls FlyIn to teleport it to the spawn point with its collider on. FixedUpdate steers
 * the Rigidbody2D by easing its velocity toward a target chosen from three modes: normal flight,
 * hovering while an attack is pending, or fast flight while flown away. Collisions bounce the
 * flight direction off the averaged contact normal, and CheckDirection mirrors the sprite to match
 * it. Each SpawnAtack counts down the attacks left, and the last one sends the boss away until a
 * timer brings it back. ApplyDamage ends in death, after which the object switches itself off once
 * its particles finish.
 */
using UnityEngine;

public class BossFlying : MonoBehaviour
{
    public GameObject rendererObject;
    public float lowBorder;

    public GameObject floatingDamage;

    [Space(5)]
    [Header("Speed")]
    public Vector2 initVelocity;
    public float dirCorrectionSpeed;

    [Space(5)]
    [Header("Timings")]
    [Range(5, 60)]
    public float minAtackTime;
    [Range(10, 60)]
    public float maxAtackTime;
    [Range(10, 60)]
    public float flyAwayTime;
    public int atacksBeforFlyAway;

    [Space(5)]
    [Header("Boss Health")]
    public float startHealth;
    public float minimalDamage;
    /// <summary>
    /// Health left; Spawn resets it to startHealth, and ApplyDamage lowers it by at least
    /// minimalDamage per hit.
    /// </summary>
    public float actHealth;

    [Space(5)]
    [Header("Atack")]
    public GameObject prefAtackObj;
    public Vector3 atackPosShift;
    public AudioClip[] dieingSounds;
    public AudioClip[] atackSounds;

    public AudioSource idleAudio;

    /// <summary>
    /// Half-extents of a box around the world origin; outside it the boss counts as out of view and
    /// its idle audio pauses, while its movement goes on.
    /// </summary>
    public Vector2 notAwaySize;

    private Animator anim;
    private ParticleSystem ps;
    private Rigidbody2D rb;
    private Collider2D localCollider;
    private PlaySoundScript pss;
    private bool started;
    private bool dieing;

    private float atackTime;
    private float nextAtackTime;
    private Transform bonuses;

    private int actAtackCount;

    
    /// <summary>
    /// Seconds spent flown away, compared against nextFlyInTime (set to flyAwayTime) to decide when
    /// FlyIn runs again.
    /// </summary>
    private float flyInTime;
    private float nextFlyInTime;
    private bool flewAway;

    private bool outOfView;

    private Vector3 spawnPosition;

    [SerializeField]
    private Vector2 flyVelocity;
    private Vector2 contactNormal;
    private bool atacking;

    private bool prevPaused;
    private bool paused;

    private Vector2 lerpVelocityTarget;



    void Start()
    {
        // Runs once. The object is switched on so the components can be cached, then switched off
        // again to stay in the pool until Spawn.
        if (!started)
        {
            started = true;
            gameObject.SetActive(true);
            anim = GetComponent<Animator>();
            ps = GetComponent<ParticleSystem>();
            rb = GetComponent<Rigidbody2D>();
            localCollider = GetComponent<Collider2D>();
            pss = GetComponent<PlaySoundScript>();
            bonuses = GameObject.FindGameObjectWithTag("Bonuses").transform;

            gameObject.SetActive(false);
        }
    }

    public void Spawn(Vector3 _position)
    {
        // Start is called directly so the cached components exist even if the object has never
        // been active.
        Start();

        nextAtackTime = Random.Range(minAtackTime, maxAtackTime);

        dieing = false;
        actAtackCount = atacksBeforFlyAway;

        if (rendererObject != null)
        {
            rendererObject.SetActive(true);
        }

        actHealth = startHealth;

        spawnPosition = _position;
        FlyIn();
    }

    void FlyAway()
    {
        flyInTime = 0;
        nextFlyInTime = flyAwayTime;
        actAtackCount = atacksBeforFlyAway;
        flewAway = true;

        // With its collider off, the boss can neither be hit nor bounced until FlyIn turns it back
        // on.
        localCollider.enabled = false;
    }

    void FlyIn()
    {
        flewAway = false;
        // A flown-away boss always returns to the position passed to its last Spawn.
        transform.position = spawnPosition;

        localCollider.enabled = true;
        gameObject.SetActive(true);

        flyVelocity = initVelocity;
        CheckDirection();

        rb.velocity = initVelocity;

        idleAudio.Play();
    }

    public void SpawnAtack()
    {
        // The shift is given for a right-facing boss; when CheckDirection has set scale x to -1,
        // its x part is mirrored so the attack appears in front.
        Vector3 shift = atackPosShift;
        // Clearing this lets FixedUpdate stop holding the boss still and resume normal flight.
        atacking = false;

        if (transform.localScale.x < 0)
        {
            shift.x = -shift.x;
        }

        GameObject.Instantiate(prefAtackObj, transform.position + shift, Quaternion.identity, bonuses);
        
        // For example, with atacksBeforFlyAway at 3, the third attack after a spawn or return
        // triggers FlyAway, which refills the counter.
        actAtackCount--;

        if(actAtackCount <= 0)
        {
            FlyAway();
        }
    }

    void CheckDirection()
    {
        // The scale x sign is set from flyVelocity rather than from the body's current velocity,
        // so the sprite flips as soon as a new direction is chosen, e.g. x = -2 gives scale x =
        // -1.
        Vector3 ls = transform.localScale;

        if (flyVelocity.x < 0)
        {
            ls.x = - 1;
        }
        else
        {
            ls.x = 1;
        }

        transform.localScale = ls;
    }

    public void ApplyDamage(float damage)
    {
        // Small hits are raised to the floor: with minimalDamage 10, a hit of 3 removes 10.
        if(damage < minimalDamage)
        {
            damage = minimalDamage;
        }

        actHealth -= damage;

        if (actHealth > 0)
        {
            pss.PlaySound(damage);

            // Fraction of health left, e.g. 60 of 100 gives 0.6, passed to the floating display.
            float shownScaleValue = actHealth / startHealth;

            GameObject ft = Instantiate(floatingDamage, transform.position, Quaternion.identity);
            ft.GetComponent<FloatTextScript>().Show(shownScaleValue, 0f);
        }
        else if (!dieing)
        {
            dieing = true;
            
            idleAudio.Stop();
            ps.Play();

            pss.PlaySound(damage, dieingSounds);
            
            localCollider.enabled = false;

            rb.velocity = Vector2.zero;

            if (rendererObject != null)
            {
                rendererObject.SetActive(false);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.contacts == null)
            return;

        if (coll.contacts.Length == 0)
            return;

        MyMaterial mm = coll.gameObject.GetComponent<MyMaterial>();

        // Normals are summed only over non-trigger contacts; if every contact is a trigger the sum
        // stays zero, and so does the new flyVelocity.
        contactNormal = Vector2.zero;

        for(int i = 0; i < coll.contacts.Length; i++)
        {
            if (!coll.contacts[i].collider.isTrigger)
            {
                contactNormal += coll.contacts[i].normal;
            }
        }

        contactNormal = contactNormal.normalized;

        // The averaged normal is turned by a random angle of up to 80 degrees either way and given
        // the speed of initVelocity; with initVelocity (3,4) the boss leaves at speed 5 somewhere
        // within 80 degrees of the surface normal.
        flyVelocity = Quaternion.AngleAxis(Random.Range(-80f, 80f), Vector3.forward) * contactNormal * initVelocity.magnitude;


        CheckDirection();
    }

    void FixedUpdate()
    {
        if (!dieing)
        {
            outOfView = Mathf.Abs(transform.position.x) > notAwaySize.x || Mathf.Abs(transform.position.y) > notAwaySize.y;
            // Pause only drives the idle audio, which is paused or resumed on the step where the
            // state changes.
            paused = GlobalCtrl.instance.IsGamePaused() || outOfView;
            if(paused && !prevPaused)
            {
                idleAudio.Pause();
            }
            if (!paused && prevPaused)
            {
                idleAudio.UnPause();
            }

            prevPaused = paused;

            if (!flewAway)
            {
                // Below lowBorder the boss heads back along initVelocity at three times that speed
                // to climb out.
                if (transform.position.y < lowBorder)
                {
                    flyVelocity = initVelocity;

                    lerpVelocityTarget = flyVelocity * 3;
                }
                else if (!atacking)
                {
                    lerpVelocityTarget = flyVelocity;
                }
                else
                {
                    lerpVelocityTarget = Vector2.zero;
                }

                // The attack timer runs only while not flown away; when it fires the boss sets the
                // Animator's Atack flag and hovers until SpawnAtack clears atacking.
                if (atackTime >= nextAtackTime)
                {
                    atackTime = 0;

                    nextAtackTime = Random.Range(minAtackTime, maxAtackTime);

                    anim.SetBool("Atack", true);
                    atacking = true;
                }
                atackTime += Time.fixedDeltaTime;
            }
            else
            {
                lerpVelocityTarget = flyVelocity * 3;

                if (flyInTime >= nextFlyInTime)
                {
                    flyInTime = 0;

                    FlyIn();
                }

                flyInTime += Time.fixedDeltaTime;
            }

            // Lerp eases the body toward the target; with fixedDeltaTime 0.02 and
            // dirCorrectionSpeed 5 it covers 10% of the gap each physics step.
            rb.velocity = Vector2.Lerp(rb.velocity, lerpVelocityTarget, Time.fixedDeltaTime * dirCorrectionSpeed);
        }
        else if (!ps.isPlaying)
        {
            gameObject.SetActive(false);
        }
    }

    public void AtackSound()
    {
        if (atackSounds.Length > 0)
        {
            pss.PlaySound(1, atackSounds);
        }
    }

    void OnDrawGizmos()
    {

        Gizmos.color = Color.black;

        if (rb != null)
        {
            Gizmos.color = Color.green;
            // Green shows the real velocity and red the intended flyVelocity, both scaled by 0.1.
            Gizmos.DrawLine(transform.position, transform.TransformPoint(rb.velocity * 0.1f));

            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, transform.TransformPoint(flyVelocity * 0.1f));
        }
    }


}

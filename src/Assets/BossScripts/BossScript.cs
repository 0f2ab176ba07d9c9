/*
 * Runs a walking boss that waits inactive until Spawn places it, faces it and reports it to the
 * BossSpawn parent. Update keeps two independent timers: one switches between walking and idle on
 * random intervals, the other sets the Animator's Atack flag near the middle of the level, after
 * which SpawnAtack creates the attack object under the Bonuses transform. Named trigger colliders
 * turn the boss around through Flip, which picks a y rotation of 0 or 180 degrees that SpawnAtack
 * also reads to mirror its attack offset. ApplyDamage works only while the boss stands on
 * something: it squashes and bounces the boss, which Update then unsquashes, or, when health runs
 * out, reports the death and hides it until its particles end.
 */
using UnityEngine;

public class BossScript : MonoBehaviour
{
    public GameObject rendererObject;

    /// <summary>
    /// Inverts every Flip, for bosses whose art faces the other way.
    /// </summary>
    public bool swapDirection;

    public float speedPercent;

    [Header("Timings")]
    [Range(5, 60)]
    public float minWalkTime;
    [Range(10, 60)]
    public float maxWalkTime;
    
    [Space(5)]
    [Range(0, 10)]
    public float minIdleTime;
    [Range(0, 10)]
    public float maxIdleTime;
    
    [Space(5)]
    [Range(5, 60)]
    public float minAtackTime;
    [Range(10, 60)]
    public float maxAtackTime;
    
    [Space(5)]
    public bool isAnt;
    public bool isMaggot;

    [Space(5)]
    [Header("Boss Health")]
    public float startHealth;
    public float minimalDamage;
    public float actHealth;
    public GameObject floatingDamage;
    
    [Space(5)]
    [Header("Impact")]

    public float jumpVeloPerDamage = 0.5f;
    public float jumpMin;
    public float jumpMax = 2.5f;
    /// <summary>
    /// Length of the downward raycast that must hit something for damage to count.
    /// </summary>
    public float groundedDistance = 0.51f;

    [Space(5)]
    
    public float squashSize = 0.5f;
    public float unsquashSpeed = 50;


    public GameObject prefAtackObj;
    public Vector3 atackPosShift;
    public AudioClip[] dieingSounds;
    public AudioClip[] atackSounds;

    /// <summary>
    /// When set, the SpriteRenderer is looked up on the first child instead of on this object.
    /// </summary>
    public bool rotationFix;

    private Animator anim;
    private Rigidbody2D rb;
    private ParticleSystem ps;
    private SpriteRenderer sr;
    private PlaySoundScript pss;
    private Collider2D collid;

    private bool dieing;
    private bool walking;

    private float nextWalkTime;
    private float walkTime;
    private float atackTime;
    private float nextAtackTime;
    /// <summary>
    /// Scale cached once in Start; squashing is always computed from it and Update always eases
    /// back to it.
    /// </summary>
    private Vector3 normalScale;

    private Collider2D wallCollid;
    private Transform bonuses;

    private bool started;

    void Start()
    {
        if (!started)
        {
            started = true;
            gameObject.SetActive(true);
            anim = GetComponent<Animator>();
            rb = GetComponent<Rigidbody2D>();
            ps = GetComponent<ParticleSystem>();
            bonuses = GameObject.FindGameObjectWithTag("Bonuses").transform;

            if (!rotationFix)
            {
                sr = GetComponent<SpriteRenderer>();
            }
            else
            {
                sr = transform.GetChild(0).GetComponent<SpriteRenderer>();
            }

            pss = GetComponent<PlaySoundScript>();

            // Read while the object is still unsquashed, so later squashes cannot change the base
            // scale.
            normalScale = transform.localScale;

            gameObject.SetActive(false);
        }
    }

    void DelayedStart()
    {
        gameObject.SetActive(true);

        collid = GetComponent<Collider2D>();
        wallCollid = GameObject.FindGameObjectWithTag("Wall").GetComponent<Collider2D>();

        Physics2D.IgnoreCollision(collid, wallCollid);

        // The loop covers every child of the parent, this boss included, so sibling bosses pass
        // through one another.
        for (int i = 0; i < transform.parent.childCount; i++)
        {
            Physics2D.IgnoreCollision(collid, transform.parent.GetChild(i).GetComponent<Collider2D>());
        }

        gameObject.SetActive(false);

    }

    void Update()
    {
        if (!dieing)
        {
            // Undoes the hit squash at unsquashSpeed units of scale per second.
            transform.localScale = Vector3.MoveTowards(transform.localScale, normalScale, unsquashSpeed * Time.deltaTime);

            // Spawn sets nextWalkTime to 0 with walking false, so the first Update flips to
            // walking and picks a walk duration; after that walk and idle phases alternate.
            if (walkTime >= nextWalkTime)
            {
                walkTime = 0;

                walking = !walking;

                if (walking)
                {
                    nextWalkTime = Random.Range(minWalkTime, maxWalkTime);
                    anim.SetFloat("SpeedPercent", speedPercent);
                    anim.SetBool("Walk", true);
                }
                else
                {
                    nextWalkTime = Random.Range(minIdleTime, maxIdleTime);
                    anim.SetBool("Walk", false);
                }
            }
            walkTime += Time.deltaTime;

            if (atackTime >= nextAtackTime)
            {
                atackTime = 0;

                nextAtackTime = Random.Range(minAtackTime, maxAtackTime);

                // Attacks start only within 4 units of x = 0; otherwise this attack time is used
                // up and a new random wait is drawn.
                if (Mathf.Abs(transform.position.x) < 4)
                {
                    if (!isAnt)
                    {
                        anim.SetBool("Atack", true);
                    }
                    else
                    {

                        AntBuilder[] antBuilders = bonuses.GetComponentsInChildren<AntBuilder>();
                        // An ant boss holds back while four or more AntBuilder objects already sit
                        // under Bonuses.
                        if (antBuilders.Length < 4)
                        {
                            anim.SetBool("Atack", true);
                        }

                    }
                }
            }
            atackTime += Time.deltaTime;

        }
        else if (!ps.isPlaying)
        {
            gameObject.SetActive(false);
        }
    }

    public void SpawnAtack()
    {
        Vector3 shift = atackPosShift;

        // Flip leaves the y rotation at 0 or 180, so any value above zero means the boss faces the
        // other way and the offset is mirrored.
        if (transform.rotation.eulerAngles.y > float.Epsilon)
        {
            shift.x = -shift.x;
        }

        GameObject.Instantiate(prefAtackObj, transform.position + shift, Quaternion.identity, bonuses);

        // A maggot boss is used up by its attack: it reports itself destroyed to the parent and
        // switches off at once.
        if (isMaggot)
        {
            transform.parent.GetComponent<BossSpawn>().BossDestroyed();
            gameObject.SetActive(false);
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.name == "BossLeftTrigger")
        {
            Flip(true);
        }
        else if(coll.gameObject.name == "BossRightTrigger")
        {
            Flip(false);
        }

    }

    void Flip(bool direction)
    {
        Vector3 eulers = transform.rotation.eulerAngles;

        if (swapDirection)
        {
            direction = !direction;
        }

        // true gives rotation y 0 and false gives 180, after swapDirection has had its say; a left
        // trigger calls Flip(true).
        if (direction )
        {
            eulers.y = 0;
        }
        else
        {
            eulers.y = 180;
        }
        transform.rotation = Quaternion.Euler(eulers);
    }

    public void Spawn(Vector3 _position, bool orientation)
    {
        // Start is called directly so components and normalScale are cached even if the object has
        // never been active.
        Start();

        nextWalkTime = 0;
        walkTime = 0;
        walking = false;

        nextAtackTime = Random.Range(minAtackTime, maxAtackTime);
        atackTime = 0;

        dieing = false;
        
        if (sr != null)
        {
            sr.enabled = true;
        }

        if(rendererObject != null)
        {
            rendererObject.SetActive(true);
        }

        actHealth = startHealth;

        transform.position = _position;
        Flip(orientation);

        gameObject.SetActive(true);

        // The parent's count of bosses in play rises by one for each Spawn.
        transform.parent.GetComponent<BossSpawn>().BossRespawned();
    }

    public void ApplyDamageTest()
    {
        ApplyDamage(50);
    }

    public void AtackSound()
    {
        if(atackSounds.Length > 0)
        {
            pss.PlaySound(1, atackSounds);
        }
    }

    void ApplyDamage(float damage)
    {
        // Hits are ignored unless something lies within groundedDistance below the boss, so it
        // cannot be hit again while still bouncing from a previous hit.
        if(Physics2D.Raycast (transform.position, -Vector2.up, groundedDistance))
        {

            anim.SetBool("Damage" , true);

            if (damage < minimalDamage)
            {
                damage = minimalDamage;
            }

            actHealth -= damage;

            if (actHealth > 0)
            {
                pss.PlaySound(damage);
                float shownScaleValue = actHealth / startHealth;

                // For example, damage 4 with jumpVeloPerDamage 0.5 gives 2, inside the default 0
                // to 2.5 range; the squash s is then 0.5 × 2 / 2.5 = 0.4, so width becomes 1.4 and
                // height 0.6 of normal and the boss jumps up at 2.
                float jVelo = Mathf.Clamp(damage * jumpVeloPerDamage, jumpMin, jumpMax);


                // squash 

                float s = squashSize * (jVelo / jumpMax);

                transform.localScale = new Vector3(normalScale.x * (1 + s), normalScale.y * (1 - s), normalScale.z);


                rb.velocity = new Vector3(0, jVelo, 0);


                GameObject ft = Instantiate(floatingDamage, transform.position, Quaternion.identity);
                ft.GetComponent<FloatTextScript>().Show(shownScaleValue, 0f);
            }
            else if (!dieing)
            {
                dieing = true;
                // Guarded by dieing, so each death lowers the parent's count only once.
                transform.parent.GetComponent<BossSpawn>().BossDestroyed();
                ps.Play();

                pss.PlaySound(damage, dieingSounds);

                if (sr != null)
                {
                    sr.enabled = false;
                }

                if (rendererObject != null)
                {
                    rendererObject.SetActive(false);
                }
            }
        }
    }
}

/*
 * Drives a fan that blows rigidbodies along its flow child and plays start, loop and stop sounds.
 * Update watches the game pause state to pause or resume audio, picks a clip when work changes,
 * and eases actSpeed toward 1 when on or 0.45 when off, feeding it to the animator. FixedUpdate
 * reads the same actSpeed: above 0.5 it casts raysNumber parallel rays across fanWidth and pushes
 * each non-trigger rigidbody they hit. The public switch methods only set work or direction, and
 * their effects follow on later frames.
 */
using UnityEngine;

public class Fan : MonoBehaviour
{
    public float force;
    public float fanWidth;
    [Header("Control")]
    public bool work;
    [Header("Initial")]
    public bool initWork;
    [Header("Sounds")]
    public AudioClip startSound;
    public AudioClip workSound, stopSound;

    private Transform flow;
    private ParticleSystem flowParticles;
    private Collider2D flowCollider;
    private Animator anim;
    private float actSpeed;
    private int hashSpeed;
    private AudioSource audioSource;
    public float maxDistance = 10;
    public uint raysNumber = 5;
    private bool prevWork;
    private bool prevPaused, paused;
    public bool direction = true;
    public bool initDirection = true;

    void Start ()
    {
        flow = transform.GetChild(0);
        flowParticles = flow.GetChild(0).GetComponent<ParticleSystem>();
        audioSource = GetComponent<AudioSource>();
        flowCollider = flow.GetComponent<BoxCollider2D>();
        anim = GetComponent<Animator>();
        hashSpeed = Animator.StringToHash("Speed");
        // Starting at the end value that matches work skips the ramp on the first frames.
        if (work)
            actSpeed = 1;
        else
            actSpeed = 0.45f;

        // Because prevWork starts at initWork, a work value that already differs from initWork
        // makes the first Update play the start or stop sound.
        prevWork = initWork;
    }

    public void Toggle()
    {
        work = !work;
    }
    public void TurnOn()
    {
        work = true;
    }
    public void TurnOff()
    {
        work = false;
    }

    public void Reverse()
    {
        direction = !direction;
    }
    public void Forward()
    {
        direction = true;
    }
    public void Backward()
    {
        direction = false;
    }

    private void Update()
    {
        // Comparing against prevPaused pauses or resumes audio once per change rather than on
        // every frame.
        paused = GlobalCtrl.instance.IsGamePaused();

        if (paused && !prevPaused)
        {
            audioSource.Pause();
        }
        if (!paused && prevPaused)
        {
            audioSource.UnPause();
        }
        prevPaused = paused;

        // With time stopped no clip is switched or started, but prevWork still updates below, so a
        // change made while stopped plays no start or stop sound.
        if (Time.timeScale > float.Epsilon)
        {
            if (work != prevWork)
            {
                audioSource.loop = false;
                if (work)
                {
                    audioSource.clip = startSound;
                    audioSource.Play();
                }
                else
                {
                    audioSource.clip = stopSound;
                    audioSource.Play();
                }
            }
            else if (work && !audioSource.isPlaying)
            {
                audioSource.loop = true;
                audioSource.clip = workSound;
                audioSource.Play();
            } 
        }

        if (work)
        {
            // At 2 per second, going from 0.45 to 1 takes about 0.275 s, and the 0.5 blowing
            // threshold is crossed after 0.025 s.
            actSpeed = Mathf.MoveTowards(actSpeed, 1, 2 * Time.deltaTime);
            if (!flowParticles.isPlaying)
                flowParticles.Play();
        }
        else
        {
            actSpeed = Mathf.MoveTowards(actSpeed, 0.45f, 2 * Time.deltaTime);
            if (flowParticles.isPlaying)
                flowParticles.Stop();
        }

        anim.SetFloat(hashSpeed, actSpeed);

        prevWork = work;
    }
    public void Respawn()
    {
        // Resets the button on child 1 to match initWork by writing its state directly, so none of
        // its events run.
        transform.GetChild(1).GetComponent<MyButton>().state = initWork;
        work = initWork;
        direction = initDirection;
    }

    void FixedUpdate()
    {
        if (actSpeed > 0.5f)
        {
            // While blowing, the flow collider stops blocking bodies; when idle it is solid again.
            flowCollider.isTrigger = true;
            // calculate step between rays
            float between = fanWidth / (raysNumber - 1);
            // calculate first shift
            float offset = -fanWidth / 2;
            // cast all rays
            Vector2 flowDir = flow.TransformDirection(Vector2.right);
            Vector2 offsetDir = flow.TransformDirection(Vector2.up);
            Vector2 raySource;
            for (int i = 0; i < raysNumber; i++)
            {
                // Worked example: fanWidth 1 and raysNumber 5 give between 0.25 and offsets -0.5,
                // -0.25, 0, 0.25 and 0.5 along the flow's local up.
                raySource.x = flow.position.x + offset * offsetDir.x;
                raySource.y = flow.position.y + offset * offsetDir.y;
                RaycastHit2D hit = Physics2D.Raycast(raySource, flowDir, maxDistance);
                if (hit && hit.rigidbody != null && hit.collider.isTrigger == false)
                {
                    float resultForce = force;
                    // Within distance 1 the full force applies; beyond that it falls as
                    // 1/distance, so force 10 at distance 4 gives 2.5.
                    if (hit.distance > 1)
                    {
                        resultForce = force / hit.distance;
                    }
                    // Mostly pushes against the hit surface, with 0.8 of the negated normal and a
                    // 0.2 share along the flow, split evenly over all rays.
                    Vector2 ForceforAdding = (flowDir * 0.2f - hit.normal * 0.8f) * resultForce / raysNumber;
                    if (!direction)
                    {
                        ForceforAdding = -ForceforAdding;
                    }
                    hit.rigidbody.AddForceAtPosition(ForceforAdding, hit.point);
                }
                offset += between;
            }
        }
        else
        {
            flowCollider.isTrigger = false;
        }
    }
}

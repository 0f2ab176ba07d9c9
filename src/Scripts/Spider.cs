/*
 * Moves a spider forward along its local right axis and turns it by a random angle whenever its
 * sensor child touches something. FixedUpdate sets rotate from a short circle cast, and Update
 * picks a target rotation when rotate switches on, then turns until within 0.1 degrees and resumes
 * walking. A Ball or Platform trigger squashes it: it notifies the SpiderSpawner on its
 * grandparent, plays its sound and switches to the Die animation. From then on it is destroyed on
 * any physics step where the animator's current state is not named Die.
 */
using UnityEngine;

public class Spider : MonoBehaviour
{
    public float rotAngle = 45;
    public float rotAngleRnd = 30;
    public float moveSpeed = 0.5f;
    public float rotSpeed = 180;

    private Animator anim;
    private SpriteRenderer sr;
    private Transform sensor;
    private PlaySoundScript pss;
    private GameObject shadow;
    private RaycastHit2D hit;
    private Quaternion targetRotation;
    private bool firstHit;
    private bool move, prevMove;
    private bool rotate, prevRotate;
    private bool die;

    // Use this for initialization
    void Start ()
    {
        anim = GetComponent<Animator>();
        sr = GetComponent<SpriteRenderer>();
        pss = GetComponent<PlaySoundScript>();
        sensor = transform.GetChild(0);
        shadow = transform.GetChild(1).gameObject;
        anim.SetBool("Move", true);
        firstHit = true;
    }

    private void Update()
    {
        if (!die)
        {
            if (rotate && !prevRotate)
            {
                // Turns left or right with equal odds; with rotAngle 45 and rotAngleRnd 30 the
                // turn is 15 to 75 degrees either way.
                if (Random.Range(0.0f, 1.0f) >= 0.5f)
                    targetRotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z + rotAngle + Random.Range(-rotAngleRnd, rotAngleRnd));
                else
                    targetRotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z - rotAngle + Random.Range(-rotAngleRnd, rotAngleRnd));
            }
            if (rotate)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotSpeed * Time.deltaTime);
                if (Mathf.Abs(transform.rotation.eulerAngles.z - targetRotation.eulerAngles.z) < 0.1f)
                    rotate = false;
            }
            else
            {
                transform.position += transform.right * moveSpeed * Time.deltaTime;
            }
            prevRotate = rotate;
        }
    }

    void FixedUpdate ()
    {
        if (!die)
        {
            hit = Physics2D.CircleCast(sensor.position, 0.08f, Vector2.right * Mathf.Cos(transform.rotation.eulerAngles.y), 0.01f);
            // Hits are ignored until the sensor has been clear once, so a spider that starts out
            // touching something does not begin by turning.
            if (hit && !firstHit)
            {
                rotate = true;
            }
            if (firstHit && !hit)
            {
                firstHit = false;
            }
        }
        else
        {
            if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Die"))
            {
                Destroy(gameObject);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!die)
        {
            if (collision.tag == "Ball" || collision.tag == "Platform")
            {
                pss.PlaySound(0);
                transform.parent.parent.GetComponent<SpiderSpawner>().SpiderSquashed();
                shadow.SetActive(false);
                die = true;
                anim.SetBool("Move", false);
                anim.SetBool("Die", true);
                // A random rotation and a random saturated, bright hue vary the look of each
                // squashed spider.
                transform.rotation = Quaternion.Euler(0, 0, Random.Range(-180f, 180f));
                sr.color = Random.ColorHSV(0, 1, 0.75f, 1, 0.75f, 1, 1, 1);
            }
        }
    }
}

/*
 * Freezes every IceBrick found at Start for frozenTime seconds, then unfreezes them together with
 * each BallScript under the BallsInGame object. actTimer is -1 when idle, counts down after
 * Freeze, and triggers Unfreeze when it reaches exactly zero.
 */
using UnityEngine;


public class Freezer : MonoBehaviour
{
    public float frozenTime;
    private float actTimer;
    private IceBrick[] bricks;
    private GameObject balls;
    private Animator anim;
    private bool frozen;
    private AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        bricks = FindObjectsOfType<IceBrick>();
        anim = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        balls = GameObject.FindGameObjectWithTag("BallsInGame");
        // -1 is the idle value, which FixedUpdate ignores.
        actTimer = -1;
    }

    public void Respawn()
    {
        // A running or just-expired countdown means the bricks may still be frozen, so they are
        // released before the reset.
        if (actTimer >= 0)
            Unfreeze();
        actTimer = -1;
    }

    public void Freeze()
    {
        // Calling Freeze again while frozen does not restart the timer.
        if (frozen == false)
        {
            actTimer = frozenTime;
            audioSource.Play();
            anim.SetBool("Freeze", true);
            foreach (IceBrick brick in bricks)
            {
                brick.Freeze();
            }
            frozen = true;
        }
    }

    private void FixedUpdate()
    {
        if (actTimer > 0)
        {
            // MoveTowards stops exactly at 0, which the equality check below relies on.
            actTimer = Mathf.MoveTowards(actTimer, 0, Time.fixedDeltaTime);
        }
        else if (actTimer == 0)
        {
            Unfreeze();
            actTimer = -1;
        }
    }

    public void Unfreeze()
    {
        if (frozen == true)
        {
            anim.SetBool("Unfreeze", true);
            foreach(IceBrick brick in bricks)
            {
                brick.Unfreeze();
            }
            frozen = false;
            BallScript[] ballScripts = balls.transform.GetComponentsInChildren<BallScript>();
            for (int i = 0; i < ballScripts.Length; i++)
            {
                ballScripts[i].Unfreeze();
            }
        }
    }
}

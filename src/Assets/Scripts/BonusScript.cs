/*
 * A bonus template stays in place with its sprite hidden, and DropBonus clones it under the
 * "Bonuses" container. The clone falls at a randomized speed with a looping sound and gets a
 * trigger circle collider that a catcher can detect. Catch hides it, disables the collider and
 * plays the catch sound once. Update destroys the clone when the catch sound ends or when it drops
 * below local y -2. Catch needs Fall to have run first, since Fall creates the collider and sets
 * the sound source.
 */
using UnityEngine;

public class BonusScript : MonoBehaviour
{
    private GameObject bonuses;

    public int coinCost;

    public enum BonusType { Split, RockBall, RubberBall, WoodBall, SnowBall, FireBall, Coin, PlatformScale }
    public BonusType bonus;

    public float dropSpeedBase;
    public float dropSpeedRandom;
    public float colliderSize;
    public AudioClip fallingSound;
    public AudioClip CathSound;

    private AudioSource sound;
    private bool falling;
    private float fallSpeed;
    private CircleCollider2D coll;
    private SpriteRenderer sr;
    private bool cathed;

    void Awake()
    {
        bonuses = GameObject.FindGameObjectWithTag("Bonuses");
        sr = GetComponent<SpriteRenderer>();
    }
    
    public void DropBonus()
    {
        GameObject obj = Instantiate(gameObject, transform.position, transform.rotation, bonuses.transform);
        // The speed is drawn from base ± random: base 2 and random 0.5 give a speed between 1.5
        // and 2.5.
        obj.GetComponent<BonusScript>().Fall(dropSpeedBase + Random.Range(-dropSpeedRandom, dropSpeedRandom));
    }

    private void Fall(float speed)
    {
        sound = GetComponent<AudioSource>();
        sr.enabled = true;
        // The main sprite draws at order 51 and its children at 50, so it stays on top.
        sr.sortingOrder = 51;
        GetComponent<Animation>().Play();
        sound.clip = fallingSound;
        sound.loop = true;
        sound.Play();
        cathed = false;
        falling = true;
        fallSpeed = speed;
        coll = gameObject.AddComponent<CircleCollider2D>();
        coll.radius = colliderSize;
        coll.isTrigger = true;
        // Rubber and wood bonuses hide their children at indices 1 and 2 while falling.
        if (bonus == BonusType.RubberBall)
        {
            transform.GetChild(1).gameObject.SetActive(false);
            transform.GetChild(2).gameObject.SetActive(false);
        }
        if (bonus == BonusType.WoodBall)
        {
            transform.GetChild(1).gameObject.SetActive(false);
            transform.GetChild(2).gameObject.SetActive(false);
        }

        foreach(Transform trans in transform)
        {
            trans.GetComponent<SpriteRenderer>().sortingOrder = 50;
        }
    }

    public bool IsCathed()
    {
        return cathed;
    }

    public void Catch()
    {
        sr.enabled = false;
        foreach(Transform trans in transform)
        {
            trans.GetComponent<SpriteRenderer>().enabled = false;
        }
        coll.enabled = false;
        sound.clip = CathSound;
        sound.loop = false;
        sound.Play();
        cathed = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (falling)
        {
            Vector3 newPos = transform.position;
            newPos.y -= fallSpeed * Time.deltaTime;
            transform.position = newPos;
            // localPosition is relative to the Bonuses container.
            if (transform.localPosition.y < -2)
            {
                Destroy(gameObject);
            }
            // A caught bonus stays alive, invisible, until its catch sound finishes, because
            // destroying it earlier would also remove the AudioSource playing that sound.
            if (cathed && !sound.isPlaying)
            {
                Destroy(gameObject);
            }
        }
    }
}

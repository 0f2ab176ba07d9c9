/*
 * On its first "Platform" contact, the reverser calls ReverseControl(time), switches the Animator
 * from Falling to Cathed, and freezes its body. It stays in the scene until something calls Burst,
 * which plays particles and the reverse sound and hides the sprite. Update destroys it only after
 * a burst, once those effects end, or when it drops below local y -10.
 */
using UnityEngine;

public class Reverse : MonoBehaviour {
	

	public float fallSpeed;
	public float time;
	public AudioClip fallingSound;
	public AudioClip reverseSound;

	private bool cathed;
	private AudioSource sound;
	private SpriteRenderer sr;
	private Rigidbody2D rb;
	private Animator anim;
	private ParticleSystem ps;
	private Vector3 reverserPos;
	private Color actColor;
	private bool bursted;
	
	// Use this for initialization
	void Start () {
		sound = GetComponent<AudioSource>();
		sr = GetComponent<SpriteRenderer>();
		anim = GetComponent<Animator>();
		rb = GetComponent<Rigidbody2D>();
		ps = transform.GetChild(0).GetComponent<ParticleSystem>();
		sound.clip = fallingSound;
		sound.loop = true;
		sound.Play();
		anim.SetBool("Falling", true);
	}
	
	// Update is called once per frame
	void Update () {
		if(transform.localPosition.y < -10)
		{
			Destroy(gameObject);
		}

		if(cathed)
		{
			// Before Burst runs, the falling loop may still be playing, so destruction is held
			// until the burst.
			if(bursted)
			{
				if(!sound.isPlaying && !ps.isPlaying)
				{
					Destroy(gameObject);
				}
			}
		}
	}

	public void Burst()
	{
		ps.Play();
		sr.enabled = false;
		sound.clip = reverseSound;
		sound.loop = false;
		sound.Play();
		bursted = true;
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		if(coll.tag == "Platform" && !cathed)
		{
			coll.transform.parent.GetComponent<PlayerController>().ReverseControl(time);
			anim.SetBool("Falling", false);
			anim.SetBool("Cathed", true);
			rb.velocity = Vector2.zero;
			rb.simulated = false;
			// Cleared at the catch, so the object waits for Burst before Update may remove it.
			bursted = false;
			cathed = true;
		}
	}
}

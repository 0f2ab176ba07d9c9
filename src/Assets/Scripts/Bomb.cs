/*
 * A bomb loops its falling sound and sparks from Start. When it first enters a trigger tagged
 * "Platform", it calls BombBlow with its position and time, then switches to the blast effect and
 * freezes its body. It is destroyed below local y -10, or once the blast sound and particles
 * finish.
 */
using UnityEngine;

public class Bomb : MonoBehaviour {

	public float fallSpeed;
	public float time;

	public AudioClip fallingSound;
	public AudioClip blowingSound;

	/// <summary>
	/// Set on the first platform contact, so the blast is applied only once.
	/// </summary>
	private bool cathed;
	private Rigidbody2D rb;
	private AudioSource sound;
	private SpriteRenderer sr;
	private ParticleSystem psSpark;
	private ParticleSystem psBlow;
	private Vector3 bombPos;

	// Use this for initialization
	void Start () {
		sound = GetComponent<AudioSource>();
		psSpark = transform.GetChild(0).GetComponent<ParticleSystem>();
		psBlow = transform.GetChild(1).GetComponent<ParticleSystem>();
		rb = GetComponent<Rigidbody2D>();
		sr = GetComponent<SpriteRenderer>();
		sound.clip = fallingSound;
		sound.loop = true;
		sound.Play();
		psSpark.Play();
	}
	
	// Update is called once per frame
	void Update () {
		if(transform.localPosition.y < -10)
		{
			Destroy(gameObject);
		}

		if(cathed)
		{
			if(!sound.isPlaying && !psBlow.isPlaying)
			{
				Destroy(gameObject);
			}
		}
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		if(coll.tag == "Platform" && !cathed)
		{
			// The platform's parent must carry a PlayerController.
			coll.transform.parent.GetComponent<PlayerController>().BombBlow(transform.position, time);
			psSpark.Stop();
			psBlow.Play();
			sr.enabled = false;
			sound.clip = blowingSound;
			sound.loop = false;
			sound.Play();
			rb.velocity = Vector2.zero;
			rb.simulated = false;
			cathed = true;
		}
	}
}

/*
 * The sting moves itself down by fallSpeed each frame and plays its falling sound once. On its
 * first "Platform" contact, it calls ScaleDown(time), plays particles and an optional caught
 * sound, and hides its sprite. It is destroyed below local y -8, or when the sound and particles
 * finish.
 */
using UnityEngine;

public class Sting : MonoBehaviour {
	

	public float fallSpeed;
	public float time;
	public ParticleSystem particles;
	public AudioClip fallingSound;
	public AudioClip cathedSound;

	private bool cathed;
	private AudioSource sound;
	private SpriteRenderer sr;
	private Vector3 actPosition;
	
	// Use this for initialization
	void Start () {
		sound = GetComponent<AudioSource>();
		sr = GetComponent<SpriteRenderer>();
		if(fallingSound)
		{
			sound.clip = fallingSound;
			sound.loop = false;
			sound.Play();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(!cathed)
		{
			actPosition = transform.position;
			actPosition.y -= fallSpeed * Time.deltaTime;
			transform.position = actPosition;
		}

		if(transform.localPosition.y < -8)
		{
			Destroy(gameObject);
		}

		if(cathed)
		{
			if(!sound.isPlaying && !particles.isPlaying)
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
			coll.transform.parent.GetComponent<PlayerController>().ScaleDown(time);
			particles.Play();
			sr.enabled = false;
			if(cathedSound)
			{
				sound.clip = cathedSound;
				sound.loop = false;
				sound.Play();
			}
			cathed = true;
		}
	}
}

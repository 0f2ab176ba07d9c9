/*
 * The lightning moves itself down each frame. On its first "Platform" contact, it calls
 * MultiplySpeed(1.7, time) on every BallScript under the object tagged "BallsInGame", then plays
 * particles and an optional caught sound and hides its sprite. It is destroyed below local y -10,
 * or when its effects end.
 */
using UnityEngine;

public class Lightning : MonoBehaviour {
	

	public float fallSpeed;
	public float time;
	public ParticleSystem particles;
	public AudioClip fallingSound;
	public AudioClip cathedSound;

	private bool cathed;
	private AudioSource sound;
	private SpriteRenderer sr;
	private GameObject balls;
	private BallScript[] ballsScripts;
	private Vector3 actPosition;
	
	// Use this for initialization
	void Start () {
		sound = GetComponent<AudioSource>();
		sr = GetComponent<SpriteRenderer>();
		if(fallingSound)
		{
			sound.clip = fallingSound;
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

		if(transform.localPosition.y < -10)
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
			// The balls are looked up at the moment of the catch, so it reaches whichever balls
			// are in play then.
			balls = GameObject.FindGameObjectWithTag("BallsInGame");
			ballsScripts = balls.transform.GetComponentsInChildren<BallScript>();
			for(int i = 0; i < ballsScripts.Length; i++)
			{
				ballsScripts[i].MultiplySpeed(1.7f, time);
			}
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

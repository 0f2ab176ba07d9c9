/*
 * The cheese moves itself down by fallSpeed each frame. On its first "Platform" contact, it calls
 * MakeItChease on every BrickScript in the scene, plays particles and an optional caught sound,
 * and hides its sprite. It is destroyed below local y -8, or when its effects end.
 */
using UnityEngine;

public class Chease : MonoBehaviour {
	

	public float fallSpeed;
	public ParticleSystem particles;
	public AudioClip fallingSound;
	public AudioClip cathedSound;

	private bool cathed;
	private AudioSource sound;
	private SpriteRenderer sr;
	private BrickScript[] bricks;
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
			// The move is scaled by Time.deltaTime. For example, a fallSpeed of 2 drops it 2 units
			// per second.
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
			// The search covers the whole scene and runs only at the moment of the catch.
			bricks = FindObjectsOfType<BrickScript>();
			for(int i = 0; i < bricks.Length; i++)
			{
				bricks[i].MakeItChease();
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

/*
 * The maggot falls through its Rigidbody2D. On its first "Platform" contact, it calls
 * MaggotCathed(0.70, time), stops and unsimulates its body, and hides rendererObject. It plays
 * particles and an optional caught sound, and is destroyed below local y -8 or once those end.
 */
using UnityEngine;

public class Maggot : MonoBehaviour {

	public float time;
	public ParticleSystem particles;
	public AudioClip fallingSound;
	public AudioClip cathedSound;
	public GameObject rendererObject;

	private bool cathed;
	private AudioSource sound;
	private Rigidbody2D rb;
	private Vector3 snotPos;
	private Color actColor;
	
	// Use this for initialization
	void Start () {
		sound = GetComponent<AudioSource>();
		rb = GetComponent<Rigidbody2D>();
		if(fallingSound)
		{
			sound.clip = fallingSound;
			sound.Play();
		}
	}
	
	// Update is called once per frame
	void Update () {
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
			coll.transform.parent.GetComponent<PlayerController>().MaggotCathed(0.70f, time);
			rb.velocity = Vector2.zero;
			rb.simulated = false;
			particles.Play();
			// rendererObject is hidden instead of a sprite on this object, so the visuals must
			// live on that separate object.
			rendererObject.SetActive(false);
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

/*
 * The flipper has no fall code of its own. On its first "Platform" contact, it calls PlatformFlip
 * with its position and switches to the flipping sound. It fades its sprite over that clip and is
 * destroyed when the sound ends or below local y -10.
 */
using UnityEngine;

public class Flipper : MonoBehaviour {

	public float fallSpeed;
	public AudioClip fallingSound;
	public AudioClip flippingSound;

	private bool cathed;
	private AudioSource sound;
	private SpriteRenderer sr;
	private Vector3 flipperPos;
	private Color actColor;

	// Use this for initialization
	void Start () {
		sound = GetComponent<AudioSource>();
		sr = GetComponent<SpriteRenderer>();
		if(fallingSound)
		{
			sound.clip = fallingSound;
			sound.loop = true;
			sound.Play();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(transform.localPosition.y < -10)
		{
			Destroy(gameObject);
		}

		if(cathed)
		{
			// Without a flippingSound, the sound is stopped at the catch, so the object is removed
			// on the next frame.
			if(!sound.isPlaying)
			{
				Destroy(gameObject);
			}
		}

		if(cathed && flippingSound)
		{
			actColor = sr.color;
			// Alpha is the fraction of the clip left. For example, 0.5 s into a 2 s clip gives
			// 0.75.
			actColor.a = Mathf.Clamp01(1 - sound.time / flippingSound.length);
			sr.color = actColor;
		}
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		if(coll.tag == "Platform" && !cathed)
		{
			coll.transform.parent.GetComponent<PlayerController>().PlatformFlip(transform.position);
			if(flippingSound)
			{
				sound.clip = flippingSound;
				sound.loop = false;
				sound.Play();
			}
			else
			{
				sound.Stop();
			}
			cathed = true;
		}
	}
}

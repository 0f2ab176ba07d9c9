/*
 * Plays a particle burst and a random clip at the given pose, with volume and pitch jittered by ±
 * the set amounts.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CrashScript : MonoBehaviour 
{
	[Header("Sound")]
	public float 					baseVolume;
	public float					volumeRand;
	[Space(5)]
	public float					basePitch;
	public float					pitchRand;
	[Space(5)]
	public AudioClip[]				sounds;

	private ParticleSystem 			ps;
	private AudioSource 			sfx;

	void Start ()
	{
		ps = GetComponent<ParticleSystem>();
		sfx = GetComponent<AudioSource>();
	}

	public void Burst(Vector3 pos, Quaternion rot)
	{
		transform.position = pos;
		transform.rotation = rot;
		ps.Play();

		sfx.volume = baseVolume + Random.Range(-volumeRand, volumeRand);
		sfx.pitch = basePitch + Random.Range(-pitchRand, pitchRand);
		// Rounding a float range gives the end indices half the weight of the middle ones. With 3
		// clips the weights are 0.25, 0.5 and 0.25.
		int r = (int)Mathf.Round(Random.Range(0f, sounds.Length-1f));	
		sfx.clip = sounds[r];
		sfx.Play();
	}
}

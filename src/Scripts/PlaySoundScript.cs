/*
 * Plays a randomly chosen clip on its AudioSource, with volume and pitch scaled by a param from
 * the caller, and forwards the same call to each child PlaySoundScript in childPss. The three
 * overloads draw on the object's own sounds array, one given clip, or a given clip array, and each
 * stops any current playback before starting.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PlaySoundScript : MonoBehaviour {
    [Header("Sound")]
    public float baseVolume;
    public float volumePerParam;
    [Space(5)]
    public float basePitch;
    public float pitchPerParam;
    public float pitchRand;
    [Space(5)]
    public AudioClip[] sounds;
    public PlaySoundScript[] childPss;

    private AudioSource sfx;
    /// <summary>
    /// Starts out of range, so the first pick is never treated as a repeat.
    /// </summary>
    private int prevRand = 1000;

    // Use this for initialization
    void Awake () {
        sfx = GetComponent<AudioSource>();
    }

    private int Randomize(int len)
    {
        // Rounding a float in 0..len-1 makes the two end indices about half as likely as the
        // middle ones.
        int curRand = (int)Mathf.Round(Random.Range(0.0f, len-1.0f));
        if (prevRand == curRand)
        { 
            // A repeat is replaced by the previous index, with wrapping: len 3 with prev 0 and
            // pick 0 gives -1, which becomes 2.
            curRand--;
            if (curRand < 0)
                curRand = len + curRand;
        }
        prevRand = curRand;
        return curRand;
    }

    public void PlaySound(float param)
    {
        if (sfx == null)
            return;

        if (sounds.Length > 0)
        {
            if (sfx.isPlaying)
                sfx.Stop();
            // Volume and pitch grow linearly with param; baseVolume 0.5 and volumePerParam 0.1
            // give 0.7 at param 2, and pitch also gets a random shift within pitchRand either way.
            sfx.volume = baseVolume + param * volumePerParam;
            sfx.pitch = basePitch + param * pitchPerParam + Random.Range(-pitchRand, pitchRand);
            sfx.clip = sounds[Randomize(sounds.Length)];
            for (int i = 0; i < childPss.Length; i++)
            {
                childPss[i].PlaySound(param);
            }
            sfx.Play();
        }
    }
    public void PlaySound(float param, AudioClip clip)
    {
        if (sfx == null || clip == null)
            return;

        if (sfx.isPlaying)
            sfx.Stop();
        sfx.volume = baseVolume + param * volumePerParam;
        sfx.pitch = basePitch + param * pitchPerParam + Random.Range(-pitchRand, pitchRand);
        sfx.clip = clip;
        for (int i = 0; i < childPss.Length; i++)
        {
            childPss[i].PlaySound(param, clip);
        }
        sfx.Play();
    }
    public void PlaySound(float param, AudioClip[] clips)
    {
        if (sfx == null || clips == null)
            return;
        if (clips.Length == 0)
            return;

        if (sfx.isPlaying)
            sfx.Stop();
        sfx.volume = baseVolume + param * volumePerParam;
        sfx.pitch = basePitch + param * pitchPerParam + Random.Range(-pitchRand, pitchRand);
        sfx.clip = clips[Randomize(clips.Length)];
        for (int i = 0; i < childPss.Length; i++)
        {
            childPss[i].PlaySound(param, clips);
        }
        sfx.Play();
    }
}

/*
 * Moves a particle system to a given position and rotation and plays it there, and reports whether
 * it is still playing.
 */
using UnityEngine;

public class ParticleEffect : MonoBehaviour
{
    private ParticleSystem ps;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }

    public bool IsPlaying()
    {
        return ps.isPlaying;
    }

    public void Burst(Vector3 pos, Quaternion rot)
    {
        transform.position = pos;
        transform.rotation = rot;
        ps.Play();

    }
}

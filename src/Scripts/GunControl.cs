/*
 * Runs a gun with a fixed pool of bullet objects that are created at Start and reused in turn.
 * Fire adds fireTime to a countdown and sets the animator's fire rate, and Update keeps the Fire
 * animator flag on while that countdown remains. SpawnBullet places the next pooled bullet at a
 * chosen muzzle only while firing, and Restart stops firing and resets every bullet.
 */
using UnityEngine;

public class GunControl : MonoBehaviour
{
    public int mxaNumOfBullets;
    public float fireTime;
    public GameObject prefBullet;

    public Transform[] muzzles;
    public Transform bulletHolder;
    public AudioClip startAudio, endAudio;
    public AudioClip[] fireAudio;
    
    private UnityEngine.Rendering.SortingGroup sort;
    private AudioSource sound;
    private float actFireTime;
    private Animator anim;
    private int nextBulletNum;
    private Bullet[] bullets;
    private int fireRateHash, fireHash;
    private bool fire;
    private bool prevFire;

    // Use this for initialization
    void Start ()
    {
        nextBulletNum = 0;
        anim = GetComponent<Animator>();
        sound = GetComponent<AudioSource>();
        fireRateHash = Animator.StringToHash("FireRate");
        fireHash = Animator.StringToHash("Fire");
        //set the number of bullets
        bullets = new Bullet[mxaNumOfBullets];
        for (int i = 0; i < mxaNumOfBullets; i++)
        {
            bullets[i] = Instantiate(prefBullet, bulletHolder).GetComponent<Bullet>();
            bullets[i].Initialize();
        }
        sort = GetComponent<UnityEngine.Rendering.SortingGroup>();
    }

    public void SetSortingLayer(int _layer)
    {
        sort.sortingOrder = _layer;
    }

    public void AnimShowSound()
    {
        if (startAudio == null)
            return;
        if (sound.isPlaying)
            sound.Stop();
        sound.pitch = 1;
        sound.clip = startAudio;
        sound.Play();
    }
    public void AnimFireSound()
    {
        if (fireAudio.Length == 0)
            return;
        if (sound.isPlaying)
            sound.Stop();
        // Pitch varies between 0.8 and 1.2, and a random clip is picked for each shot.
        sound.pitch = Random.Range(0.8f, 1.2f);
        sound.clip = fireAudio[Random.Range(0, fireAudio.Length)];
        sound.Play();
    }
    public void AnimHideSound()
    {
        if (endAudio == null)
            return;
        if (sound.isPlaying)
            sound.Stop();
        sound.pitch = 1;
        sound.clip = endAudio;
        sound.Play();
    }

    public void Fire(float _fireRate)
    {
        anim.SetFloat(fireRateHash, _fireRate);
        fire = true;
        // Calls add up, so two calls with fireTime 0.5 keep the gun firing for about 1 second.
        actFireTime += fireTime;
    }

    private void Update()
    {
        if (actFireTime > 0)
            actFireTime -= Time.deltaTime;
        // The countdown is decremented only while positive, so it ends at or slightly below zero.
        fire = actFireTime > float.Epsilon;
        anim.SetBool(fireHash, fire);
    }

    public void Restart()
    {
        anim.SetBool(fireHash, false);
        fire = false;
        actFireTime = 0;
        for (int i = 0; i < mxaNumOfBullets; i++)
        {
            bullets[i].Restart();
        }
    }

    public void SpawnBullet(int index)
    {
        if (fire)
        {
            // Bullets are reused in a ring: with 3 bullets the order is 0, 1, 2, 0, so the oldest
            // bullet is taken again when its turn comes.
            bullets[nextBulletNum].Spawn(muzzles[index].position);
            AnimFireSound();
            nextBulletNum++;
            if (nextBulletNum >= mxaNumOfBullets)
                nextBulletNum = 0;
        }
    }
}

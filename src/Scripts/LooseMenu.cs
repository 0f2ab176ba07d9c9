/*
 * Runs the game-over screen. Loose shows it, clears two particle systems and plays its music. Poof
 * plays a sound and runs those particles for one second of real time by stepping them manually in
 * Update. The buttons forward to GameControl.
 */
using UnityEngine;

public class LooseMenu : MonoBehaviour {

    public AudioClip music;

    Animator anim;

    ParticleSystem ps1;
    ParticleSystem ps2;
    AudioSource audioSource;
    Canvas canv;
    GameObject holder;

    /// <summary>
    /// Values of 1 or more stop the manual stepping; 1000 is the idle state.
    /// </summary>
    float poofTime = 1000f;

    void Awake ()
    {
        anim = GetComponent<Animator>();
        // The particle systems are found by fixed child paths under the holder.
        ps1 = transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<ParticleSystem>();
        ps2 = transform.GetChild(0).GetChild(4).GetChild(1).GetComponent<ParticleSystem>();
        audioSource = GetComponent<AudioSource>();
    }
    
    public void Loose()
    {
        holder.SetActive(true);
        anim.SetBool("Show", true);
        ps1.Clear();
        ps2.Clear();
        poofTime = 1000f;
        GlobalCtrl.instance.PlaySingleLevelClip(music);
    }

    void Start()
    {
        holder = transform.GetChild(0).gameObject;
        canv = GetComponent<Canvas>();
        canv.worldCamera = GameObject.FindGameObjectWithTag("UIcam").GetComponent<Camera>();
    }

    public void Hide()
    {
        holder.SetActive(false);
    }

    public void Poof()
    {
        poofTime = 0f;
        ps1.Clear();
        ps2.Clear();
        audioSource.Play();
        ps1.Play();
        ps2.Play();
    }

    public void TryAgain()
    {
        FindObjectOfType<GameControl>().TryAgain();
    }
    
    public void ToMainMenu()
    {
        FindObjectOfType<GameControl>().ToMainMenu();
    }

    public void TakeAddBall(GameObject ball)
    {
        FindObjectOfType<GameControl>().TakeAdditionalBall(ball);
    }

    void Update()
    {
        if (poofTime < 1f)
        {
            // Simulated with unscaled time and without restarting, so the burst advances even when
            // Time.timeScale is zero.
            ps1.Simulate(Time.unscaledDeltaTime, true, false, true);
            ps2.Simulate(Time.unscaledDeltaTime, true, false, true);
            poofTime += Time.unscaledDeltaTime;
        }
    }
}

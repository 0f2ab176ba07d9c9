/*
 * Side panel driven by an Animator and a timer. While open, it closes itself toHideTime seconds
 * after the last toggle. While closed, it sets the Notify flag every deltaTime seconds, the first
 * time after firsShowTime. Opening slows time to 0.5 through GlobalCtrl, and Hidden resets it.
 */
using UnityEngine;

public class SideMenu : MonoBehaviour {

    public float firsShowTime;
    public float deltaTime;
    public float toHideTime = 5f;

    Animator anim;

    public PlayerController player;

    bool show;
    float nextTime;

    void Start ()
    {
        anim = GetComponent<Animator>();
        nextTime = Time.timeSinceLevelLoad + firsShowTime;
    }

    public void ShowButton()
    {
        // With controls disabled, the button can only close the panel.
        if (player.disableControl)
        {
            if (show)
            {
                show = false;
                anim.SetBool("Show", show);
                nextTime = Time.timeSinceLevelLoad + toHideTime;
            }
        }
        else
        {
            show = !show;
            anim.SetBool("Show", show);
            nextTime = Time.timeSinceLevelLoad + toHideTime;
        }
        if (show)
            GlobalCtrl.instance.SetTimeScaleTarget(0.5f);
    }

    public void Hidden()
    {
        GlobalCtrl.instance.ResetTimeScaleTarget();
    }

    public void Hide()
    {
        show = false;
        anim.SetBool("Show", show);
        nextTime = Time.timeSinceLevelLoad + deltaTime;
    }

    void Update()
    {
        if (show)
        {
            if (Time.timeSinceLevelLoad >= nextTime)
            {
                // Either branch of ShowButton closes an open panel here.
                ShowButton();
            }
        }
        else
        {
            if (Time.timeSinceLevelLoad >= nextTime)
            {
                anim.SetBool("Notify", true);
                nextTime = Time.timeSinceLevelLoad + deltaTime;
            }
        }
    }
}

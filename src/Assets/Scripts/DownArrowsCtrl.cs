/*
 * Sets the Animator's "Show" flag only when the visible state actually changes. ShowArrows and
 * HideArrows call Start themselves, so the Animator is fetched even if they run before Unity's
 * Start.
 */
using UnityEngine;

public class DownArrowsCtrl : MonoBehaviour
{
    private Animator anim;
    private bool started, show;

    private void Start()
    {
        if (!started)
        {
            started = true;
            anim = GetComponent<Animator>();
        }
    }

    public void ShowArrows()
    {
        if (!show)
        {
            show = true;
            Start();
            anim.SetBool("Show", true);
        }
    }

    public void HideArrows()
    {
        if (show)
        {
            show = false;
            Start();
            anim.SetBool("Show", false);
        }
    }
}

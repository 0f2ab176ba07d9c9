/*
 * Pause panel that animates its holder's scale. Show or InstantShow opens it, and Hide starts
 * shrinking it. Once the scale reaches zero after having been shown, Update calls AnimHidden,
 * which tells GameControl and deactivates the holder. The paused flag makes Show refuse while the
 * game is already paused.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour {
    
    Animator anim;
    GameObject holder;
    GameControl gc;

    bool paused;

    bool show;
    bool showed;
    void Awake ()
    {
        holder = transform.GetChild(0).gameObject;
        gc = FindObjectOfType<GameControl>();
    }

    void Start()
    {
        // Turned on and then off, so the holder ends hidden whatever its state in the scene.
        holder.SetActive(true);
        holder.SetActive(false);
    }

    public bool InstantShow()
    {
        holder.SetActive(true);
        holder.transform.localScale = Vector3.one;
        show = true;
        paused = true;
        // Always reports success, unlike Show.
        return true;
    }

    public bool Show()
    {
        if (!paused)
        {
            holder.SetActive(true);
            show = true;
            paused = true;
            return true;
        }
        return false;
    }

    public void Unpause()
    {
        gc.Unpause();
    }

    public void ToMainMenu()
    {
        gc.ToMainMenu();
    }

    public void ResetPaused()
    {
        paused = false;
    }
    public void Hide()
    {
        if (paused)
        {
            show = false;
            paused = false;
        }
    }

    public void AnimHidden()
    {
        gc.PauseHidden();
        holder.SetActive(false);
    }

	void Update ()
    {
		if (show)
        {
            showed = true;
            if (holder.transform.localScale.x < 1f)
            {
                // Grows at 10 units per second of real time, so a full open from 0 takes 0.1 s.
                holder.transform.localScale = Vector3.MoveTowards(holder.transform.localScale, Vector3.one, Time.unscaledDeltaTime * 10f);
            }
        }
        else
        {
            if (holder.transform.localScale.x > 0f)
            {
                holder.transform.localScale = Vector3.MoveTowards(holder.transform.localScale, Vector3.zero, Time.unscaledDeltaTime * 10f);
            }
            else if (showed)
            {
                showed = false;
                AnimHidden();
            }
        }
	}
}

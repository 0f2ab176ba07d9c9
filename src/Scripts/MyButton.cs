/*
 * Toggles a boolean button state on each push. Going from true to false invokes pullMethods, going
 * from false to true invokes pushMethods, and toggleMethods runs after either.
 */
using UnityEngine;
using UnityEngine.Events;

public class MyButton : MonoBehaviour {

    /// <summary>
    /// Fan.Respawn writes this field directly, which changes the state without any event.
    /// </summary>
    public bool state = true;
    public UnityEvent toggleMethods, pushMethods, pullMethods;

    private Animator anim;

    // Use this for initialization
    void Start ()
    {
        anim = GetComponent<Animator>();
	}

    // Update is called once per frame
    void Update ()
    {
	
	}

    public void ButtonPush()
    {
        if (state)
        {
            state = false;
            anim.SetBool("Unpress", true);
            pullMethods.Invoke();
        }
        else
        {
            state = true;
            anim.SetBool("Press", true);
            pushMethods.Invoke();
        }
        toggleMethods.Invoke();
    }
}

/*
 * Pushes the MyButton on any collider tagged Button that enters this object's trigger.
 */
using UnityEngine;

public class ButtonPusher : MonoBehaviour {

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.tag == "Button")
        {
            coll.GetComponent<MyButton>().ButtonPush();
        }
    }
}

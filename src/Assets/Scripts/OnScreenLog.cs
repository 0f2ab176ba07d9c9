/*
 * Keeps one instance that sends each message to the Unity console and also appends it,
 * newline-ended, to an on-screen Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnScreenLog : MonoBehaviour
{
    public Text logText;

    //Singleton pattern
    public static OnScreenLog instance = null;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void MyLog(string str)
    {
        Debug.Log(str);
        logText.text += str + "\n";
    }
}

/*
 * Reactivates the first child and moves it back to this spawner's position and rotation.
 */
using UnityEngine;

public class FreeBalkSpawn : MonoBehaviour
{
    public void Respawn()
    {
        Transform balk = transform.GetChild(0);
        balk.position = transform.position;
        balk.rotation = transform.rotation;
        balk.gameObject.SetActive(true);
    }
}

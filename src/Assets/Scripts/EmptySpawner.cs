/*
 * Sends "Respawn" by message to each listed object; a listed object without a receiver makes Unity
 * report an error.
 */
using UnityEngine;

public class EmptySpawner : MonoBehaviour
{
    public GameObject[] objsForSpawn;

    public void Respawn()
    {
        for (int i = 0; i < objsForSpawn.Length; i++)
        {
            objsForSpawn[i].SendMessage("Respawn");
        }
    }
}

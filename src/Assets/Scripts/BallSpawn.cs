/*
 * Tracks how many balls remain, shown as child objects that Start hides. Spawn lowers the count
 * and hides the child at the new count, AddBall raises it up to the child count, and Respawn
 * refills the count and shows every child.
 */
using UnityEngine;

public class BallSpawn : MonoBehaviour
{
    [SerializeField]
    private int ballsLeft = 1000;

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    public GameObject Spawn()
    {
        if (ballsLeft > 0)
        {
            ballsLeft -= 1;
            // After the decrement the count is the child index, so with 3 children Spawn hides
            // child 2, then 1, then 0, and then returns null.
            GameObject obj = transform.GetChild(ballsLeft).gameObject;
            obj.SetActive(false);
            return obj;
        }
        return null;
    }

    public void AddBall()
    {
        if (ballsLeft < transform.childCount)
        {
            ballsLeft += 1;
        }
    }

    public void Respawn()
    {
        ballsLeft = transform.childCount;
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    public int GetBallsLeft()
    {
        return ballsLeft;
    }
}

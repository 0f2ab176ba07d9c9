/*
 * At start, turns off collisions between every 2D collider on this object and every 2D collider on
 * each listed object. The pairs are set only once, so colliders added later are not covered.
 */
using UnityEngine;

public class ColliderIgnore : MonoBehaviour
{
    public GameObject[] objs;
    private Collider2D[] localColls, objsColls;

    void Start()
    {
        UpdateIgnorance();
    }
    
    void UpdateIgnorance()
    {
        localColls = GetComponents<Collider2D>();
        for (int i = 0; i < objs.Length; i++)
        {
            objsColls = objs[i].GetComponents<Collider2D>();
            for (int j = 0; j < objsColls.Length; j++)
            {
                for (int k = 0; k < localColls.Length; k++)
                {
                    Physics2D.IgnoreCollision(localColls[k], objsColls[j]);
                }
            }
        }
    }
}

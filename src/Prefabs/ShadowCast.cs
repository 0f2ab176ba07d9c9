/*
 * Each LateUpdate, places the last child at this object's position plus shadowShift, after the
 * frame's movement.
 */
using UnityEngine;

public class ShadowCast : MonoBehaviour
{
    public Vector3 shadowShift;
    private Transform shadow;

	void Start ()
    {
        shadow = transform.GetChild(transform.childCount - 1);
	}
	
    private void LateUpdate()
    {
        shadow.position = transform.position + shadowShift;
    }
}

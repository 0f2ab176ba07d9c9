/*
 * Pins this object with a TargetJoint2D at its own position; Respawn stops the first child's spin
 * and restores its starting rotation.
 */
using UnityEngine;

public class RotaryBalk : MonoBehaviour
{
    private Quaternion startRot;
    private Rigidbody2D rb;
    private TargetJoint2D tj;

    // Use this for initialization
    void Start()
    {
        rb = transform.GetChild(0).GetComponent<Rigidbody2D>();
        startRot = transform.GetChild(0).rotation;
        tj = GetComponent<TargetJoint2D>();
        tj.target = transform.position;
    }

    public void Respawn()
    {
        rb.angularVelocity = 0;
        transform.GetChild(0).rotation = startRot;
    }
}

/*
 * Holds a rigidbody at its starting rotation with a PD controller that applies torque on each
 * physics step.
 */
using UnityEngine;

public class FixedBalkScript : MonoBehaviour
{
    [System.Serializable]
    public struct PDParam
    {
        public float holdPosP, holdPosD;
    }
    public PDParam paramPD;
    private Rigidbody2D rb;
    private float angleForHolding;
    private float torq;
    private float prevError;
    private float prevAngle;
    private float error;

	void Start ()
    {
        rb = GetComponent<Rigidbody2D>();
        // Stores the z component of the rotation quaternion, not an angle in degrees, and the
        // error below compares that same component.
        angleForHolding = transform.rotation.z;
        // A zero centre of mass makes the torque turn the body about its own origin.
        rb.centerOfMass = Vector2.zero;
    }

    public void Respawn()
    {
    }

    private void FixedUpdate()
    {
        error = angleForHolding - transform.rotation.z;

        torq = error * paramPD.holdPosP + (error - prevError) * paramPD.holdPosD;
        prevError = error;
        rb.AddTorque(torq);
    }
}

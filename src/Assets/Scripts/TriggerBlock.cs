/*
 * Remembers the block's start pose and the last FieldTrigger collider it enters. Once moveEnabled
 * is off, each physics step stops its motion and slides it toward that trigger. Respawn restores
 * the start pose and movement.
 */
using UnityEngine;

// Scene: a "TriggerBlock"-tagged object with a Rigidbody2D and a Collider2D, a child of "other".
public class TriggerBlock : MonoBehaviour
{
    public bool moveEnabled = true;
    public float settleSpeed = 1f;

    Rigidbody2D rb;
    Vector3 startPosition;
    Quaternion startRotation;
    Transform field;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        startPosition = transform.position;
        startRotation = transform.rotation;
    }

    void FixedUpdate()
    {
        if (!moveEnabled && field != null)
        {
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
            // MoveTowards never overshoots: settleSpeed 1 with a 0.02 s step moves 0.02 units per
            // step until the block reaches the field.
            transform.position = Vector3.MoveTowards(transform.position, field.position, settleSpeed * Time.fixedDeltaTime);
        }
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.GetComponent<FieldTrigger>() != null)
        {
            field = coll.transform;
        }
    }

    public void Respawn()
    {
        moveEnabled = true;
        field = null;
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0f;
        transform.position = startPosition;
        transform.rotation = startRotation;
    }
}

/*
 * Switches a loose beam's drag between flying and grounded values by counting overlapping Brick
 * triggers, and deactivates the beam once it falls below y -15.
 */
using UnityEngine;

public class FreeBalkScript : MonoBehaviour
{
    public float groundedDrag, groundedAngDrag, flyDrag, flyAngDrag;
    private Rigidbody2D rb;
    private int contactPoints;

    private float dragTarget, dragAngTarget;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        dragTarget = flyDrag;
        dragAngTarget = flyAngDrag;
        rb.drag = flyDrag;
        rb.angularDrag = flyAngDrag;
    }

    private void FixedUpdate()
    {
        // Grounded values are approached gradually at 20 per second, while UpdateRbParams applies
        // flying values at once.
        rb.drag = Mathf.MoveTowards(rb.drag, dragTarget, 20 * Time.deltaTime);
        rb.angularDrag = Mathf.MoveTowards(rb.angularDrag, dragAngTarget, 20 * Time.deltaTime);
        if (transform.position.y < -15)
            gameObject.SetActive(false);
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.tag == "Brick")
        {
            contactPoints++;
            UpdateRbParams();
        }
    }
    private void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.tag == "Brick")
        {
            contactPoints--;
            UpdateRbParams();
        }
    }
    private void UpdateRbParams()
    {
        // Two or more Brick contacts count as grounded, for example resting across two bricks; a
        // single contact still uses flying drag.
        if (contactPoints >= 2)
        {
            dragTarget = groundedDrag;
            dragAngTarget = groundedAngDrag;
        }
        else
        {
            dragTarget = flyDrag;
            dragAngTarget = flyAngDrag;
            
            rb.drag = flyDrag;
            rb.angularDrag = flyAngDrag;
        }
    }
}

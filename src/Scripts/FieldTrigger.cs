/*
 * Detects a TriggerBlock resting on this field. Once a block enters, its movement is disabled, and
 * FixedUpdate counts down plcedTime while the block stays within placedRange, then sets triggered.
 * triggeredMethods and untriggeredMethods fire only when that state changes, and Respawn clears
 * the block and the state without firing either.
 */
using UnityEngine;
using UnityEngine.Events;

public class FieldTrigger : MonoBehaviour {
    public float placedRange = 0.05f;
    public float plcedTime = 0.5f;
    public UnityEvent triggeredMethods, untriggeredMethods;

    private float placedTimer;
    private TriggerBlock block;
    private bool triggered;
    private bool prevTriggered;
	
    public void Respawn()
    {
        block = null;
        triggered = false;
        prevTriggered = false;
    }

	void FixedUpdate () {
        if (block != null)
        {
            if (Vector3.Distance(block.transform.position, transform.position) < placedRange)
            {
                // The timer has to go below zero, so plcedTime 0.5 needs a little over 0.5 s in
                // range; leaving the range resets it.
                if (placedTimer < 0)
                    triggered = true;
                else
                {
                    triggered = false;
                    placedTimer -= Time.fixedDeltaTime;
                }
            }
            else
            {
                placedTimer = plcedTime;
                triggered = false;
            }
        }
        if (triggered && !prevTriggered)
        {
            triggeredMethods.Invoke();
        }
        if (prevTriggered && !triggered)
        {
            untriggeredMethods.Invoke();
        }
        prevTriggered = triggered;
    }

    public bool GetState()
    {
        return triggered;
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.tag == "TriggerBlock")
        {
            block = coll.GetComponent<TriggerBlock>();
            block.moveEnabled = false;
        }
    }

    private void OnTriggerExit2D(Collider2D coll)
    {

    }
}

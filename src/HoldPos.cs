/*
 * Pulls a Rigidbody2D back toward its start position every physics step, with a force of the
 * position error times P plus the error's change since the last step times D.
 */
using UnityEngine;

public class HoldPos : MonoBehaviour {

	[System.Serializable]
	public struct PDParam 
	{
		public float P;
		public float D;
	}

	Rigidbody2D rb;

	public PDParam paramPD;

	Vector2 posForHolding;
	Vector2 posError;
	Vector2 prevPosError;

	void Start(){
		posForHolding = transform.position;
		rb = GetComponent<Rigidbody2D> ();
		rb.centerOfMass = Vector2.zero;
	}

	void FixedUpdate () 
	{
		posError.x = posForHolding.x - 
			transform.position.x;
		posError.y = posForHolding.y - 
			transform.position.y;

		rb.AddForce (posError * paramPD.P + 
			(posError - prevPosError) * paramPD.D);

		prevPosError = posError;
	}
}

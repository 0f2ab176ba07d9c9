/*
 * Floating text that drifts toward a point maxDistance away, slowing as it goes and fading as it
 * slows, and is destroyed when its time runs out. The string overload shows white text for 5
 * seconds, and the percent overload picks a color from the color array.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatTextScript : MonoBehaviour {

	public float startSpeed;
	public float deceleration;
	public float maxDistance;
	public float liveTime;
	public Color[] color;

	private Text textComponent;
	public Vector3 targetPos;
	private float actSpeed, actTime;
	private bool started = false;
	private Color bufColor;

	void Start () {
		textComponent = GetComponent<Text>();
	}

	public void Show (string text, float angle)
	{
		// The Text is fetched here as well because Show can run before Start.
		textComponent = GetComponent<Text>();
		textComponent.text = text;
		textComponent.fontSize = 50;
		bufColor = Color.white;
		// The angle is measured clockwise from up: 0 degrees moves straight up and 90 moves right.
		targetPos = new Vector3(transform.position.x + maxDistance * Mathf.Sin(angle * Mathf.Deg2Rad), transform.position.y + maxDistance * Mathf.Cos(angle * Mathf.Deg2Rad),transform.position.z);
		actSpeed = startSpeed;
		actTime = 5f;
		// This overwrites the deceleration field, so a later percent Show on the same object keeps
		// 0.5.
		deceleration = 0.5f;
		started = true;
	}

	public void Show (float percent, float angle)
	{
		textComponent = GetComponent<Text>();
		textComponent.text = string.Format("{0} %", (int)(percent * 100f));
		// With 4 colors, 0.6 gives index 2 (from 2.4), and 1.0 gives 4, which is clamped to 3.
		bufColor = color[(int)(Mathf.Clamp((percent * color.Length), 0f, color.Length - 1))];
		targetPos = new Vector3(transform.position.x + maxDistance * Mathf.Sin(angle * Mathf.Deg2Rad), transform.position.y + maxDistance * Mathf.Cos(angle * Mathf.Deg2Rad),transform.position.z);
		actSpeed = startSpeed;
		actTime = liveTime;
		started = true;
	}

	void Update () {
		if (started)
		{
			if (actSpeed > 0f)
			{
				actSpeed -= deceleration * Time.deltaTime;
			}
			if (actSpeed < float.Epsilon)
			{
				actSpeed = 0f;
			}
			// Alpha follows the remaining speed, so the text is fully clear once it stops moving.
			bufColor.a = actSpeed / startSpeed;
			textComponent.color = bufColor;
			transform.position = Vector3.MoveTowards(transform.position, targetPos, actSpeed * Time.deltaTime);
			actTime -= Time.deltaTime;
			if (actTime <= 0f)
			{
				Destroy(gameObject);
			}
		}
	}
}

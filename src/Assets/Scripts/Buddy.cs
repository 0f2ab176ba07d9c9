/*
 * Plays its animation and tells GlobalCtrl that the buddy was found.
 */
using UnityEngine;
using UnityEngine.UI;

public class Buddy : MonoBehaviour {

	private Animation anim;
	
	void Start()
	{
		anim = GetComponent<Animation>();
	}

	public void BuddyBut()
	{
		anim.Play();
		GlobalCtrl.instance.BuddyFound();
	}
}

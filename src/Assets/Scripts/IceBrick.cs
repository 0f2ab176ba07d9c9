/*
 * Shows and hides an ice overlay held as the first child through Freeze and Unfreeze animator
 * bools. BrickScript.Smash calls Unfreeze.
 */
using UnityEngine;

public class IceBrick : MonoBehaviour 
{
	private GameObject 		brick;
	private Animator		anim;

	void Start () 
	{
		brick = transform.GetChild(0).gameObject;
		anim = GetComponent<Animator>();
	}
	
	public void AnimUnfreezed()
	{
		brick.SetActive(false);
	}

	public void Freeze()
	{
		if (!brick.activeSelf)
		{
			brick.SetActive(true);
			anim.SetBool ("Unfreeze", false);
			anim.SetBool ("Freeze", true);				
		}
	}

	public void Unfreeze()
	{
		// Starts only the thaw animation. The child stays active until AnimUnfreezed hides it.
		if (brick.activeSelf)
		{
			anim.SetBool ("Freeze", false);
			anim.SetBool ("Unfreeze", true);
		}
	}

	public void Respawn()
	{
		Unfreeze();
	}
}

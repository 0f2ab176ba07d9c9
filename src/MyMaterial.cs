/*
 * Tags an object with a MyMaterialType value set in the inspector.
 */
using UnityEngine;

public class MyMaterial : MonoBehaviour 
{
	public MyMaterialType material;
	public enum MyMaterialType
	{
		Platform,
		Wall,
		Rock,
		Wood,
		Sand,
		Iron,
		Ice,
		Rope,
		Other,
		Steel,
		Chease,
		rubber
	}
}

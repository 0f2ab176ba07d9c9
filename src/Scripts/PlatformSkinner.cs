/*
 * Swaps the platform sprite for the entry of skins at the given index.
 */
using UnityEngine;

public class PlatformSkinner : MonoBehaviour
{
    public Sprite[] skins;

    SpriteRenderer skinRenderer;

    void Awake()
    {
        skinRenderer = GetComponent<SpriteRenderer>();
    }

    public void UpdateSkin(int number)
    {
        skinRenderer.sprite = skins[number];
    }
	
}

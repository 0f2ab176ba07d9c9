/*
 * Shop entry for a ball or gun bonus. It shows its icon and price at start, and its power slider
 * is set from outside through SetPower.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusItem : MonoBehaviour {

    public Sprite icon;

    public GameObject prefab;

    public int price;

    public ItemType itemType;

    public Image image;

    public Text text;

    public Slider power;

    public enum ItemType
    {
        ball,
        gun
    }

    void Start ()
    {
        image.sprite = icon;
        text.text = price.ToString();
    }

    public void SetPower(float value)
    {
        power.value = value;
    }
}

/*
 * Represents one shop entry. It shows its price and tints itself white or with the disable
 * colours, depending on whether the saved coin count covers the price. Buy hands the entry to the
 * BallShop found two levels up.
 */
using UnityEngine;
using UnityEngine.UI;

public class BallShopItem : MonoBehaviour
{
    public GameObject prefBall;
    public int price;
    public Color disableColor;
    public Color textDisableColor;
    public Color textEnableColor;

    Image backGround;
    Image image;
    Text text;
    Image coinImage;

    BallShop shop;

    void Start ()
    {
        backGround = GetComponent<Image>();
        // Children 0, 1 and 2 must be the ball image, the price text and the coin icon, in that
        // order.
        image = transform.GetChild(0).GetComponent<Image>();
        text = transform.GetChild(1).GetComponent<Text>();
        coinImage = transform.GetChild(2).GetComponent<Image>();
        text.text = price.ToString();
        shop = transform.parent.parent.GetComponent<BallShop>();
    }

    public void Buy()
    {
        shop.BuyItem(this);
    }

    public void UpdateState()
    {
        coinImage.gameObject.SetActive(true);
        text.gameObject.SetActive(true);
        // Coins equal to the price count as affordable, matching the check in BallShop.BuyItem.
        if (GlobalCtrl.instance.saveData.coins >= price)
        {
            image.color = Color.white;
            backGround.color = Color.white;
            coinImage.color = Color.white;
            text.color = textEnableColor;
        }
        else
        {
            image.color = disableColor;
            backGround.color = disableColor;
            coinImage.color = disableColor;
            text.color = textDisableColor;
        }
    }

	void Update ()
    {
		
	}
}

/*
 * Shows one buyable platform in the shop and passes clicks to ShopCtrl. ShopCtrl sets applied with
 * SetAppliedState, then calls UpdateState with whether the platform is owned. An owned item shows
 * an applied or apply marker. Any other item shows its price, and locks and dims when the player's
 * coins fall short.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour {

    /// <summary>
    /// Platform index that ShopCtrl passes to GlobalCtrl for ownership checks, purchase and
    /// selection.
    /// </summary>
    public int numberInSaveData;
    public Sprite sprite;
    public int price;

    private Image backGround;
    private Image image;
    private Text text;
    private Image coinImage;
    private GameObject appliedImg;
    private GameObject applyImg;
    private GameObject lockImg;
    ShopCtrl shop;
    bool sold;
    bool applied;

    public Color disableColor;
    public Color textDisableColor;
    public Color textEnableColor;

    // Use this for initialization
    void Start () {
        // Children by index: 0 picture, 1 price text, 2 coin icon, 3 lock, 4 applied marker, 5
        // apply marker.
        backGround = GetComponent<Image>();
        image = transform.GetChild(0).GetComponent<Image>();
        text = transform.GetChild(1).GetComponent<Text>();
        coinImage = transform.GetChild(2).GetComponent<Image>();
        lockImg = transform.GetChild(3).gameObject;
        appliedImg = transform.GetChild(4).gameObject;
        applyImg = transform.GetChild(5).gameObject;

        image.sprite = sprite;
        text.text = price.ToString();

        shop = FindObjectOfType<ShopCtrl>();
    }

    public void SetAppliedState(bool state)
    {
        applied = state;
    }

    public void Buy()
    {
        shop.BuyItem(this);
    }

    public void UpdateState(bool state)
    {
        sold = state;

        if (sold)
        {
            backGround.color = Color.white;
            // Reads applied, so SetAppliedState must be called before this.
            appliedImg.SetActive(applied);
            applyImg.SetActive(!applied);
            coinImage.gameObject.SetActive(false);
            text.gameObject.SetActive(false);
        }
        else
        {
            coinImage.gameObject.SetActive(true);
            text.gameObject.SetActive(true);
            appliedImg.SetActive(false);
            applyImg.SetActive(false);
            // Coins equal to the price count as affordable.
            if(GlobalCtrl.instance.saveData.coins >= price)
            {
                lockImg.SetActive(false);
                backGround.color = Color.white;
                coinImage.color = Color.white;
                text.color = textEnableColor;
            }
            else
            {
                lockImg.SetActive(true);
                backGround.color = disableColor;
                coinImage.color = disableColor;
                text.color = textDisableColor;
            }
        }
    }
    // Update is called once per frame
    void Update () {
	
	}
}

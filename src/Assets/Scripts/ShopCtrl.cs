/*
 * Runs the shop panel, where platforms and ad removal are bought with coins. BuyItem and BuyNoAds
 * equip an owned platform directly, or open the money shop when coins are short. Otherwise they
 * copy the item into a confirmation dialog and pause with code 3. Confirm or Decline then spends
 * the coins or not, closes the dialog and unpauses with the same code. Update animates the copy
 * toward the dialog centre and refreshes every item whenever the coin count changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopCtrl : MonoBehaviour
{
    public GameObject platformsInd;

    /// <summary>
    /// Its ScrollRect content holds the default platform as child 0, followed by one ShopItem per
    /// saved platform.
    /// </summary>
    public GameObject platforms;

    private Image noAdsImg;
    private Image noAdsCoinImg;
    private Text noAdsPriceText;

    public Transform Confirmation;
    private Transform ConfirmationItem;

    private Transform platformItems;

    public GameObject noAds;
    public int noAdsPrice;

    public Color disableColor;
    public Color textDisableColor;
    public Color textEnableColor;

    /// <summary>
    /// Copy shown in the confirmation dialog; Update animates it for as long as it exists.
    /// </summary>
    GameObject confItem;
    /// <summary>
    /// The copy's starting local distance from the dialog centre, used to work out the dialog's
    /// scale.
    /// </summary>
    float scaleDistance;

    ShopItem itemForBuying;
    bool confNoAds;
    int prevCoin;

    // Use this for initialization
    void Start () {
        Confirmation.gameObject.SetActive(false);
        ConfirmationItem = Confirmation.GetChild(0);

        platformItems = platforms.GetComponent<ScrollRect>().content;

        // -1 differs from any non-negative coin count, so the first Update calls UpdateItems.
        prevCoin = -1;

        noAdsPriceText = noAds.transform.GetChild(1).GetComponent<Text>();
        noAdsPriceText.text = "" + noAdsPrice;
        noAdsImg = noAds.GetComponent<Image>();
        noAdsCoinImg = noAds.transform.GetChild(0).GetComponent<Image>();
    }

    public void BackBut()
    {
        ConfirmationItem.localScale = Vector3.one;
        transform.parent.gameObject.GetComponent<MainMenuCtrl>().ShowMain();
    }

    public void UpdateItems()
    {
        // ads == 1 means ad removal is already bought, which hides its offer.
        noAds.SetActive(GlobalCtrl.instance.saveData.ads != 1);

        if (noAdsPrice <= GlobalCtrl.instance.saveData.coins)
        {
            noAdsImg.color = Color.white;
            noAdsCoinImg.color = Color.white;
            noAdsPriceText.color = textEnableColor;
        }
        else
        {
            noAdsImg.color = disableColor;
            noAdsCoinImg.color = disableColor;
            noAdsPriceText.color = textDisableColor;
        }

        ShopItem sItem;
        // Child p+1 maps to platform p, so platform 0 is child 1.
        for (int p = 0; p < platformItems.childCount-1; p++)
        {
            sItem = platformItems.GetChild(p+1).GetComponent<ShopItem>();
            sItem.SetAppliedState(GlobalCtrl.instance.GetChosenPlatform() == p);
            sItem.UpdateState(GlobalCtrl.instance.CheckPlatform(p));
        }
        
        // Child 0 is the default platform. It is always owned, and it is the chosen one when
        // GetChosenPlatform returns -1.
        sItem = platformItems.GetChild(0).GetComponent<ShopItem>();
        sItem.SetAppliedState(GlobalCtrl.instance.GetChosenPlatform() == -1);
        sItem.UpdateState(true);



    }

    public void BuyItem(ShopItem item)
    {
        if (GlobalCtrl.instance.CheckPlatform(item.numberInSaveData))
        {
            GlobalCtrl.instance.ChosePlatform(item.numberInSaveData);
            UpdateItems();
        }
        else
        {
            itemForBuying = item;
            if (itemForBuying.price <= GlobalCtrl.instance.saveData.coins)
            {
                confNoAds = false;
                ConfirmationItem.localScale = Vector3.one;
                // The copy is placed at the original's world position under ConfirmationItem, so
                // its local position is its offset from the dialog centre.
                confItem = Instantiate(itemForBuying.gameObject, itemForBuying.transform.position, itemForBuying.transform.rotation, ConfirmationItem);
                confItem.GetComponent<Button>().interactable = false;
                scaleDistance = confItem.transform.localPosition.magnitude;
                Confirmation.gameObject.SetActive(true);
                // PauseGame(3) is matched by UnpauseGame(3) in Confirm or Decline.
                GlobalCtrl.instance.PauseGame(3);
            }
            else
                GlobalCtrl.instance.ShowMoneyShop();
        }
    }

    public void BuyNoAds()
    {
        // Does nothing once ads are already removed.
        if (GlobalCtrl.instance.saveData.ads == 1)
            return;

        if (noAdsPrice <= GlobalCtrl.instance.saveData.coins)
        {
            confNoAds = true;
            ConfirmationItem.localScale = Vector3.one;
            confItem = Instantiate(noAds.gameObject, noAds.transform.position, noAds.transform.rotation, ConfirmationItem);
            confItem.GetComponent<Button>().interactable = false;
            scaleDistance = confItem.transform.localPosition.magnitude;
            Confirmation.gameObject.SetActive(true);
            GlobalCtrl.instance.PauseGame(3);
        }
        else
            GlobalCtrl.instance.ShowMoneyShop();
    }

    public void Confirm()
    {
        if (confNoAds)
            GlobalCtrl.instance.BuyNoAds(noAdsPrice);
        else
        {
            if (itemForBuying != null)
            {
                GlobalCtrl.instance.UnlockPlatform(itemForBuying.numberInSaveData, itemForBuying.price);
                GlobalCtrl.instance.ChosePlatform(itemForBuying.numberInSaveData);
            }
        }


        UpdateItems();
        // Clearing the target, resetting the scale and destroying the copy stop the Update
        // animation and ready the dialog for the next purchase.
        itemForBuying = null;
        ConfirmationItem.localScale = Vector3.one;
        Confirmation.gameObject.SetActive(false);
        GlobalCtrl.instance.UnpauseGame(3);
        Destroy(confItem);
    }

    public void Decline()
    {
        ConfirmationItem.localScale = Vector3.one;
        Confirmation.gameObject.SetActive(false);
        itemForBuying = null;
        GlobalCtrl.instance.UnpauseGame(3);
        Destroy(confItem);
    }

    // Update is called once per frame
    void Update () {
        if (confItem)
        {
            // Scale grows from 1 to 1.5 as the copy nears the centre; at half the starting
            // distance it is 1.25.
            ConfirmationItem.localScale = Vector3.one + Vector3.one * 0.5f * (1 - (confItem.transform.localPosition.magnitude / scaleDistance));
            // Moves a tenth of the starting distance per unscaled second, so it keeps running
            // while the game is paused.
            confItem.transform.position = Vector3.MoveTowards(confItem.transform.position, ConfirmationItem.position, scaleDistance*0.1f*Time.unscaledDeltaTime);
        }

        if(prevCoin != GlobalCtrl.instance.saveData.coins)
        {
            UpdateItems();
        }

        prevCoin = GlobalCtrl.instance.saveData.coins;
    }
}

/*
 * Sells extra balls for coins or for watching a rewarded ad. BuyItem either opens a confirmation
 * panel holding a non-interactive copy of the chosen item or, when coins fall short, opens the
 * money shop. Confirm or Decline then closes the panel and destroys the copy. While the copy
 * exists, Update moves it toward the panel centre and grows the panel as it gets closer. Any
 * change in the saved coin count refreshes every item's look.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BallShop : MonoBehaviour
{
    public GameObject prefFreeBall;
    public Transform items;
    public Transform Confirmation;

    GameObject freeBall;
    Transform ConfirmationItem;
    BallShopItem itemForBuying;
    float scaleDistance;
    GameObject confItem;
    /// <summary>
    /// Starts at -1 so the first Update refreshes the items for any non-negative coin total.
    /// </summary>
    int prevCoin;

    void Start ()
    {
        prevCoin = -1;
        ConfirmationItem = Confirmation.GetChild(0);
        // The last child of items is the ad-reward button; UpdateItems skips it and only toggles
        // whether it is visible.
        freeBall = items.GetChild(items.childCount - 1).gameObject;
    }

    public void BuyItem(BallShopItem item)
    {
        itemForBuying = item;
        GlobalCtrl.instance.CheckCoins();
        // A price equal to the coin total counts as affordable.
        if (itemForBuying.price <= GlobalCtrl.instance.saveData.coins)
        {
            ConfirmationItem.localScale = Vector3.one;
            confItem = Instantiate(itemForBuying.gameObject, itemForBuying.transform.position, itemForBuying.transform.rotation, ConfirmationItem);
            confItem.GetComponent<Button>().interactable = false;
            // Starting distance of the copy from the panel centre; Update divides by it to measure
            // how far the copy has travelled.
            scaleDistance = confItem.transform.localPosition.magnitude;
            Confirmation.gameObject.SetActive(true);
        }
        else
        {
            GlobalCtrl.instance.ShowMoneyShop();
        }
    }
    public void FreeBallBut()
    {
        StartCoroutine(WaitForAds());
    }
    IEnumerator WaitForAds()
    {
        WaitForSecondsRealtime timer = new WaitForSecondsRealtime(0.1f);
        int waitcnt = 0;
        Advertising.instance.ShowRewardedAd();
        // Polls every 0.1 s of real time and gives up after 600 polls, about a minute, even if the
        // ad never reports that it ended.
        while (!Advertising.instance.IsShowEnded() && waitcnt < 600)
        {
            waitcnt++;
            yield return timer;
        }
        // Nothing is granted after a timeout or an unrewarded ad.
        if (Advertising.instance.IsRewarded() && Advertising.instance.IsShowEnded())
        {
            FindObjectOfType<GameControl>().TakeAdditionalBall(prefFreeBall);
        }
        yield return null;
    }

    public void Confirm()
    {
        // Null when the panel was already closed, so a second Confirm deducts nothing.
        if (itemForBuying != null)
        {
            FindObjectOfType<GameControl>().TakeAdditionalBall(itemForBuying.prefBall);
            GlobalCtrl.instance.AddCoins(-itemForBuying.price);
        }
        itemForBuying = null;
        ConfirmationItem.localScale = Vector3.one;
        Confirmation.gameObject.SetActive(false);
        Destroy(confItem);
    }

    public void Decline()
    {
        ConfirmationItem.localScale = Vector3.one;
        Confirmation.gameObject.SetActive(false);
        itemForBuying = null;
        Destroy(confItem);
    }

    public void UpdateItems()
    {
        for (int i = 0; i < items.childCount - 1; ++i)
        {
            BallShopItem item = items.GetChild(i).GetComponent<BallShopItem>();
            item.UpdateState();
        }
        freeBall.SetActive(Advertising.instance.CheckRewardedAd());
    }

	void Update ()
    {
        if (confItem)
        {
            // Scale goes from 1 at the start distance to 1.5 at the centre; halfway, magnitude /
            // scaleDistance is 0.5 and the scale is 1.25.
            ConfirmationItem.localScale = Vector3.one + Vector3.one * 0.5f * (1f - confItem.transform.localPosition.magnitude / scaleDistance);
            // Uses unscaled time, so the copy keeps moving while Time.timeScale is reduced or
            // zero.
            confItem.transform.position = Vector3.MoveTowards(confItem.transform.position, ConfirmationItem.position, scaleDistance * 0.1f * Time.unscaledDeltaTime);
        }
        
        if (prevCoin != GlobalCtrl.instance.saveData.coins)
        {
            UpdateItems();
        }
        prevCoin = GlobalCtrl.instance.saveData.coins;
    }
}

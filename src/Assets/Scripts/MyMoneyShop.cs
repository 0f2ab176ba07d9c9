/*
 * Sells coin packs through Unity IAP. InitializePurchasing registers each id in packIds as a
 * consumable and passes this object to UnityPurchasing as its listener; the store then calls
 * OnInitialized, which keeps the controller that BuyCoins needs. When the store reports a
 * purchase, ProcessPurchase finds the product id's index in packIds and credits packCoins at that
 * same index through GlobalCtrl, so the two arrays must stay the same length and order. ShowShop
 * and HideShop toggle the panel, and HideShop also tells GlobalCtrl.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

// Scene: shopPanel is the shop's panel, hidden until ShowShop; coinsText shows the coins;
// each pack's button calls BuyCoins(its index in packIds), the close button HideShop.
public class MyMoneyShop : MonoBehaviour, IStoreListener
{
    public GameObject shopPanel;
    public Text coinsText;
    public string[] packIds = new string[] { "coins_pack_small", "coins_pack_medium", "coins_pack_large" };
    /// <summary>
    /// Example: buying "coins_pack_medium" (index 1) credits 500 coins.
    /// </summary>
    public int[] packCoins = new int[] { 100, 500, 1500 };

    /// <summary>
    /// This is null until OnInitialized runs; IsInitialized reports exactly that.
    /// </summary>
    IStoreController controller;

    public void InitializePurchasing()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 0; i < packIds.Length; i++)
        {
            builder.AddProduct(packIds[i], ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        return controller != null;
    }

    public void ShowShop()
    {
        shopPanel.SetActive(true);
    }

    public void HideShop()
    {
        shopPanel.SetActive(false);
        GlobalCtrl.instance.ShopHidden();
    }

    public void UpdateCoins(int coins)
    {
        coinsText.text = coins.ToString();
    }

    public void BuyCoins(int packIndex)
    {
        // This needs OnInitialized to have run first, because controller is null before then;
        // packIndex must be within packIds.
        controller.InitiatePurchase(packIds[packIndex]);
    }

    public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
    {
        controller = storeController;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Purchasing initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        for (int i = 0; i < packIds.Length; i++)
        {
            if (args.purchasedProduct.definition.id == packIds[i])
            {
                GlobalCtrl.instance.PurchasedMoney(packCoins[i]);
            }
        }
        // Returning Complete tells the store that the consumable has been delivered.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log("Purchase of " + product.definition.id + " failed: " + failureReason);
    }
}

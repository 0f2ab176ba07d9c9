// Stand-in for Unity IAP (billing service): only the members MyMoneyShop calls.
// Initialize succeeds at once. A purchase answers unpaid (OnPurchaseFailed with PaymentDeclined)
// unless a test sets UnityPurchasing.PayForTests, then the purchase is processed as paid.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public class ProductDefinition
    {
        public string id;
    }

    public class Product
    {
        public ProductDefinition definition;
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The product is not recorded, so InitiatePurchase later accepts any id, unlike Unity
            // IAP, which only sells products that were added.
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static bool PayForTests;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Calls OnInitialized at once and never reports a failure, while Unity IAP initializes
            // asynchronously and can call OnInitializeFailed.
            listener.OnInitialized(new StoreController(listener), null);
        }
    }

    class StoreController : IStoreController
    {
        IStoreListener listener;

        public StoreController(IStoreListener listener)
        {
            this.listener = listener;
        }

        public void InitiatePurchase(string productId)
        {
            Product product = new Product { definition = new ProductDefinition { id = productId } };
            if (UnityPurchasing.PayForTests)
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            else
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }
}

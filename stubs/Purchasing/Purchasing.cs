// Stand-in for Unity IAP (UnityEngine.Purchasing, old IStoreListener API): a billing service that
// initialises on the next frame with the products it is given (price 0.99 USD) and answers every purchase
// as not paid (OnPurchaseFailed with TestFailureReason), unless a test sets StandardPurchasingModule.TestPaid:
// then ProcessPurchase gets the product with a transaction id and a receipt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public enum ProductType
    {
        Consumable
    }

    /// <summary>
    /// Pending is missing, though the library's enum has it. ProcessPurchase's return value is
    /// never read here, so a purchase is never held open until it is confirmed.
    /// </summary>
    public enum PurchaseProcessingResult
    {
        Complete
    }

    /// <summary>
    /// Only two of the library's failure reasons are declared. Others, such as ProductUnavailable,
    /// ExistingPurchasePending and Unknown, do not exist here.
    /// </summary>
    public enum PurchaseFailureReason
    {
        UserCancelled,
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    // Store-specific ids of one product: { id, storeName } pairs.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores) byStore[store] = id;
        }

        internal string For(string store) => store != null && byStore.TryGetValue(store, out var id) ? id : null;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => byStore.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        /// <summary>
        /// Only the generic id is matched. Unity IAP also falls back to the store-specific id, so
        /// looking up a product by its store id gives null here.
        /// </summary>
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        // Test switches: whether purchases are paid, and the reason given when they are not.
        public static bool TestPaid { get; set; }
        public static PurchaseFailureReason TestFailureReason { get; set; } = PurchaseFailureReason.PaymentDeclined;

        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> Products = new List<Product>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (Products.Any(p => p.definition.id == id)) return this;
            Products.Add(new Product
            {
                definition = new ProductDefinition { id = id, storeSpecificId = storeIDs?.For(CurrentStore) ?? id },
                metadata = new ProductMetadata { localizedPrice = 0.99m, isoCurrencyCode = "USD" },
                availableToPurchase = true
            });
            return this;
        }

        /// <summary>
        /// macOS players get the Apple App Store id here. The library names the Mac App Store
        /// separately.
        /// </summary>
        private static string CurrentStore =>
            Application.platform == RuntimePlatform.Android ? GooglePlay.Name
            : Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer ? AppleAppStore.Name
            : null;
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.Products);
            Store.NextFrame(() =>
            {
                if (builder.Products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(store, store);
            });
        }
    }

    internal sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;

        public Store(IStoreListener listener, List<Product> products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            NextFrame(() =>
            {
                if (!StandardPurchasingModule.TestPaid)
                {
                    listener.OnPurchaseFailed(product, StandardPurchasingModule.TestFailureReason);
                    return;
                }
                var transactionId = Guid.NewGuid().ToString("N");
                var paid = new Product
                {
                    definition = product.definition,
                    metadata = product.metadata,
                    availableToPurchase = true,
                    transactionID = transactionId,
                    receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + transactionId + "\",\"Payload\":\"" + product.definition.storeSpecificId + "\"}"
                };
                listener.ProcessPurchase(new PurchaseEventArgs(paid));
            });
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default(T);

        // Nothing was bought before, so there is nothing to restore.
        public void RestoreTransactions(Action<bool> callback) => callback?.Invoke(true);

        internal static void NextFrame(Action action)
        {
            Action once = null;
            once = () =>
            {
                EngineLoop.OnFrame -= once;
                action();
            };
            EngineLoop.OnFrame += once;
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    // Receipt validation is not used: the namespace exists for the game's using directive.
    internal static class ReceiptValidationUnused { }
}

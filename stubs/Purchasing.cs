// Stands in for Unity In-App Purchasing (UnityEngine.Purchasing): a billing stand-in that initialises
// with the products the ConfigurationBuilder was given and answers every purchase unpaid
// (OnPurchaseFailed, PaymentDeclined), unless a test paid it with StoreStandIn.PayNext. Answers
// come at once. Apple's RestoreTransactions replays the paid non-consumables.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        /// <summary>
        /// Always true in this stub; in Unity IAP it follows the store's product metadata and can
        /// be false.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// The module argument is ignored here, and every call returns a new, empty builder.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!products.Exists(p => p.id == id)) products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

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

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            Store store = new Store(listener);
            foreach (ProductDefinition d in builder.products) store.products.all.Add(new Product(d));
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>Test hook: only a test's own call pays for a purchase.</summary>
    public static class StoreStandIn
    {
        internal static readonly List<string> paying = new List<string>();

        /// <summary>The next InitiatePurchase of productId is paid and reaches ProcessPurchase.</summary>
        public static void PayNext(string productId) { paying.Add(productId); }

        internal static void Reset() { paying.Clear(); }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        readonly List<Product> owned = new List<Product>();
        public ProductCollection products { get; } = new ProductCollection();

        public Store(IStoreListener listener) { this.listener = listener; }

        public void InitiatePurchase(Product product)
        {
            if (product == null || !products.all.Contains(product)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
            if (!StoreStandIn.paying.Remove(product.definition.id)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
            if (product.definition.type == ProductType.NonConsumable && !owned.Contains(product)) owned.Add(product);
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() { return this is T t ? t : default(T); }

        public void RestoreTransactions(Action<bool> callback)
        {
            callback(true);
            foreach (Product p in owned.ToArray()) listener.ProcessPurchase(new PurchaseEventArgs(p));
        }
    }
}

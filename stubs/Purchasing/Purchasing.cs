// Stand-in for Unity IAP's scripted API (UnityEngine.Purchasing, UnityEngine.Purchasing.Extension):
// products, the configuration builder, the store listener and controller interfaces and the store
// extensions. The store behind them is the billing stand-in in StandInStore.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum InitializationFailureReason { NoProductsAvailable }
    public enum AppStore { NotSpecified, SamsungApps, CloudMoolah }
    public enum RestoreTransactionIDState { RestoreFailed, NotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable,
        PaymentDeclined, DuplicateTransaction }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        /// <summary>
        /// Always the product id in this stub; Unity IAP gives the id registered for the running
        /// store through IDs, when one is set.
        /// </summary>
        public string storeSpecificId => id;
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>Only the catalog's products can be bought.</summary>
        public bool availableToPurchase { get; }
        /// <summary>The store's receipt once bought in this run, else null.</summary>
        public string receipt => StandInStore.ReceiptOf(definition.id);
        public bool hasReceipt => receipt != null;

        internal Product(string id, ProductMetadata inCatalog)
        {
            definition = new ProductDefinition { id = id };
            availableToPurchase = inCatalog != null;
            metadata = inCatalog ?? new ProductMetadata();
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; }
        internal ProductCollection(Product[] products) { all = products; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController { ProductCollection products { get; } void InitiatePurchase(Product product); }

    public interface IExtensionProvider { T GetExtension<T>(); }
    public interface IAppleExtensions { void RestoreTransactions(Action<bool> callback); }
    public interface ISamsungAppsExtensions { void RestoreTransactions(Action<bool> callback); }
    public interface IMicrosoftExtensions { void RestoreTransactions(); }
    public interface IMoolahExtension { void RestoreTransactionID(Action<RestoreTransactionIDState> result); }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    /// <summary>Store ids per store name (the stand-in store sells under the product id).</summary>
    public class IDs : IEnumerable
    {
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (string s in stores) byStore[s] = id; }
        public IEnumerator GetEnumerator() => byStore.GetEnumerator();
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
        /// <summary>
        /// Always NotSpecified in this stub; Unity IAP reports the store the app is running
        /// against.
        /// </summary>
        public AppStore appStore => AppStore.NotSpecified;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ids = new List<string>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        /// <summary>
        /// The product type and store ids are ignored in this stub; Unity IAP keeps them in the
        /// product definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) { if (!ids.Contains(id)) ids.Add(id); return this; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers on a later frame: OnInitialized, or NoProductsAvailable if none is in the catalog.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInController(listener, builder.ids);
            StandInStore.Later(() =>
            {
                if (store.products.all.Any(p => p.availableToPurchase)) listener.OnInitialized(store, store);
                else listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            });
        }
    }
}

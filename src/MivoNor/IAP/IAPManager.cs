/*
 * Wraps Unity IAP for the game: at Start it reads the product list from the serialized IAPDatabase
 * and builds one store configuration holding an App Store SKU and a Google Play SKU for each
 * product. Initialization finishes asynchronously in OnInitialized or OnInitializeFailed. A
 * successful start stores the controller and extension provider in static fields, and
 * IsInitialized reads those fields. Price and ownership queries return fallbacks until then.
 * BuyProductID sets IsWaitingForStore and raises an attempt event. The store then reports back
 * through ProcessPurchase or OnPurchaseFailed, and each of these clears the flag and raises a
 * static result event.
 */
using System.Collections.Generic;
using MivoNor.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace MivoNor.IAP
{
    public class IAPManager : MonoSingleton<IAPManager>, IStoreListener
    {
        /// <summary>
        /// Static, so the initialized state is shared across instances; both fields are set only in
        /// OnInitialized and are never cleared here.
        /// </summary>
        private static IStoreController m_StoreController;
        private static IExtensionProvider m_StoreExtensionProvider;

        [SerializeField]
        private IAPDatabase storeData = default;

        //Products and prices for UI
        private List<Product> products;

        [Header("Settings")]
        [SerializeField]
        private bool isDebugging = default;

        //Used to recover from failure of such an action
        private List<string> recoveredProducts = new List<string>();
        /// <summary>
        /// Becomes true only once OnInitialized has run; after a failed initialization it stays
        /// false, so InitializePurchasing can be called again.
        /// </summary>
        public bool IsInitialized { get { return m_StoreController != null && m_StoreExtensionProvider != null; } }
        /// <summary>
        /// Set by BuyProductID and cleared only by ProcessPurchase or OnPurchaseFailed, so it stays
        /// true until the store answers.
        /// </summary>
        public bool IsWaitingForStore { get; private set; }
        private string iOSAppReceipt = string.Empty;

        #region Events
        public delegate void InitialiseSuccessDelegate();
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nothing is subscribed.
        /// </summary>
        public static event InitialiseSuccessDelegate OnIAPInitialiseSucceeded = delegate { };

        public delegate void InitialiseFailedDelegate();
        public static event InitialiseFailedDelegate OnIAPInitialiseFailed = delegate { };

        public delegate void PurchaseSuccessDelegate(Product product);
        public static event PurchaseSuccessDelegate OnIAPPurchaseSucceeded = delegate { };

        public delegate void PurchaseFailDelegate(Product product, PurchaseFailureReason failureReason);
        public static event PurchaseFailDelegate OnIAPPurchaseFailed = delegate { };

        public delegate void PurchaseAttemptedDelegate(string productID);
        public static event PurchaseAttemptedDelegate OnPurchaseAttempted = delegate { };
        #endregion

        #region MonoBehaviour Functions
        protected void Start()
        {
            // storeData is assigned in the Inspector; without it purchasing never starts on its
            // own, and InitializePurchasing must be called by hand.
            if (storeData != null)
            {
                InitializePurchasing(storeData.data);
            }
            else
            {
                DebugUtils.LogWarning("[IAPManager]::No IAP data found. Please link the IAP data with the IAP manager");
            }
        }
        #endregion

        /// <summary>
        /// Custom method to start IAPManager initialization manually.
        /// </summary>
        /// <param name="productData"></param>
        public void InitializePurchasing(List<ProductData> productData)
        {
            // This only guards against a second configuration once OnInitialized has run; a call
            // made while the first initialization is still pending passes this check.
            if (IsInitialized)
            {
                if (isDebugging)
                    DebugUtils.LogWarning("IAP already initialized");
                return;
            }
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            AddProductsToBuilder(builder, productData);
            // The result arrives later through the IStoreListener methods on this object, not as a
            // return value.
            UnityPurchasing.Initialize(this, builder);
        }

        //Add each from product ID array to builder for For given platform
        private void AddProductsToBuilder(ConfigurationBuilder builder, List<ProductData> productData)
        {
            productData.ForEach((pd) =>
            {
                if (isDebugging)
                    DebugUtils.Log(string.Format("Added {0} to builder", pd.id));
                // One product ID maps to a separate SKU per store, and Unity IAP uses the SKU that
                // matches the store it is running against.
                builder.AddProduct(pd.id, pd.productType, new IDs
            {
                { pd.appStoreSKU, AppleAppStore.Name },
                { pd.googlePlaySKU, GooglePlay.Name },
            });
            });
        }

        public ProductData GetProductData(string id)
        {
            // Reads the serialized list, so it works before the store is ready; when no entry
            // matches, Find returns the type's default value.
            return storeData.data.Find(s => s.id == id);
        }

        public Product GetProduct(string productId)
        {
            if (!IsInitialized)
            {
                DebugUtils.LogError("[IAPManager]::IAP not initialized, cannot get products.");
                return null;
            }

            // WithID gives null for an unknown ID, and the price and ownership methods treat that
            // null as a missing product.
            return m_StoreController.products.WithID(productId);
        }

        public string GetProductLocalizedPrice(string productId)
        {
            Product p = GetProduct(productId);
            if (p != null)
                return p.metadata.localizedPriceString;

            // An empty string before initialization or for an unknown ID lets a label show nothing
            // instead of a wrong price.
            return string.Empty;
        }

        public string GetProductLocalizedPriceWithCode(string productId)
        {
            Product p = GetProduct(productId);
            // For example, a price string of "$0.99" with currency code "USD" gives "USD $0.99";
            // the "???" fallback makes a missing price visible.
            if (p != null)
                return string.Format("{0} {1}", p.metadata.isoCurrencyCode, p.metadata.localizedPriceString);

            return "???";
        }

        //Buy product by ID
        public void BuyProductID(string productID)
        {
            //Lock user from input on attempted purchase. As Unity IAP does not lock user input.
            IsWaitingForStore = true;

            // Raised before any check, so listeners hear every attempt, including the ones that
            // fail immediately below.
            OnPurchaseAttempted?.Invoke(productID);

            //Buy the product via its id
            if (IsInitialized)
            {
                Product product = m_StoreController.products.WithID(productID);

                // A product the store knows but marks unavailable fails the same way as an unknown
                // ID.
                if (product != null && product.availableToPurchase)
                {
                    if (isDebugging)
                        DebugUtils.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // The outcome comes later through ProcessPurchase or OnPurchaseFailed.
                    m_StoreController.InitiatePurchase(product);
                }
                else
                    OnPurchaseFailed(IDToProduct(productID), PurchaseFailureReason.ProductUnavailable);
            }
            else
                OnPurchaseFailed(IDToProduct(productID), PurchaseFailureReason.PurchasingUnavailable);
        }

        /// <summary>
        /// If purchased the product (if subscription, then it returns that the subscription is current)
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public bool HasPurchasedProduct(string productId)
        {
            // Returns false before initialization, so ownership checks made at startup should be
            // repeated after OnIAPInitialiseSucceeded.
            if (!IsInitialized)
                return false;

            Product p = GetProduct(productId);
            if (p == null)
            {
                if (isDebugging)
                    DebugUtils.LogWarning("[IAPManager]::No product was found with ID: " + productId);
                return false;
            }

            // A product counts as owned if the store holds a receipt for it or if its ID is in
            // recoveredProducts.
            return p.hasReceipt || recoveredProducts.Contains(productId);
        }

        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google.
        // Apple requires a button so players can restore their purchases when reinstalling the game.
        public void RestorePurchases(System.Action<bool> onComplete)
        {
            // If not initialized then stop and warn.
            if (!IsInitialized)
            {
                DebugUtils.LogWarning("RestorePurchases FAIL. Not initialized.");
                // Every path reports through onComplete exactly once, so onComplete must not be
                // null.
                onComplete.Invoke(false);
                return;
            }

            // If we are running on an Apple device then start restoring purchases.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                if (isDebugging)
                    DebugUtils.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions(
                    (result) =>
                    {
                        if (isDebugging)
                            DebugUtils.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");

                        // result only says whether the restore request finished; restored items
                        // arrive through OnIAPPurchaseSucceeded, so its handlers must accept
                        // restores as well as fresh purchases.
                        onComplete(result);
                    });
            }
            else
            {
                // false here means no restore was run, not that the player owns nothing.
                onComplete(false);
                DebugUtils.LogWarning("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        private Product IDToProduct(string id)
        {
            // Uses the list cached in OnInitialized so failure events can carry a Product; before
            // initialization or for an unknown ID it gives null, so failure listeners must handle
            // a null product.
            if (IsInitialized && products != null)
                return products.Find(p => p.definition.id == id);
            return null;
        }

        #region IStoreListener
        //Called when Unity IAP is ready to make purchases
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            if (isDebugging)
                DebugUtils.Log("OnInitialized: PASS");
            // Storing these makes IsInitialized true, and the queries and BuyProductID depend on
            // it.
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;

            //Populate products after store has loaded the data
            products = new List<Product>(m_StoreController.products.all);
            // Raised after the product cache is filled, so listeners can read prices straight
            // away.
            OnIAPInitialiseSucceeded();
        }

        //Called when Unity IAP encounters an unrecoverable initialization error.
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogWarning("OnInitializeFailed InitializationFailureReason:" + error);
            // IsInitialized stays false, so the queries keep returning their fallbacks.
            OnIAPInitialiseFailed();
        }

        //Called when a purchase completes.
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Cleared before any event is raised, so listeners already see the store as free.
            IsWaitingForStore = false;
            Product p = args.purchasedProduct;
            if (p != null)
            {
                //The consumable item has been successfully purchased
                if (isDebugging)
                    DebugUtils.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

                OnIAPPurchaseSucceeded(p);
            }
            else
            {
                if (isDebugging)
                    DebugUtils.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct?.definition.id));
                // This branch runs only when the store passes no product, so the failure event
                // carries null.
                OnIAPPurchaseFailed(p, PurchaseFailureReason.ProductUnavailable);
            }
            // Complete tells Unity IAP the purchase is finished and should not be delivered again,
            // so granting content has to happen inside the OnIAPPurchaseSucceeded handlers.
            return PurchaseProcessingResult.Complete;
        }

        //Called when a purchase fails.
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            if (isDebugging)
                DebugUtils.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product?.definition.storeSpecificId, failureReason));

            // Store failures and the local checks in BuyProductID both come through here, so one
            // handler covers every failure.
            IsWaitingForStore = false;
            OnIAPPurchaseFailed(product, failureReason);
        }
        #endregion
    }
}

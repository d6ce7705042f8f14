using System;
using MivoNor.Utils;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

/// <summary>
/// The Codeless IAP Helper Class.
/// Validates purchase receipts with the apple/google play validation
/// and provides the Restore Purchases functionality for the supported stores.
/// </summary>
public class CodelessIAPHelper : MonoSingleton<CodelessIAPHelper>
{
    /// <summary>
    /// Returns false only when the validator throws IAPSecurityException. Any other exception
    /// reaches the caller.
    /// </summary>
    public bool ValidateReceipt(Product product)
    {
        bool validPurchase = true; // Presume valid for platforms with no R.V.

        // The validator uses the Google Play and Apple key data and this app's identifier, so a
        // receipt issued for another app fails.
        CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            var result = validator.Validate(product.receipt);
            // For informational purposes, we list the receipt(s)
            foreach(IPurchaseReceipt receipt in result)
            {
                GooglePlayReceipt google = receipt as GooglePlayReceipt;
                AppleInAppPurchaseReceipt apple = receipt as AppleInAppPurchaseReceipt;
            }
        } catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }
        return validPurchase;
    }

    /// <summary>
    /// This will be called when a purchase completes.
    /// </summary>
    /// <param name="product">Product.</param>
    public void HandlePurchaseComplete(Product product)
    {
    }

    /// <summary>
    /// This will be called is an attempted purchase fails.
    /// </summary>
    /// <param name="product">Product.</param>
    public void HandlePurchaseFailed(Product product, PurchaseFailureReason reason)
    {
    }

    /// <summary>
    /// Restores the purchases for applicable Stores.
    /// WARNING do not call this method on Platforms that do not require a Restore Button.
    /// Calling RestorePurchases would cause exceptions in those particular stores.
    /// For detailed information, consult documentation.
    /// </summary>
    public void RestorePurchases(Action<bool> onComplete)
    {
        // Records whether any store branch ran, and is used only for the warning at the end.
        bool _isRestore = false;

        // The Microsoft restore takes no callback, so onComplete is never called on these
        // platforms.
        if (Application.platform == RuntimePlatform.WSAPlayerX86 || Application.platform == RuntimePlatform.WSAPlayerX64 ||
            Application.platform == RuntimePlatform.WSAPlayerARM)
        {
            // Invoke receipt validation
            // This will not only validate a new purchase, but will also retrieve
            // your previous Microsoft IAP purchase transaction data.
            CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<IMicrosoftExtensions>().RestoreTransactions();

            _isRestore = true;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.tvOS)
        {
            // Result will be true only if AppStore returned a restore state.
            CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions(onComplete);

            _isRestore = true;
        }

        // Android builds can target several stores, so the configured appStore picks the branch.
        // Other Android stores reach only the warning.
        if (Application.platform == RuntimePlatform.Android && StandardPurchasingModule.Instance().appStore == AppStore.SamsungApps)
        {
            // Result will be true only if SamsungApps returned a restore state.
            CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<ISamsungAppsExtensions>().RestoreTransactions(onComplete);

            _isRestore = true;
        }

        if (Application.platform == RuntimePlatform.Android && StandardPurchasingModule.Instance().appStore == AppStore.CloudMoolah)
        {
            CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<IMoolahExtension>().RestoreTransactionID((result) =>
            {
                // result.RestoreTransactionIDState - contains fail,success,unknown state
                onComplete(result == RestoreTransactionIDState.RestoreFailed ||
                        result == RestoreTransactionIDState.NotKnown ? false : true);
            });
            _isRestore = true;
        }

        // On platforms with no branch, onComplete is not called either.
        if (!_isRestore)
        {
            Debug.LogWarning(Application.platform.ToString() + " is not a supported platform for the Codeless IAP restore button");
        }
    }
}

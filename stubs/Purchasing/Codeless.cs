// Stand-in for Unity IAP's codeless IAP (UnityEngine.Purchasing): IAPButton, whose Button starts
// the purchase of its productId, and CodelessIAPStoreListener, which holds the catalog's products
// and hands each purchase result to the active IAPButtons with that productId.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Purchasing;

[RequireComponent(typeof(Button))]
public class IAPButton : MonoBehaviour
{
    [Serializable] public class OnPurchaseCompletedEvent : UnityEvent<Product> { }
    [Serializable] public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

    public string productId;
    public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
    public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

    private void Awake() => GetComponent<Button>().onClick.AddListener(PurchaseProduct);
    private void PurchaseProduct() => CodelessIAPStoreListener.Instance.Purchase(productId);
}

public class CodelessIAPStoreListener : IStoreListener
{
    internal static CodelessIAPStoreListener instance;
    private readonly StandInController store;

    /// <summary>Made on first use with the catalog's products; StandInStore.Reset drops it.</summary>
    public static CodelessIAPStoreListener Instance => instance ??= new CodelessIAPStoreListener();
    private CodelessIAPStoreListener() { store = new StandInController(this, StandInStore.Catalog().Keys); }

    public IExtensionProvider ExtensionProvider => store;
    public Product GetProduct(string productId) => store.products.WithID(productId);

    internal void Purchase(string productId)
    {
        Product p = GetProduct(productId);
        if (p != null) store.InitiatePurchase(p);
        else StandInStore.Later(() => Deliver(productId, null, PurchaseFailureReason.ProductUnavailable));
    }

    private static void Deliver(string productId, Product p, PurchaseFailureReason? failure)
    {
        foreach (IAPButton b in Host.FindAll<IAPButton>())
        {
            if (!b.enabled || b.productId != productId) continue;
            if (failure == null) b.onPurchaseComplete.Invoke(p);
            else b.onPurchaseFailed.Invoke(p, failure.Value);
        }
    }

    /// <summary>
    /// Empty in this stub, since the store is made in the constructor; Unity's codeless listener
    /// keeps the controller and extensions it is handed here.
    /// </summary>
    void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions) { }
    void IStoreListener.OnInitializeFailed(InitializationFailureReason error) { }
    void IStoreListener.OnPurchaseFailed(Product p, PurchaseFailureReason reason) => Deliver(p.definition.id, p, reason);
    PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
    {
        Deliver(e.purchasedProduct.definition.id, e.purchasedProduct, null);
        return PurchaseProcessingResult.Complete;
    }
}

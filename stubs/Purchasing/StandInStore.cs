// Stand-in for the app store's billing service behind Unity IAP (not Unity API). It answers
// UNPAID: nothing is owned and a purchase fails with PaymentDeclined. Products and prices come
// from the catalog Resources/IAPProductCatalog.json. Only a test's own call (MarkPaid) lets a
// purchase go through. Results arrive on a later frame, as a store's do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing;

public static class StandInStore
{
    private static readonly HashSet<string> paid = new HashSet<string>(), pending = new HashSet<string>();
    private static readonly Dictionary<string, string> receipts = new Dictionary<string, string>();
    private static int transactions;

    /// <summary>FOR TESTS ONLY: the buyer pays for this product from now on (until Reset).</summary>
    public static void MarkPaid(string productId) => paid.Add(productId);

    /// <summary>New scene or test: forgets paid marks, receipts, pending purchases and the codeless listener.</summary>
    public static void Reset()
    {
        paid.Clear(); pending.Clear(); receipts.Clear();
        transactions = 0;
        CodelessIAPStoreListener.instance = null;
    }

    internal static string ReceiptOf(string id) => id != null && receipts.TryGetValue(id, out string r) ? r : null;

    private class Entry { public string id, localizedPriceString, isoCurrencyCode; }
    private class CatalogFile { public List<Entry> products; }

    /// <summary>The catalog's products by id (none when the file is missing).</summary>
    internal static Dictionary<string, ProductMetadata> Catalog()
    {
        string text = (Resources.Load("IAPProductCatalog") as TextAsset)?.text;
        var found = new Dictionary<string, ProductMetadata>();
        if (text != null)
            foreach (Entry e in JsonConvert.DeserializeObject<CatalogFile>(text).products)
                found[e.id] = new ProductMetadata { localizedPriceString = e.localizedPriceString ?? "", isoCurrencyCode = e.isoCurrencyCode ?? "" };
        return found;
    }

    /// <summary>Runs the action on the player loop, on a frame after this one.</summary>
    internal static void Later(Action action)
    {
        int frame = Time.frameCount;
        SendOrPostCallback run = null;
        run = _ => { if (Time.frameCount == frame) Host.Context.Post(run, null); else action(); };
        Host.Context.Post(run, null);
    }

    /// <summary>Decides a purchase now and answers the listener on a later frame.</summary>
    internal static void Purchase(IStoreListener listener, Product p)
    {
        string id = p?.definition.id;
        PurchaseFailureReason? fail = null;
        if (p == null || !p.availableToPurchase) fail = PurchaseFailureReason.ProductUnavailable;
        else if (pending.Contains(id)) fail = PurchaseFailureReason.ExistingPurchasePending;
        else if (p.hasReceipt) fail = PurchaseFailureReason.DuplicateTransaction;
        else if (!paid.Contains(id)) fail = PurchaseFailureReason.PaymentDeclined;
        bool mine = id != null && pending.Add(id);
        Later(() =>
        {
            if (mine) pending.Remove(id);
            if (fail != null) { listener.OnPurchaseFailed(p, fail.Value); return; }
            receipts[id] = JsonConvert.SerializeObject(new { Store = "StandIn", TransactionID = "StandIn-" + ++transactions,
                productId = id, bundleId = Application.identifier });
            listener.ProcessPurchase(new PurchaseEventArgs(p));
        });
    }
}

/// <summary>The stand-in store's controller and extensions; restoring is not offered and fails.</summary>
internal sealed class StandInController : IStoreController, IExtensionProvider,
    IAppleExtensions, ISamsungAppsExtensions, IMicrosoftExtensions, IMoolahExtension
{
    private readonly IStoreListener listener;
    public ProductCollection products { get; }

    internal StandInController(IStoreListener listener, IEnumerable<string> ids)
    {
        this.listener = listener;
        var catalog = StandInStore.Catalog();
        products = new ProductCollection(ids.Select(id => new Product(id, catalog.GetValueOrDefault(id))).ToArray());
    }

    public void InitiatePurchase(Product product) => StandInStore.Purchase(listener, product);
    public T GetExtension<T>() => this is T ext ? ext : default;
    public void RestoreTransactions(Action<bool> callback) => StandInStore.Later(() => callback?.Invoke(false));
    public void RestoreTransactions() { }
    public void RestoreTransactionID(Action<RestoreTransactionIDState> result) =>
        StandInStore.Later(() => result?.Invoke(RestoreTransactionIDState.RestoreFailed));
}

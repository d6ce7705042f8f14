// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security). The validator
// accepts the billing stand-in's receipts that name the bundle id it was made for; anything else
// throws IAPSecurityException. The tangle classes hold no key.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security;

public interface IPurchaseReceipt { }
public class GooglePlayReceipt : IPurchaseReceipt { }
public class AppleInAppPurchaseReceipt : IPurchaseReceipt { }

public class IAPSecurityException : Exception
{
    public IAPSecurityException(string message) : base(message) { }
}

public static class GooglePlayTangle { public static byte[] Data() => new byte[0]; }
public static class AppleTangle { public static byte[] Data() => new byte[0]; }

public class CrossPlatformValidator
{
    private readonly string bundleId;

    public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { bundleId = appBundleId; }

    public IPurchaseReceipt[] Validate(string unityIAPReceipt)
    {
        JObject r = null;
        try { r = JsonConvert.DeserializeObject(unityIAPReceipt ?? "") as JObject; } catch (JsonException) { }
        if (r?["Store"]?.ToString() != "StandIn" || string.IsNullOrEmpty(r["productId"]?.ToString()))
            throw new IAPSecurityException("Not a receipt of this store");
        if (r["bundleId"]?.ToString() != bundleId)
            throw new IAPSecurityException("Receipt is for another app");
        return new IPurchaseReceipt[] { new GooglePlayReceipt() };
    }
}

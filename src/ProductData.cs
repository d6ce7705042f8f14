using Newtonsoft.Json;
using UnityEngine.Purchasing;

/// <summary>
/// Stores details of purchasable products.
/// </summary>
[System.Serializable]
public class ProductData
{
	public string id; // Id for the item
	public string appStoreSKU; // SKU number for the item with its respective store
	/// <summary>
	/// Store-specific SKU for Google Play, kept beside the App Store SKU so one product entry
	/// covers both stores.
	/// </summary>
	public string googlePlaySKU;

	public ProductType productType; // Type of the product

	public int value; // The amount of a specific currency received on purchase

	public ProductData() {  }
}

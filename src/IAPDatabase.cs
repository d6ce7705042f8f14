/*
 * Holds a serialized list of ProductData entries, editable in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;

public class IAPDatabase : MonoBehaviour
{
    public List<ProductData> data;
}

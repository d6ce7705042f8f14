using UnityEngine;

/// <summary>
/// Marks a table-edge collider; cards bounce off glass walls with the glass sound.
/// </summary>
public class Wall : MonoBehaviour
{
	[SerializeField] private bool isGlass;

	public bool IsGlass => isGlass;
}

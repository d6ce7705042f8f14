/*
 * Turns the deck-building screen's card buttons back on, in play mode only.
 */
using UnityEngine;
using UnityEngine.UI;

public class MagneticScrollHelper : MonoBehaviour
{
	public void EnableCards()
	{
		if (Application.isPlaying)
		{
			UIManager.Instance.DeckBuildingScreen.ToggleCardButtonEnabled(true);
		}
	}
}

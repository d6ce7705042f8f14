using UnityEngine;
using UnityEngine.UI;

public class MagneticScrollHelper : MonoBehaviour
{
	public void EnableCards()
	{
		// Skipped outside play mode.
		if (Application.isPlaying)
		{
			MivoNor.Utils.MonoSingleton<UIManager>.Instance.DeckBuildingScreen.ToggleCardButtonEnabled(true);
		}
	}
}

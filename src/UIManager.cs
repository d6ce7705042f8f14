/*
 * Holds scene references to every screen and modal as read-only properties, so other code reaches
 * them through UIManager.Instance. Init caches the ScreenManager and CanvasScaler found on the
 * same GameObject.
 */
using MivoNor.UI;
using MivoNor.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIManager : MonoSingleton<UIManager>
{
	#region SCREENS
	[Header("Screens")]
	[SerializeField] private MenuScreen menuScreen;
	[SerializeField] private AboutScreen aboutScreen;
	[SerializeField] private MyDecksScreen myDecksScreen;
	[SerializeField] private DeckBuildingScreen deckBuildingScreen;
	[SerializeField] private HowToPlayScreen howToPlayScreen;
	[SerializeField] private ExtrasScreen extrasScreen;
	[SerializeField] private CreateGameScreen createGameScreen;
	[SerializeField] private InGameScreen inGameScreen;
	[SerializeField] private FinalCardScreen finalCardScreen;
	[SerializeField] private FinalKingScreen finalKingScreen;

	[Header("Modals")]
	[SerializeField] private GameSettingsModal gameSettingsModal;
	[SerializeField] private NewDeckModal newDeckModal;
	#endregion

	// Instantiated in Init()
	private ScreenManager _screenManager;
	public ScreenManager ScreenManager => _screenManager;

	private CanvasScaler _canvasScaler;
	public CanvasScaler CanvasScaler => _canvasScaler;

	public MenuScreen MenuScreen => menuScreen;
	public AboutScreen AboutScreen => aboutScreen;
	public MyDecksScreen MyDecksScreen => myDecksScreen;
	public DeckBuildingScreen DeckBuildingScreen => deckBuildingScreen;
	public HowToPlayScreen HowToPlayScreen => howToPlayScreen;
	public ExtrasScreen ExtrasScreen => extrasScreen;
	public CreateGameScreen CreateGameScreen => createGameScreen;
	public InGameScreen InGameScreen => inGameScreen;
	public FinalCardScreen FinalCardScreen => finalCardScreen;
	public FinalKingScreen FinalKingScreen => finalKingScreen;
	public GameSettingsModal GameSettingsModal => gameSettingsModal;
	public NewDeckModal NewDeckModal => newDeckModal;

	protected override void Init()
	{
		// GetComponent looks only on this GameObject, so both components must sit beside
		// UIManager.
		_screenManager = GetComponent<ScreenManager>();
		_canvasScaler = GetComponent<CanvasScaler>();
	}

	/// <summary>
	/// Compares SystemInfo.deviceModel exactly, case and punctuation included, against eight fixed
	/// model identifiers.
	/// </summary>
	public static bool IsIPadPro()
	{
		string deviceModel = SystemInfo.deviceModel;

		return deviceModel == "iPad8,1" || deviceModel == "iPad8,2"
			|| deviceModel == "iPad8,3" || deviceModel == "iPad8,4"
			|| deviceModel == "iPad8,5" || deviceModel == "iPad8,6"
			|| deviceModel == "iPad8,7" || deviceModel == "iPad8,8";
	}

	public static bool IsIPad()
	{
		return false;
	}
}

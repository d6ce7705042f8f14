using DarkTonic.MasterAudio;
using UnityEngine;

using MivoNor.Utils;
using Firebase.Analytics;

/// <summary>
/// In charge of the core functions of running the game itself. Contains
/// functions that handle core mechanics.
/// </summary>
public class GameManager : SaveableSingleton<GameManager>
{
    public RuleSet DefaultRules => defaultRules;
    [Header("Settings")]
    [SerializeField]
    private RuleSet defaultRules = new RuleSet();

    public RuleSet CurrentRules { get; set; }

    public bool ShowHistory { get; set; }

    public bool IsInGame { get; set; }
    public bool IsFirstTurn { get; set; }

    public bool AllKingsShown { get; set; }
    public float GameDuration { get; set; }
    
    [SaveProperty]
    private bool playSFX = true;
    public bool PlaySFX
    {
        get
        {
         return playSFX;   
        }

        set
        {
            // Mixer mute is kept in step with the saved flag, so toggling sound takes effect
            // immediately.
            MasterAudio.MixerMuted = !value;
            playSFX = value;
        }
    }
    
    // Use this for initialization
    protected void Start ()
    {
        ShowHistory = true;

        // Restores the mute state from the saved value, since loading the field does not go
        // through the property setter.
        MasterAudio.MixerMuted = !playSFX;

    }

    private void Update()
    {
        if (IsInGame)
        {
            // Only time spent in a game counts; the value is reset when a game starts.
            GameDuration += Time.deltaTime;
        }
    }

    protected override void Init()
    {
		Application.targetFrameRate = 60;
        base.Init();
    }

    /// <summary>
    /// Starts a game either with the given rules or with the default ones.
    /// </summary>
    public void StartGame(RuleSet gameRuleSet = null)
    {
        // If no ruleset was provided for this game just use the default rules.
        // We don't pass around false history since this is set by the local deck
        // manager.
        if (gameRuleSet != null)
        {
            CurrentRules = gameRuleSet;
            // A supplied ruleset always shows history; when none is given, ShowHistory keeps
            // whatever was set before.
            ShowHistory = true;
        }

        // Defaults to default RuleSet as set in inspector if no game rule is provided
        if (CurrentRules == null) { CurrentRules = defaultRules; }

        // The screen loads before the flags reset, so it may still see the previous game's
        // AllKingsShown and GameDuration.
        UIManager.Instance.InGameScreen.Load();

        AllKingsShown = false;

        GameDuration = 0f;
        IsInGame = true;

        // Firebase Analytics - Track Game Start
        Parameter[] logParameters = {
            new Parameter("deckName", CurrentRules.Deck.Name),
            new Parameter("playerCount", CurrentRules.PlayerList.Count),
        };
        // CurrentRules.Deck and PlayerList must be non-null here, or building the parameters
        // throws before the event is logged.
        FirebaseAnalytics.LogEvent("gameStarted", logParameters);
    }
}

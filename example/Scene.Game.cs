/*
 * Builds the game flow's UI: the create-game screen with its deck and player lists, the in-game
 * screen with its card and history strip, and the settings modal. Both the create screen and the
 * settings modal get the same player row prefab. The Buttons helpers create a button per method
 * name and wire it to that method, so a button's child name always equals the method it calls.
 * NativePicker is found by search, so it must already exist; BuildManagers creates it before
 * BuildCanvas runs.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    public static partial class GameScene
    {
        /// <summary>Game setup, the game itself and its settings modal, with their list-item prefabs.</summary>
        private static void BuildGameScreens(UIManager ui)
        {
            // Two empty font assets that differ only by name, used as the deck row's default and
            // bold fonts.
            var regular = ScriptableObject.CreateInstance<TMP_FontAsset>();
            regular.name = "Regular";
            var bold = ScriptableObject.CreateInstance<TMP_FontAsset>();
            bold.name = "Bold";
            // One player prefab serves both the create screen and the settings modal.
            GameObject playerPrefab = PlayerItemPrefab();

            var deckPrefab = Prefab("DeckListItem", typeof(CanvasGroup), typeof(Button), typeof(DeckListItem));
            ((RectTransform)deckPrefab.transform).sizeDelta = new Vector2(900, 100);
            var deckItem = deckPrefab.GetComponent<DeckListItem>().Set("defaultFont", regular).Set("boldFont", bold);
            // Tapping anywhere on a deck row calls SetCurrentItem; the IAP button inside has its
            // own click handler.
            deckPrefab.GetComponent<Button>().onClick.Wire(deckItem, "SetCurrentItem");
            var iap = UI("iapButton", deckPrefab, typeof(IAPButton)).GetComponent<IAPButton>();
            deckItem.Set("iapButton", iap);
            iap.GetComponent<Button>().onClick.Wire(deckItem, "HandleInitiatePurchase");
            iap.onPurchaseComplete.Wire(deckItem, "HandlePurchaseComplete");
            iap.onPurchaseFailed.Wire(deckItem, "HandlePurchaseFailed");

            var create = AddScreen<CreateGameScreen>(ui, "createGameScreen", "ReturnToMainMenu");
            Buttons(create, "StartGame", "ChooseRules", "ChooseKings", "ExpandDeck");
            // Child makes the add-player object around a CanvasGroup, and the Button is added to
            // that same object.
            create.Child<CanvasGroup>("addPlayerButton").gameObject.Add<Button>().onClick.Wire(create, "AddPlayer");
            create.Set("keyboardRectTransform", KeyboardArea(create))
                .Set("canvasGroup", create.gameObject.Add<CanvasGroup>())
                .Set("deckChoicePrefab", deckPrefab).Set("playerPrefab", playerPrefab).Set("nativePicker", Object.FindObjectOfType<NativePicker>());
            // The slider's event is created before wiring, since Wire needs an event instance. The
            // call passes a fixed false.
            create.Child<CustomSlider>("playerToggle").onStateChanged = new BoolEvent();
            create.Get<CustomSlider>("playerToggle").onStateChanged.Wire(create, "TogglePlayers", false);
            Messages(create, "messageController");

            // On the game screen, the Android back button opens the settings instead of leaving
            // the game.
            var game = AddScreen<InGameScreen>(ui, "inGameScreen", "OpenGameSettings");
            // The cup fills fast and settles before the fill time is up.
            game.Set("curve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.8f, 1), new Keyframe(1, 1)));
            Buttons(game, "OpenGameSettings");
            // The opening clip's animation event slides the spawned cards in.
            game.OnShow += () => typeof(InGameScreen).GetMethod("AnimateInCards", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, null);
            var historyPrefab = Prefab("HistoryItem", typeof(Image), typeof(Button), typeof(HistoryListItem));
            var historyItem = historyPrefab.GetComponent<HistoryListItem>().Set("image", historyPrefab.GetComponent<Image>()).Set("rectTransform", historyPrefab.transform);
            historyPrefab.GetComponent<Button>().onClick.Wire(historyItem, "ShowCardAgain");
            game.Set("historyItemPrefab", historyPrefab);
            // The history strip sits on the screen's bottom edge, its icons and the kings-left note in one container.
            var bottom = UI("bottom", game);
            // Screen.height is read once at build time, e.g. 1920 puts the strip at local y -960,
            // and it does not follow later resolution changes.
            bottom.transform.localPosition = new Vector3(0, -Screen.height / 2f, 0);
            var strip = UI("historyContainer", bottom);
            var history = UI("historyScrollRect", strip, typeof(ScrollRect)).GetComponent<ScrollRect>();
            history.content = (RectTransform)UI("content", history, typeof(LayoutElement)).transform;
            var kingsLeft = UI("historyKingsRemainingLabel", strip, typeof(TextMeshProUGUI));
            ((RectTransform)history.transform).sizeDelta = new Vector2(1000, 75);
            // The strip, its scroll, its layout element, the kings-left label and the item content
            // are all passed to the screen, so it can size and fade the strip as a unit.
            game.Set("historyContainer", strip.transform).Set("historyScrollRect", history).Set("historyLayoutElement", history.content.GetComponent<LayoutElement>())
                .Set("historyKingsRemainingLabel", kingsLeft.GetComponent<TextMeshProUGUI>()).Set("historyKingsRemainingRect", kingsLeft.transform)
                .Set("historyItemContainer", history.content).Set("historyScrollRectTransform", history.transform)
                .Set("historyScrollCanvasGroup", history.gameObject.Add<CanvasGroup>());
            CardUI gameCard = CardView(game, "card");
            // The rule layout holds the card's name and rule; the king layout its own title.
            var rule = UI("ruleContainer", gameCard);
            // The two layouts are siblings under the card face; the king layout's title label is
            // filled with fixed text below.
            gameCard.Set("ruleContainer", rule).Set("kingContainer", UI("kingContainer", gameCard))
                .Set("nameLabel", UI("nameLabel", rule, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>())
                .Set("ruleLabel", UI("ruleLabel", rule, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            Label(gameCard.Get<GameObject>("kingContainer"), "title", "King");
            // The game reacts to a tap on the card container through OnCardContainerPressed, not
            // through the menu's handler.
            CardContainer(game, "cardContainer", gameCard).GetComponent<Button>().onClick.Wire(game, "OnCardContainerPressed");

            // No back action is passed, so the modal gets no Android back button helper.
            var settings = AddScreen<GameSettingsModal>(ui, "gameSettingsModal");
            settings.Set("usedKing", new Color(0.9f, 0.75f, 0.2f)).Set("playerItemPrefab", playerPrefab)
                .Set("kingPrefab", Prefab("King", typeof(Image)));
            Buttons(settings, "ReturnToGame", "AddPlayer");
            settings.Child<RectTransform>("playerDropdownButton").gameObject.Add<Button>().onClick.Wire(settings, "ToggleShowPlayers");
            // The exit button and the cancel button call the same toggle, with true to show the
            // prompt and false to hide it.
            Btn(settings, "exitGameButton", settings, "ToggleExitGameContainer", true);
            var exit = UI("exitGameContainer", settings);
            Label(exit, "question", "Exit game?");
            settings.Set("exitGameContainer", exit).Set("keyboardRectTransform", KeyboardArea(settings));
            // ExitGame's button sits inside the exit prompt but calls the modal.
            Buttons(exit, settings, "ExitGame");
            Btn(exit.transform, "cancelButton", settings, "ToggleExitGameContainer", false);
            // The king scroll is created by Child, then given a content child read back with Get.
            settings.Child<ScrollRect>("kingScroll").content = (RectTransform)UI("content", settings.Get<ScrollRect>("kingScroll")).transform;
            // Each slider's event is created before it is wired, as on the create screen.
            settings.Child<CustomSlider>("showHistorySlider").onStateChanged = new BoolEvent();
            settings.Get<CustomSlider>("showHistorySlider").onStateChanged.Wire(settings, "ToggleHistory");
            settings.Child<CustomSlider>("sfxSlider").onStateChanged = new BoolEvent();
            settings.Get<CustomSlider>("sfxSlider").onStateChanged.Wire(settings, "ToggleSFX");
            Messages(settings, "messageController");
        }

        /// <summary>A player row: selecting its name field activates it (ActivateInputField), ending the edit goes
        /// through OnNameChangeComplete; a delete button.</summary>
        private static GameObject PlayerItemPrefab()
        {
            // The row's CanvasGroup and PlayerListItem sit on the root, and the item receives its
            // own transform.
            var prefab = Prefab("PlayerListItem", typeof(CanvasGroup), typeof(PlayerListItem));
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(900, 120);
            var item = prefab.GetComponent<PlayerListItem>().Set("rectTransform", prefab.transform);
            var input = UI("playerNameInput", prefab, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            input.textComponent = UI("text", input, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            input.onSelect.Wire(item, "ActivateInputField");
            input.onEndEdit.Wire(item, "OnNameChangeComplete");
            item.Set("playerNameInput", input);
            // The delete button sits on the row and calls the row's DeleteItem.
            Buttons(prefab, item, "DeleteItem");
            return prefab;
        }

        /// <summary>Buttons under the owner, named after the methods they call on the target (the owner by default).</summary>
        private static void Buttons(Component owner, params string[] methods) => Buttons(owner.gameObject, owner, methods);

        private static void Buttons(GameObject parent, Component target, params string[] methods)
        {
            // The method name doubles as the child name, e.g. "StartGame" makes a StartGame button
            // calling target.StartGame.
            foreach (string m in methods) Btn(parent.transform, m, target, m);
        }

        /// <summary>Where the soft keyboard covers the screen: the bottom edge, no height while no keyboard shows.</summary>
        private static RectTransform KeyboardArea(Component screen)
        {
            var area = (RectTransform)UI("keyboardArea", screen).transform;
            area.localPosition = new Vector3(0, -Screen.height / 2f, 0);
            // The area spans the full screen width with no height; with a 1080-wide screen it is
            // 1080 x 0 at the bottom edge.
            area.sizeDelta = new Vector2(Screen.width, 0);
            return area;
        }

    }
}

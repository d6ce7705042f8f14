using System.Collections.Generic;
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
            var regular = ScriptableObject.CreateInstance<TMP_FontAsset>();
            regular.name = "Regular";
            var bold = ScriptableObject.CreateInstance<TMP_FontAsset>();
            bold.name = "Bold";
            GameObject playerPrefab = PlayerItemPrefab();

            var deckPrefab = Prefab("DeckListItem", typeof(CanvasGroup), typeof(Button), typeof(DeckListItem));
            ((RectTransform)deckPrefab.transform).sizeDelta = new Vector2(900, 100);
            var deckItem = deckPrefab.GetComponent<DeckListItem>().Set("defaultFont", regular).Set("boldFont", bold);
            deckPrefab.GetComponent<Button>().onClick.Wire(deckItem, "SetCurrentItem");
            var iap = UI("iapButton", deckPrefab, typeof(IAPButton)).GetComponent<IAPButton>();
            deckItem.Set("iapButton", iap);
            iap.GetComponent<Button>().onClick.Wire(deckItem, "HandleInitiatePurchase");
            iap.onPurchaseComplete.Wire(deckItem, "HandlePurchaseComplete");
            iap.onPurchaseFailed.Wire(deckItem, "HandlePurchaseFailed");

            var create = AddScreen<CreateGameScreen>(ui, "createGameScreen", "ReturnToMainMenu");
            create.Set("canvasGroup", create.gameObject.Add<CanvasGroup>())
                .Set("deckChoicePrefab", deckPrefab).Set("playerPrefab", playerPrefab).Set("nativePicker", Find<NativePicker>());
            create.Child<CustomSlider>("playerToggle").onStateChanged = new BoolEvent();
            create.Get<CustomSlider>("playerToggle").onStateChanged.Wire(create, "TogglePlayers", false);
            Messages(create, "messageController");

            var game = AddScreen<InGameScreen>(ui, "inGameScreen", "OpenGameSettings");
            game.Set("curve", AnimationCurve.Linear(0, 0, 1, 1));
            var historyPrefab = Prefab("HistoryItem", typeof(Image), typeof(HistoryListItem));
            historyPrefab.GetComponent<HistoryListItem>().Set("image", historyPrefab.GetComponent<Image>()).Set("rectTransform", historyPrefab.transform);
            game.Set("historyItemPrefab", historyPrefab);
            var history = game.Child<ScrollRect>("historyScrollRect");
            history.content = (RectTransform)UI("content", history).transform;
            ((RectTransform)history.transform).sizeDelta = new Vector2(1000, 75);
            game.Set("historyItemContainer", history.content).Set("historyScrollRectTransform", history.transform)
                .Set("historyScrollCanvasGroup", history.gameObject.Add<CanvasGroup>());
            CardUI gameCard = CardView(game, "card", interactable: true);
            CardContainer(game, "cardContainer", gameCard);

            var settings = Modal<GameSettingsModal>(ui, "gameSettingsModal");
            settings.Set("usedKing", new Color(0.9f, 0.75f, 0.2f)).Set("playerItemPrefab", playerPrefab)
                .Set("kingPrefab", Prefab("King", typeof(Image)));
            settings.Child<ScrollRect>("kingScroll").content = (RectTransform)UI("content", settings.Get<ScrollRect>("kingScroll")).transform;
            settings.Child<CustomSlider>("showHistorySlider").onStateChanged = new BoolEvent();
            settings.Get<CustomSlider>("showHistorySlider").onStateChanged.Wire(settings, "ToggleHistory");
            settings.Child<CustomSlider>("sfxSlider").onStateChanged = new BoolEvent();
            settings.Get<CustomSlider>("sfxSlider").onStateChanged.Wire(settings, "ToggleSFX");
            Messages(settings, "messageController");
        }

        /// <summary>A player row: its name field ends editing through OnNameChangeComplete.</summary>
        private static GameObject PlayerItemPrefab()
        {
            var prefab = Prefab("PlayerListItem", typeof(CanvasGroup), typeof(PlayerListItem));
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(900, 120);
            var item = prefab.GetComponent<PlayerListItem>().Set("rectTransform", prefab.transform);
            var input = UI("playerNameInput", prefab, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            input.textComponent = UI("text", input, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            input.onEndEdit.Wire(item, "OnNameChangeComplete");
            item.Set("playerNameInput", input);
            return prefab;
        }

        /// <summary>A modal under the canvas, inactive until opened.</summary>
        private static T Modal<T>(UIManager ui, string field) where T : MivoNor.UI.UIScreen
        {
            var go = UI(typeof(T).Name, ui, typeof(T));
            ((RectTransform)go.transform).sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
            go.SetActive(false);
            ui.Set(field, go.GetComponent<T>());
            return go.GetComponent<T>();
        }

        private static T Find<T>() where T : Component
        {
            foreach (GameObject root in Host.AllRoots())
                if (root.GetComponent<T>() != null) return root.GetComponent<T>();
            return null;
        }
    }
}

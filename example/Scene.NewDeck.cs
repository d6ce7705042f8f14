using MivoNor.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    public static partial class GameScene
    {
        /// <summary>The new-deck modal: redeem a share code (typed or pasted), or go to the builder.</summary>
        private static void BuildNewDeckModal(UIManager ui)
        {
            var modal = AddScreen<NewDeckModal>(ui, "newDeckModal", "ReturnToMyDecks");
            modal.GetComponent<Animator>().controller = new AnimatorController().Layer("Base").Layer("ShareCodeField")
                .AddState("NewDeck_SharecodeFieldSelectedComplete", "TrigAccepted");
            modal.Set("screenAnimator", modal.GetComponent<Animator>());
            Buttons(modal, "ReturnToMyDecks");

            // Title and Build deck: hidden when a code is accepted, not interactable while one is checked.
            var content = UI("staticContent", modal, typeof(CanvasGroup));
            modal.Set("staticContent", content.GetComponent<CanvasGroup>())
                 .Set("shareCodeTitle", UI("shareCodeTitle", content, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            var build = UI("buildDeckButton", content, typeof(Button)).GetComponent<Button>();
            build.onClick.Wire(modal, "BuildDeck");
            modal.Set("buildDeckButton", build);

            // The code field (its own animator layer): one letter box a character, the caret, Paste.
            var code = UI("shareCodeField", modal, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            code.characterLimit = 6;
            code.onValueChanged.Wire(modal, "OnTextInput");
            code.onSelect.Wire(modal, "OnCodeSelect");
            code.onDeselect.Wire(modal, "OnCodeDeselect");
            modal.Set("shareCodeField", code).Set("textLabels", Labels(code.gameObject, "letter", 6))
                 .Set("shareCodeCaret", UI("shareCodeCaret", code, typeof(Image)));
            var paste = Btn(code, "pasteButton", modal, "PasteClipboard").gameObject.Add<HoldOrTapButton>();
            Label(paste, "label", "Paste");
            modal.Set("pasteButton", paste).Set("successMessage", UI("successMessage", code));

            // The name-clash popup slides in from below its hidden place.
            var popup = UI("conflictPopup", modal, typeof(CanvasGroup), typeof(SlidingPanel));
            var rect = (RectTransform)popup.transform;
            rect.sizeDelta = new Vector2(1000, 700);
            rect.anchoredPosition = new Vector2(0, popup.GetComponent<SlidingPanel>().hiddenY = -30 - 700);
            modal.Set("conflictPopup", rect)
                 .Set("conflictMessage", UI("conflictMessage", popup, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            Buttons(popup, modal, "ReplaceDeck", "RenameDeck", "CancelShare");

            // The inspector's sharing test buttons (call SharingTests.GetDeck / UploadDeck), as set in the editor.
            Root("SharingTests", typeof(SharingTests)).GetComponent<SharingTests>()
                .Set("getShareId", "1234AB").Set("deckName", "Test Deck").Set("cards", new System.Collections.Generic.List<string> { "abc1", "chill2" });
        }

        /// <summary>The host's clipping of a panel that slides out of the screen: seen and tappable only
        /// while above its hidden place.</summary>
        private sealed class SlidingPanel : MonoBehaviour
        {
            public float hiddenY;

            private void LateUpdate()
            {
                var group = GetComponent<CanvasGroup>();
                group.interactable = ((RectTransform)transform).anchoredPosition.y > hiddenY + 1;
                group.alpha = group.interactable ? 1 : 0;
            }
        }
    }
}

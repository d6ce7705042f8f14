using TMPro;
using UnityEngine;
using static Example.SceneBuilder;

namespace Example
{
    public static partial class GameScene
    {
        /// <summary>The new-deck modal: redeem a share code or go to the builder.</summary>
        private static void BuildNewDeckModal(UIManager ui)
        {
            var modal = Modal<NewDeckModal>(ui, "newDeckModal");
            modal.GetComponent<Animator>().controller = new AnimatorController().Layer("Base").Layer("ShareCodeField")
                .AddState("NewDeck_SharecodeFieldSelectedComplete", "TrigAccepted");
            modal.Set("screenAnimator", modal.GetComponent<Animator>());
            var code = modal.Child<TMP_InputField>("shareCodeField");
            code.characterLimit = 6;
            code.onValueChanged.Wire(modal, "OnTextInput");
            code.onSelect.Wire(modal, "OnCodeSelect");
            code.onDeselect.Wire(modal, "OnCodeDeselect");
            modal.Set("textLabels", Labels(modal.gameObject, "letter", 6));
        }
    }
}

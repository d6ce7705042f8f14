/*
 * Runs the new-deck modal, where the user either starts an empty deck or redeems a share code. The
 * code is typed into an input field whose characters OnTextInput mirrors into one label each, and
 * filling every label or pasting a full code triggers RedeemShareCode, which checks connectivity
 * and fetches the deck through a promise. A fetched deck whose name already exists is held in
 * conflictDeck and offered through the conflict popup (replace, rename or cancel); otherwise the
 * deck is added and CR_WaitAndExit plays the accepted animation before opening My Decks.
 * animatorCoroutine holds the pending animation coroutine, and staticContent.interactable doubles
 * as a busy flag.
 */
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using MivoNor.UI;
using MivoNor.Utils;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using BralaLor.Serverless;
using DG.Tweening;
using UnityEngine.EventSystems;

public class NewDeckModal : UIModal
{
	[Header("References")]
	[SerializeField] Animator screenAnimator;
	[SerializeField] CanvasGroup staticContent;
	[SerializeField] Button buildDeckButton;

    [Space(10)]
    [SerializeField] TextMeshProUGUI shareCodeTitle;
    [SerializeField] TMP_InputField shareCodeField;
	[SerializeField] List<TextMeshProUGUI> textLabels;
	[SerializeField] GameObject shareCodeCaret;
	[SerializeField] HoldOrTapButton pasteButton;

    [Space(10)]
    [SerializeField] GameObject successMessage;

    [SerializeField] RectTransform conflictPopup;
	[SerializeField] TextMeshProUGUI conflictMessage;

	/// <summary>
	/// Set while the conflict popup waits for a choice; RedeemShareCode does not start while it is
	/// non-null.
	/// </summary>
	private Deck conflictDeck;

    [Header("Settings")]
    [SerializeField] string defaultShareCodeTitle = "Enter Share Code";
    [SerializeField] string loadingShareCodeTitle = "Checking Code...";
    [SerializeField] float successWaitTime = 1f;

	/// <summary>
	/// Last animation or deselect coroutine started; most starts stop the previous one first so two
	/// do not drive the animator at once.
	/// </summary>
	private Coroutine animatorCoroutine;

	protected override void OnEnable()
	{
		base.OnEnable();

		conflictDeck = null;

		staticContent.gameObject.SetActive(true);
		staticContent.interactable = true;

		buildDeckButton.interactable = true;
		UpdatePasteButton();

		successMessage.SetActive(false);

		shareCodeTitle.text = defaultShareCodeTitle;

		shareCodeField.text = string.Empty;
		for (var i = 0; i < textLabels.Count; i++)
		{
			textLabels[i].text = string.Empty;
		}

		// The caret starts on the first character slot.
		shareCodeCaret.transform.SetParent(textLabels[0].transform, worldPositionStays: false);
		shareCodeCaret.SetActive(false);
	}

    /// <summary>
    /// The clipboard may have changed while the app was in the background, so the paste button is
    /// re-evaluated on return.
    /// </summary>
    protected void OnApplicationFocus(bool isFocused)
    {
        if (isFocused)
        {
            UpdatePasteButton();
        }
    }

    public void ReturnToMyDecks()
	{
        AudioController.Instance.ButtonTap();
		CloseSelf();
		UIManager.Instance.MyDecksScreen.OpenSelf();
	}

	public void BuildDeck()
	{
		AudioController.Instance.ButtonTap();

		CloseSelf();
		UIManager.Instance.DeckBuildingScreen.Load(null);
	}

	public void RedeemShareCode()
	{
		shareCodeField.DeactivateInputField();

        // Returns while a lookup or its result animation is running, or while a name conflict is
        // unresolved.
        if (!staticContent.interactable/*means animating*/ || conflictDeck != null)
		{
			return;
		}

        shareCodeTitle.text = loadingShareCodeTitle;
        staticContent.interactable = false;

		StartCoroutine(CR_RedeemShareCode());
	}

    private IEnumerator CR_RedeemShareCode()
    {
		if (InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
		{
			// The code is uppercased before lookup, matching the uppercase labels shown.
			SharingManager.Instance.FunctionSet.GetDeck(shareCodeField.text.ToUpper())
				.Then(deck =>
				{
                    // Exact, case-sensitive name match; the deck is not added yet, and the popup
                    // slides to y -30 to ask what to do.
                    if (CardManager.Instance.CustomDecks.Any(c => c.Name == deck.Name))
                    {
                        conflictDeck = deck;
                        conflictMessage.text = $"Woah there!\nLooks like you're adding a new deck named \"{deck.Name}\", but you already have a deck with that name.";

						conflictPopup.DOAnchorPosY(-30, 0.5f);
						return;
                    }

					// A true result selects the cards-removed message; the deck is added only when
					// it still has cards.
					var validDeck = CardManager.Instance.ValidateDeck(deck);

					if (deck.Cards.Count > 0)
                    {
                        CardManager.Instance.AddCustomDeck(deck);

                        var message = validDeck ? Constants.REDEEMED_DECK_CARDS_REMOVED : Constants.REDEEMED_DECK;

						if (animatorCoroutine != null)
						{
							StopCoroutine(animatorCoroutine);
						}

						animatorCoroutine = StartCoroutine(CR_WaitAndExit(deck, message));
                    }
					else
					{
						// An empty deck is not added, but the modal still exits with the no-cards
						// message.
						if (animatorCoroutine != null)
						{
							StopCoroutine(animatorCoroutine);
						}

						animatorCoroutine = StartCoroutine(CR_WaitAndExit(deck, Constants.REDEEMED_DECK_NO_CARDS));
					}
				}).Catch(ex => {
                    // Any failure of the lookup is reported as deck not found.
                    DebugUtils.LogException(ex);

					if (animatorCoroutine != null)
					{
						StopCoroutine(animatorCoroutine);
					}

					animatorCoroutine = StartCoroutine(CR_ShowError(Constants.DECK_NOT_FOUND));
                });
		}
		else
		{
			// When offline, waits half a second before showing the no-internet message.
			yield return new WaitForSeconds(0.5f);

			if (animatorCoroutine != null)
			{
				StopCoroutine(animatorCoroutine);
			}

			animatorCoroutine = StartCoroutine(CR_ShowError(Constants.NO_INTERNET));
			shareCodeField.interactable = true;
		}
	}

	/// <summary>
	/// Shows the message for successWaitTime, then restores the idle state; the field becomes
	/// interactable again only after the 0.3 s deselect animation.
	/// </summary>
	private IEnumerator CR_ShowError(string message)
	{
		shareCodeTitle.text = message;

		yield return new WaitForSeconds(successWaitTime);

		staticContent.interactable = true;
		buildDeckButton.interactable = true;
		shareCodeField.text = string.Empty;
		shareCodeTitle.text = defaultShareCodeTitle;
		shareCodeCaret.SetActive(false);

		screenAnimator.SetBool("IsSelected", false);

		yield return new WaitForSeconds(0.3f);

		shareCodeField.interactable = true;

		UpdatePasteButton();
	}

	private IEnumerator CR_WaitAndExit(Deck deck, string message)
    {
		staticContent.gameObject.SetActive(false);
		screenAnimator.SetTrigger("TrigAccepted");
		screenAnimator.SetBool("IsSelected", false);

		yield return new WaitForSeconds(successWaitTime);

		// Exits only once the ShareCodeField layer reaches its completed selected state, so the
		// animation finishes before the modal closes.
		yield return new WaitUntil(() => screenAnimator.GetCurrentAnimatorStateInfo(screenAnimator.GetLayerIndex("ShareCodeField")).IsName("NewDeck_SharecodeFieldSelectedComplete"));

        conflictDeck = null;

        CloseSelf();

		shareCodeField.interactable = true;

		UIManager.Instance.MyDecksScreen.OpenToCustom(deck, message);
	}

	/// <summary>
	/// Each label shows the uppercase character at its index or nothing. With 6 labels and the text
	/// "AB", labels 0 and 1 fill and the caret moves to label 2; once the text reaches the label
	/// count the field is closed and redemption starts.
	/// </summary>
	public void OnTextInput()
	{
		for (var i = 0; i < textLabels.Count; i++)
		{
			textLabels[i].text = i < shareCodeField.text.Length ? $"{shareCodeField.text[i]}".ToUpper() : string.Empty;
		}

		if (shareCodeField.text.Length < textLabels.Count)
		{
			shareCodeCaret.SetActive(true);
			shareCodeCaret.transform.SetParent(textLabels[shareCodeField.text.Length].transform, worldPositionStays: false);
		}
		else
		{
			shareCodeCaret.SetActive(false);
            pasteButton.gameObject.SetActive(false);

			shareCodeField.DeactivateInputField();
			RedeemShareCode();
		}
	}

	/// <summary>
	/// Stops any pending coroutine, such as a delayed deselect, so it cannot undo the selected
	/// state.
	/// </summary>
	public void OnCodeSelect()
	{
		if (animatorCoroutine != null)
		{
			StopCoroutine(animatorCoroutine);
		}

		buildDeckButton.interactable = false;

		screenAnimator.SetBool("IsSelected", true);
		shareCodeCaret.SetActive(true);
	}

	public void OnCodeDeselect()
	{
		// Hack: Delay this briefly to make sure other stuff happens first (works in conjunction with the paste button's held-down state)
		animatorCoroutine = StartCoroutine(CR_OnCodeDeselect());
	}

	/// <summary>
	/// The 0.1 s wait lets a paste press register, and while the paste button is held the field
	/// keeps its selected look. A full code also stays selected because redemption takes over.
	/// </summary>
	private IEnumerator CR_OnCodeDeselect()
	{
		yield return new WaitForSeconds(0.1f);

		if (!pasteButton.IsHoldingDown)
		{
			shareCodeCaret.SetActive(false);

			if (shareCodeField.text.Length != shareCodeField.characterLimit)
			{
				screenAnimator.SetBool("IsSelected", false);

				yield return new WaitForSeconds(0.3f);
				buildDeckButton.interactable = true;
			}
		}
	}

	/// <summary>
	/// Looks up the existing deck by the conflicting name and hands it to AddCustomDeck together
	/// with the name and cards; the popup then slides off by its own height.
	/// </summary>
	public void ReplaceDeck()
    {
		var deck = CardManager.Instance.CustomDecks.Find(d => d.Name == conflictDeck.Name);
        CardManager.Instance.AddCustomDeck(conflictDeck.Name, conflictDeck.Cards, deck);

		conflictPopup.DOAnchorPosY(-30 - conflictPopup.rect.height, 0.5f);

		StartCoroutine(CR_WaitAndExit(conflictDeck, Constants.EDITED_DECK));
    }

	public void RenameDeck()
    {
        // The replacement name is generated from the deck count plus one.
        conflictDeck.Name = UIManager.Instance.DeckBuildingScreen.GetNewDeckName(CardManager.Instance.CustomDecks.Count + 1);
		CardManager.Instance.AddCustomDeck(conflictDeck);

		conflictPopup.DOAnchorPosY(-30 - conflictPopup.rect.height, 0.5f);

		StartCoroutine(CR_WaitAndExit(conflictDeck, Constants.EDITED_DECK));
    }

	/// <summary>
	/// Restores the idle state, including the field text and interactability.
	/// </summary>
	public void CancelShare()
    {
		conflictPopup.DOAnchorPosY(-30 - conflictPopup.rect.height, 0.5f);

		screenAnimator.SetBool("IsSelected", false);

		conflictDeck = null;

        shareCodeField.text = string.Empty;
        shareCodeCaret.SetActive(false);

        shareCodeField.interactable = true;
		UpdatePasteButton();

        staticContent.interactable = true;
		buildDeckButton.interactable = true;

		shareCodeTitle.text = defaultShareCodeTitle;
    }

	public void PasteClipboard()
    {
		// All whitespace is removed before use, so "AB C D12" becomes "ABCD12", and the result is
		// cut to characterLimit.
		var clipboardContents = UniPasteBoard.GetClipBoardString();
        clipboardContents = Regex.Replace(clipboardContents, @"\s+", "");

        if (!string.IsNullOrWhiteSpace(clipboardContents))
        {
			// The field is made non-interactable here; CR_ShowError, CancelShare and
			// CR_WaitAndExit are where it is enabled again.
			shareCodeField.interactable = false;

			DebugUtils.Log($"Pasted {clipboardContents} from pasteboard.");

			EventSystem.current.SetSelectedGameObject(shareCodeField.gameObject);
			shareCodeField.text = clipboardContents.Substring(0, Mathf.Min(clipboardContents.Length, shareCodeField.characterLimit));
            if (shareCodeField.text.Length == shareCodeField.characterLimit)
            {
				shareCodeField.DeactivateInputField();
            }
            else
            {
				// A partial code leaves the cursor at the end so typing continues after it.
				shareCodeField.stringPosition = shareCodeField.text.Length;
            }

			// Runs the same handlers as a user selection and keystroke, so the labels update and a
			// full code is redeemed at once.
			OnCodeSelect();
			OnTextInput();
		}
	}

	/// <summary>
	/// The paste button is shown only when the clipboard holds some non-whitespace text.
	/// </summary>
	private void UpdatePasteButton()
    {
		var clipboardContents = UniPasteBoard.GetClipBoardString();
		if (!string.IsNullOrWhiteSpace(clipboardContents))
		{
			clipboardContents = Regex.Replace(clipboardContents, @"\s+", "");
		}

		if (!string.IsNullOrWhiteSpace(clipboardContents))
		{
			pasteButton.gameObject.SetActive(true);
		}
		else
		{
			pasteButton.gameObject.SetActive(false);
		}
	}
}

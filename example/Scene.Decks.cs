/*
 * Builds the deck-related UI under the canvas: the My Decks screen with its store and custom tabs,
 * the share-code panel and delete prompt, the deck builder with its two card scrolls and
 * fullscreen card list, and the new-deck modal. Each piece is created as a child object and handed
 * to its screen through named fields with Set, and button clicks are wired to screen methods by
 * name. The store tab gets one item per database deck, so Db must already be loaded when
 * BuildCanvas reaches this. The small helpers at the end (Label, Btn, Rect, Labels) are shared
 * with the other GameScene files.
 */
using System.Collections.Generic;
using MagneticScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    public static partial class GameScene
    {
        /// <summary>My decks (store and custom tabs), the deck builder and the new-deck modal.</summary>
        private static void BuildDeckScreens(UIManager ui)
        {
            var decks = AddScreen<MyDecksScreen>(ui, "myDecksScreen", "ReturnToMainMenu");
            Messages(decks, "messageController");
            // The store and custom tabs are built the same way: a content child becomes the scroll
            // content, and the container and a new CanvasGroup are passed to the screen.
            var store = decks.Child<ScrollRect>("standardScrollRect");
            store.content = (RectTransform)UI("content", store).transform;
            decks.Set("standardContainer", store.transform).Set("standardCanvasGroup", store.gameObject.Add<CanvasGroup>());
            var custom = decks.Child<ScrollRect>("customScrollRect");
            custom.content = (RectTransform)UI("content", custom).transform;
            decks.Set("customContainer", custom.transform).Set("customCanvasGroup", custom.gameObject.Add<CanvasGroup>());
            ((RectTransform)store.transform).sizeDelta = ((RectTransform)custom.transform).sizeDelta = new Vector2(1080, 1500);
            decks.Set("addCustomDeckLabel", Label(custom, "addCustomDeckLabel", "No custom decks yet. Tap + to build one.").gameObject);
            Btn(decks, "standardTab", decks, "ShowStandard");
            Btn(decks, "customTab", decks, "ShowCustom");
            Btn(decks, "newDeckButton", decks, "CreateNewDeck");
            var delete = UI("deleteDeckContainer", decks);
            // The confirm button is made with a null method, so Btn leaves its onClick unwired
            // here and only the button itself reaches the screen.
            decks.Set("deleteDeckContainer", delete).Set("deleteDeckLabel", Label(delete, "deleteDeckLabel", ""))
                 .Set("confirmDeleteButton", Btn(delete, "confirmDeleteButton", null, null));
            Btn(delete, "cancelButton", decks, "HideDeleteDeckContainer");

            // One row prefab for the custom deck list, with buttons for its own Edit, Delete and
            // Share methods.
            var customItem = Prefab("CustomDeckListItem", typeof(CustomDeckListItem));
            ((RectTransform)customItem.transform).sizeDelta = new Vector2(900, 120);
            var row = customItem.GetComponent<CustomDeckListItem>();
            // Each action name gives both the child name and the method, e.g. "Share" makes
            // shareButton calling row.Share.
            foreach (string action in new[] { "Edit", "Delete", "Share" }) Btn(row, action.ToLower() + "Button", row, action);
            decks.Set("customDeckListItemPrefab", customItem);
            var share = UI("shareCode", decks, typeof(Animator));
            decks.Set("shareCodeAnimator", share.GetComponent<Animator>()).Set("shareCodeContainer", UI("shareCodeContainer", share));
            // Six labels, code0 to code5, go under the container just stored, read back with Get.
            decks.Set("shareCodeLabels", Labels(decks.Get<GameObject>("shareCodeContainer"), "code", 6));
            Btn(share, "closeButton", decks, "HideShareMessage");
            decks.Set("deckTitleLabel", UI("deckTitleLabel", share, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>())
                 .Set("shareCodeStatus", UI("shareCodeStatus", share, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            // CardView creates the card face, and CardContainer then moves it under the container;
            // tapping the container calls HideCard.
            CardContainer(decks, "cardContainer", CardView(decks, "card")).GetComponent<Button>().onClick.Wire(decks, "HideCard");

            // Store items follow Db.Decks order; launch custom decks get none.
            foreach (Deck deck in Db.Decks) StoreItem(store.content, deck);

            BuildDeckBuilder(ui);
            BuildNewDeckModal(ui);
        }

        /// <summary>The builder: the deck scroll (a drop zone) above the card scroll, the header and footer buttons,
        /// the leave prompt and the fullscreen card list.</summary>
        private static void BuildDeckBuilder(UIManager ui)
        {
            // The Android back button and the header back button both call BackButtonClicked.
            var builder = AddScreen<DeckBuildingScreen>(ui, "deckBuildingScreen", "BackButtonClicked");
            Messages(builder, "messageController");
            builder.Set("miniCardUIPrefab", MiniCardPrefab());
            var input = builder.Child<TMP_InputField>("deckNameInput");
            input.textComponent = Label(input, "text", "");
            input.onEndEdit.Wire(builder, "OnDeckNameChangeComplete");
            ((RectTransform)input.transform).anchoredPosition = new Vector2(0, 800);

            // The deck: centred at screen y 1260, 1080 x 400; its content takes drops.
            var deckScroll = builder.Child<ScrollRect>("deckScroll");
            deckScroll.viewport = Rect(UI("viewport", deckScroll), 0, 1080, 400);
            // The content carries a DropZone, so mini cards dragged from the card scroll can be
            // dropped into the deck here.
            deckScroll.content = Rect(UI("content", deckScroll.viewport, typeof(DropZone)), 0, 1080, 400);
            Rect(deckScroll.gameObject, 300, 1080, 400);
            // Created with Child and then given the deck scroll, so it scrolls that list.
            builder.Child<ScrollToItem>("deckScrollToItem").Set("scrollRect", deckScroll);

            // The unlocked cards: 200 x 280 mini cards 220 px apart, the selected one at screen x 540, y 460.
            var cardScroll = builder.Child<MagneticScrollRect>("cardScroll");
            cardScroll.viewport = Rect(UI("viewport", cardScroll), 0, 1080, 300);
            // Added to the mini card width of 200, this spacing gives the 220 px pitch between
            // cards.
            cardScroll.elementSpacing = 20;
            Rect(cardScroll.gameObject, -500, 1080, 300);
            // The selection handler is a MagneticScrollHelper added to the scroll's own object,
            // not the builder.
            cardScroll.onSelectionChange.Wire(cardScroll.gameObject.AddComponent<MagneticScrollHelper>(), "EnableCards");

            // Save passes a fixed false to VerifyDeck. The share button uses Get on the same
            // field, so both buttons end up under the one tick rect Child created.
            Btn(builder.Child<RectTransform>("tickButtonRect"), "saveButton", builder, "VerifyDeck", false);
            Btn(builder.Get<RectTransform>("tickButtonRect"), "shareButton", builder, "ShareDeck");
            Btn(builder.Child<RectTransform>("backButtonRect"), "backButton", builder, "BackButtonClicked");
            Btn(builder.Child<RectTransform>("closeButtonRect"), "closeButton", builder, "OnCloseClicked");
            // The leave prompt belongs to the builder: leave calls ReturnToPrevious, and stay
            // hides the prompt again with ToggleExitBuildingContainer(false).
            var leave = UI("exitBuildingContainer", builder).transform;
            builder.Set("exitBuildingContainer", leave.gameObject);
            Label(leave, "exitLabel", "Leave without saving this deck?");
            Btn(leave, "leaveButton", builder, "ReturnToPrevious");
            Btn(leave, "stayButton", builder, "ToggleExitBuildingContainer", false);

            // The fullscreen card list: five card views in a ring (a circular magnetic scroll), each flicked or scrolled.
            var fullscreen = UI("cardContainer", builder, typeof(CardContainer));
            var scroll = UI("magneticScrollRect", fullscreen, typeof(MagneticScrollRect)).GetComponent<MagneticScrollRect>();
            // A circular layout lets the five views wrap around, so scrolling past the last one
            // shows the first.
            scroll.layoutMode = LayoutMode.Circular;
            scroll.viewport = (RectTransform)UI("viewport", scroll).transform;
            scroll.onSelectionChange.Wire(builder, "HandleScrollSelectionChanged");
            var views = new List<CardUI>();
            var flicks = new List<ScrollOrFlick>();
            for (int i = 0; i < 5; i++)
            {
                var view = UI("card" + i, scroll.viewport, typeof(CardUI), typeof(ScrollOrFlick));
                ((RectTransform)view.transform).sizeDelta = new Vector2(600, 840);
                // Each ScrollOrFlick is given the shared scroll and its own transform, so a flick
                // on one card moves the whole ring.
                view.GetComponent<ScrollOrFlick>().Set("magneticScroll", scroll).Set("rectTransform", view.transform);
                views.Add(view.GetComponent<CardUI>());
                flicks.Add(view.GetComponent<ScrollOrFlick>());
            }
            // Unlike the containers from CardContainer, this one gets the view list and flick
            // handlers and keeps no single cardUI. It also gets no Button, so tapping the
            // background does nothing here.
            var container = fullscreen.GetComponent<CardContainer>().Set("scrollableList", true).Set("cardUIList", views).Set("cardScrollOrFlick", flicks)
                .Set("magneticScrollRect", scroll).Set("fadeBackground", true)
                .Set("background", UI("background", fullscreen, typeof(Image)).GetComponent<Image>());
            fullscreen.SetActive(false);
            // The builder's card field points at the first ring view.
            builder.Set("cardContainer", container).Set("card", views[0]);
            var footer = builder.Child<RectTransform>("footerRect");
            Btn(footer, "addButton", builder, "AddToDeck");
            // Previous and next go to the container rather than the builder, stepping the
            // fullscreen ring.
            Btn(footer, "previousButton", container, "PrevCardClicked");
            Btn(footer, "nextButton", container, "NextCardClicked");
        }

        /// <summary>A store card for one database deck: cover, lock, preview cards, Play and Buy (with its price).</summary>
        private static void StoreItem(RectTransform content, Deck deck)
        {
            // The deck name goes into the object name so several items under one content stay
            // distinct.
            var go = UI("DeckStoreItem " + deck.Name, content, typeof(DeckStoreItem));
            // Db.Store has an entry for every deck in Db.Decks. Passing a launch custom deck would
            // throw KeyNotFoundException.
            var item = go.GetComponent<DeckStoreItem>().Set("deck", deck)
                .Set("title", Db.Store[deck].title).Set("description", Db.Store[deck].description);
            item.Set("deckLock", Label(go, "deckLock", "Locked").gameObject);
            var previews = new List<CardUI>();
            // Always three preview views, however many preview cards the deck lists. Each view is
            // a button on itself that calls its own Pressed.
            for (int i = 0; i < 3; i++)
            {
                var card = UI("preview" + i, go, typeof(CardUI)).GetComponent<CardUI>();
                Btn(card, null, card, "Pressed");
                previews.Add(card);
            }
            item.Set("cards", previews);
            var buy = UI("purchaseButton", go, typeof(IAPButton)).GetComponent<IAPButton>();
            // The product id comes straight from the deck's iapID, so a deck whose JSON lacks one
            // gets a null id.
            buy.productId = deck.iapID;
            // The click, success and failure events all go to the item, the same three handlers
            // the game setup's deck rows use.
            buy.GetComponent<Button>().onClick.Wire(item, "HandleInitiatePurchase");
            buy.onPurchaseComplete.Wire(item, "HandlePurchaseComplete");
            buy.onPurchaseFailed.Wire(item, "HandlePurchaseFailed");
            // The cost label starts empty; the item receives it to fill in.
            item.Set("purchaseButton", buy.GetComponent<Button>()).Set("costLabel", Label(buy, "costLabel", ""));
            var play = Btn(go, "playButton", item, "PlayDeck");
            Label(play, "label", "Play");
            item.Set("playButton", play);
        }

        /// <summary>The small card of the builder's lists: tap takes a copy out, drag adds it to the deck.</summary>
        private static GameObject MiniCardPrefab()
        {
            // Made once as a prefab and passed to the builder, which creates its list cards from
            // it.
            var prefab = Prefab("MiniCard", typeof(CardUI), typeof(DeckBuildingCard), typeof(Draggable), typeof(Button));
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(200, 280);
            var count = UI("countContainer", prefab);
            // The count badge starts hidden.
            count.SetActive(false);
            var card = prefab.GetComponent<DeckBuildingCard>().Set("cardUI", prefab.GetComponent<CardUI>()).Set("button", prefab.GetComponent<Button>())
                .Set("countContainer", count.transform).Set("countLabel", Label(count, "countLabel", ""));
            // The Draggable gets the DeckBuildingCard on the same object, so a drag can add that
            // card to the deck.
            prefab.GetComponent<Draggable>().Set("deckBuilding", card);
            prefab.GetComponent<Button>().onClick.Wire(card, "OnPressed");
            // One tap calls both the builder card's OnPressed and the card face's Pressed.
            prefab.GetComponent<Button>().onClick.Wire(prefab.GetComponent<CardUI>(), "Pressed");
            return prefab;
        }

        private static List<TextMeshProUGUI> Labels(GameObject parent, string name, int count)
        {
            var labels = new List<TextMeshProUGUI>();
            // Names run name0 to name(count-1); a count of 0 returns an empty list.
            for (int i = 0; i < count; i++) labels.Add(Label(parent, name + i, ""));
            return labels;
        }

        private static TextMeshProUGUI Label(Component parent, string name, string text)
        {
            var label = UI(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        private static TextMeshProUGUI Label(GameObject parent, string name, string text) => Label(parent.transform, name, text);

        /// <summary>A button (on the parent itself when name is null) wired to target.method, with fixed arguments if given.</summary>
        private static Button Btn(Component parent, string name, Object target, string method, params object[] args)
        {
            // With a null name the Button goes on the parent itself, and a null method leaves it
            // unwired. Any extra args become fixed arguments of the call.
            var button = (name == null ? parent.gameObject : UI(name, parent)).Add<Button>();
            if (method != null) button.onClick.Wire(target, method, args);
            return button;
        }

        /// <summary>
        /// This overload forwards no arguments, so callers that need fixed arguments pass a
        /// transform instead.
        /// </summary>
        private static Button Btn(GameObject parent, string name, Object target, string method) => Btn(parent.transform, name, target, method);

        /// <summary>Places a UI object at local y (x 0, centred on its parent) with the given size.</summary>
        private static RectTransform Rect(GameObject go, float y, float width, float height)
        {
            var rect = (RectTransform)go.transform;
            // Only position and size change. x is always 0, and anchors and pivot stay as UI made
            // them.
            rect.anchoredPosition = new Vector2(0, y);
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }
    }
}

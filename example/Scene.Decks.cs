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
            var store = decks.Child<ScrollRect>("standardScrollRect");
            store.content = (RectTransform)UI("content", store).transform;
            decks.Set("standardContainer", store.transform).Set("standardCanvasGroup", store.gameObject.Add<CanvasGroup>());
            var custom = decks.Child<ScrollRect>("customScrollRect");
            custom.content = (RectTransform)UI("content", custom).transform;
            decks.Set("customContainer", custom.transform).Set("customCanvasGroup", custom.gameObject.Add<CanvasGroup>());
            ((RectTransform)store.transform).sizeDelta = ((RectTransform)custom.transform).sizeDelta = new Vector2(1080, 1500);

            var customItem = Prefab("CustomDeckListItem", typeof(CustomDeckListItem));
            ((RectTransform)customItem.transform).sizeDelta = new Vector2(900, 120);
            decks.Set("customDeckListItemPrefab", customItem);
            var share = UI("shareCode", decks, typeof(Animator));
            decks.Set("shareCodeAnimator", share.GetComponent<Animator>()).Set("shareCodeContainer", UI("shareCodeContainer", share));
            decks.Set("shareCodeLabels", Labels(decks.Get<GameObject>("shareCodeContainer"), "code", 6));
            decks.Set("deckTitleLabel", UI("deckTitleLabel", share, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>())
                 .Set("shareCodeStatus", UI("shareCodeStatus", share, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            CardUI previewCard = CardView(decks, "card", interactable: true);
            CardContainer(decks, "cardContainer", previewCard);

            foreach (Deck deck in Db.Decks) StoreItem(store.content, deck);

            var builder = AddScreen<DeckBuildingScreen>(ui, "deckBuildingScreen", "BackButtonClicked");
            Messages(builder, "messageController");
            builder.Set("miniCardUIPrefab", MiniCardPrefab());
            var deckScroll = builder.Child<ScrollRect>("deckScroll");
            deckScroll.content = (RectTransform)UI("content", deckScroll, typeof(DropZone)).transform;
            builder.Child<ScrollToItem>("deckScrollToItem").Set("scrollRect", deckScroll);
            var cardScroll = builder.Child<MagneticScrollRect>("cardScroll");
            cardScroll.viewport = (RectTransform)UI("viewport", cardScroll).transform;
            var input = builder.Child<TMP_InputField>("deckNameInput");
            input.onEndEdit.Wire(builder, "OnDeckNameChangeComplete");

            // The fullscreen card list: five card views in a magnetic scroll, each flicked or scrolled.
            var fullscreen = UI("cardContainer", builder, typeof(CardContainer));
            var scroll = UI("magneticScrollRect", fullscreen, typeof(MagneticScrollRect)).GetComponent<MagneticScrollRect>();
            scroll.viewport = (RectTransform)UI("viewport", scroll).transform;
            scroll.onSelectionChange.Wire(builder, "HandleScrollSelectionChanged");
            var views = new List<CardUI>();
            var flicks = new List<ScrollOrFlick>();
            for (int i = 0; i < 5; i++)
            {
                var view = UI("card" + i, scroll.viewport, typeof(CardUI), typeof(ScrollOrFlick));
                ((RectTransform)view.transform).sizeDelta = new Vector2(600, 840);
                view.GetComponent<ScrollOrFlick>().Set("magneticScroll", scroll).Set("rectTransform", view.transform);
                views.Add(view.GetComponent<CardUI>());
                flicks.Add(view.GetComponent<ScrollOrFlick>());
            }
            fullscreen.GetComponent<CardContainer>().Set("scrollableList", true).Set("cardUIList", views).Set("cardScrollOrFlick", flicks)
                .Set("magneticScrollRect", scroll).Set("fadeBackground", true)
                .Set("background", UI("background", fullscreen, typeof(Image)).GetComponent<Image>());
            fullscreen.SetActive(false);
            builder.Set("cardContainer", fullscreen.GetComponent<CardContainer>()).Set("card", views[0]);

            BuildNewDeckModal(ui);
        }

        /// <summary>A store card for one database deck, with its preview cards, Play and Buy.</summary>
        private static void StoreItem(RectTransform content, Deck deck)
        {
            var go = UI("DeckStoreItem " + deck.Name, content, typeof(DeckStoreItem));
            var item = go.GetComponent<DeckStoreItem>().Set("deck", deck)
                .Set("title", Db.Store[deck].title).Set("description", Db.Store[deck].description);
            var previews = new List<CardUI>();
            for (int i = 0; i < 3; i++)
            {
                var card = UI("preview" + i, go, typeof(CardUI)).GetComponent<CardUI>();
                previews.Add(card);
            }
            item.Set("cards", previews);
            var buy = UI("purchaseButton", go, typeof(IAPButton)).GetComponent<IAPButton>();
            buy.productId = deck.iapID;
            buy.GetComponent<Button>().onClick.Wire(item, "HandleInitiatePurchase");
            buy.onPurchaseComplete.Wire(item, "HandlePurchaseComplete");
            buy.onPurchaseFailed.Wire(item, "HandlePurchaseFailed");
            item.Set("purchaseButton", buy.GetComponent<Button>());
            var play = UI("playButton", go, typeof(Button)).GetComponent<Button>();
            play.onClick.Wire(item, "PlayDeck");
            item.Set("playButton", play);
        }

        /// <summary>The small card of the builder's lists: tap takes a copy out, drag adds it to the deck.</summary>
        private static GameObject MiniCardPrefab()
        {
            var prefab = Prefab("MiniCard", typeof(CardUI), typeof(DeckBuildingCard), typeof(Draggable), typeof(Button));
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(200, 280);
            var card = prefab.GetComponent<DeckBuildingCard>().Set("cardUI", prefab.GetComponent<CardUI>()).Set("button", prefab.GetComponent<Button>());
            prefab.GetComponent<Draggable>().Set("deckBuilding", card);
            prefab.GetComponent<Button>().onClick.Wire(card, "OnPressed");
            prefab.GetComponent<Button>().onClick.Wire(prefab.GetComponent<CardUI>(), "Pressed");
            return prefab;
        }

        private static List<TextMeshProUGUI> Labels(GameObject parent, string name, int count)
        {
            var labels = new List<TextMeshProUGUI>();
            for (int i = 0; i < count; i++) labels.Add(UI(name + i, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            return labels;
        }
    }
}

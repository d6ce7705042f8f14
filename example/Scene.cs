/*
 * Builds the whole game scene in code. SceneOptions picks the data folder and the sharing backend.
 * Build loads the card database first, then inside Host.LoadScene creates the manager roots, the
 * physics table and the UI canvas, and finally passes every root to FillTree. The order matters.
 * Managers and store items read Db. BuildCanvas looks up Camera.main and, through the game
 * screens, the NativePicker, and BuildManagers creates both. The last group of helpers makes
 * screens, card views, card containers and message banners and hands each to its owner through a
 * named field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaLor.Serverless;
using MivoNor.UI;
using MivoNor.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    /// <summary>
    /// Either field may be left null.
    /// </summary>
    public sealed class SceneOptions
    {
        /// <summary>The deck-sharing database (the FirebaseServer stand-in); null serves the stub decks.</summary>
        public string DatabaseUrl;
        /// <summary>Where saves and settings live (Application.persistentDataPath).</summary>
        public string DataPath;
    }

    /// <summary>
    /// The game's scene, built in code as Unity would load it from the scene file: the managers,
    /// the table with its card prefab, and the UI canvas with every screen and modal (inactive but
    /// the menu). Settings and shared references are set here; the rest is filled by SceneBuilder.
    /// </summary>
    public static partial class GameScene
    {
        /// <summary>
        /// Set once per Build, before the scene callback runs, so every builder below can read it.
        /// </summary>
        public static Database Db { get; private set; }
        public static UIManager UI => UIManager.Instance;

        public static void Build(SceneOptions options)
        {
            // A null DataPath leaves persistentDataPath as it was.
            if (options.DataPath != null) Application.persistentDataPath = options.DataPath;
            Db = Database.Load();
            Host.LoadScene(() =>
            {
                BuildManagers(options);
                BuildTable();
                BuildCanvas();
                // Runs after all three builders, so it sees every root they made.
                foreach (GameObject root in Host.AllRoots()) FillTree(root);
            });
        }

        private static GameObject Root(string name, params Type[] components) => new GameObject(name, components);

        private static void BuildManagers(SceneOptions options)
        {
            Root("Core", typeof(Core)).GetComponent<Core>().Set("debugLevel", DebugLevel.All);
            Root("SaveMetaData", typeof(SaveMetaData));
            var cards = Root("CardManager", typeof(CardManager)).GetComponent<CardManager>();
            // The deck lists are copied into new List objects, so changes made through CardManager
            // do not touch Db.Decks or Db.LaunchCustomDecks.
            cards.Set("kingCard", Db.King).Set("reverseCard", Db.Reverse)
                 .Set("databaseDecks", new List<Deck>(Db.Decks)).Set("launchCustomDecks", new List<Deck>(Db.LaunchCustomDecks));
            // The default rules use the first database deck, so a Database.json with no decks
            // throws ArgumentOutOfRangeException here.
            Root("GameManager", typeof(GameManager)).GetComponent<GameManager>().Set("defaultRules",
                new RuleSet { IsUsingPlayers = false, PlayerList = new List<string>(), Deck = Db.Decks[0], RuleCount = 40, KingCount = 4 });
            Root("AudioController", typeof(AudioController));
            var haptics = Root("HapticManager", typeof(HapticManager));
            haptics.GetComponent<HapticManager>().Set("device", haptics.AddComponent<HapticDevice>());
            Root("CodelessIAP", typeof(CodelessIAPHelper));

            var sharing = Root("SharingManager", typeof(SharingManager));
            // With no url, the stub set and its utilities are used. Otherwise the networked set is
            // given the url.
            IFunctionSet set;
            if (options.DatabaseUrl != null) set = sharing.AddComponent<FirebaseFunctionSet>().Set("databaseUrl", options.DatabaseUrl);
            else
            {
                var stub = sharing.AddComponent<StubFunctionSet>();
                stub.Set("utils", sharing.AddComponent<StubUtilities>());
                set = stub;
            }
            sharing.GetComponent<SharingManager>().Set("functionSet", set);
            // A null url becomes an empty string rather than null.
            Root("InternetReachabilityVerifier", typeof(InternetReachabilityVerifier)).GetComponent<InternetReachabilityVerifier>()
                .Set("customMethodURL", options.DatabaseUrl ?? "");
            Root("TouchKitManager", typeof(TouchKitManager));
            Root("NativePicker", typeof(NativePicker));
            Root("EventSystem", typeof(EventSystem));
            var cam = Root("Main Camera", typeof(Camera));
            // The tag lets Camera.main find this camera when BuildCanvas runs.
            cam.tag = "MainCamera";
            // At z -10 the camera looks at the table at z 0, with the background behind it at z 5.
            cam.transform.position = new Vector3(0, 0, -10);
        }

        /// <summary>The table the cards are spawned on, and its card prefab.</summary>
        private static void BuildTable()
        {
            // The card prefab is a created asset, not a scene root, so the spawner clones it
            // rather than using it directly.
            var cardPrefab = Host.CreateAsset("Card", typeof(SpriteRenderer), typeof(CardInteraction), typeof(BoxCollider2D), typeof(Rigidbody2D));
            cardPrefab.GetComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.7f);
            cardPrefab.GetComponent<BoxCollider2D>().isTrigger = true;
            // The kinematic body and trigger collider keep cards from being pushed by physics.
            // They still report overlaps with the walls.
            cardPrefab.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            cardPrefab.GetComponent<Rigidbody2D>().drag = 3f;

            var table = Root("Table");
            var cards = new GameObject("Cards");
            cards.transform.SetParent(table.transform);
            var background = new GameObject("Background", typeof(SpriteRenderer));
            background.transform.SetParent(table.transform);
            background.transform.position = new Vector3(0, 0, 5);
            var cup = new GameObject("Cup");
            cup.transform.SetParent(table.transform);
            // Each wall is 0.6 thick. Top and bottom span y 5.0 to 5.6 and -5.6 to -5.0; left and
            // right span x -3.4 to -2.8 and 2.8 to 3.4. That leaves a playing area of about 5.6 x
            // 10 around the origin.
            foreach (var (name, pos, size) in new[] { ("Top", new Vector2(0, 5.3f), new Vector2(6, 0.6f)), ("Bottom", new Vector2(0, -5.3f), new Vector2(6, 0.6f)),
                ("Left", new Vector2(-3.1f, 0), new Vector2(0.6f, 10)), ("Right", new Vector2(3.1f, 0), new Vector2(0.6f, 10)) })
            {
                var wall = new GameObject(name + " Wall", typeof(BoxCollider2D), typeof(Wall));
                wall.transform.SetParent(table.transform);
                wall.transform.position = pos;
                wall.GetComponent<BoxCollider2D>().size = size;
            }

            // The spawner gets the prefab, the Cards parent, the background renderer and spawn
            // settings centred on the origin, inside the walls above.
            Root("CardSpawner", typeof(CardSpawner)).GetComponent<CardSpawner>()
                .Set("cardPrefab", cardPrefab).Set("spawnParent", cards.transform).Set("table", table)
                .Set("gameBackgroundImage", background.GetComponent<SpriteRenderer>())
                .Set("spawnAround", Vector3.zero).Set("spawnRadius", 1.6f).Set("radiusVariance", 0.35f).Set("muddleAmount", 0.25f);
            Root("MouseControl", typeof(MouseControlUI)).GetComponent<MouseControlUI>().Set("cupTransform", cup.transform);
        }

        private static void BuildCanvas()
        {
            // The null parent is cast to Component to pick the overload. It makes the canvas a
            // scene root.
            var canvas = UI("UIManager", (Component)null, typeof(Canvas), typeof(CanvasScaler), typeof(ScreenManager), typeof(UIManager));
            // Camera.main exists here only because BuildManagers ran first.
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
            var ui = canvas.GetComponent<UIManager>();

            // The menu is the only screen left active and has no back action.
            MenuScreen menu = AddScreen<MenuScreen>(ui, "menuScreen", null);
            menu.GetComponent<Animator>().controller = new AnimatorController().Layer("Base").Layer("Card").AddState("MenuScreen_CardOpen", "CardIsOpen", true);
            menu.Set("shakeDetectionThreshold", 2.5f);
            CardContainer(menu, "cardContainer", CardView(menu, "card")).GetComponent<Button>().onClick.Wire(menu, "CardContainerTapped");
            // The menu is also the ScreenManager's initial screen.
            canvas.GetComponent<ScreenManager>().Set("initialScreen", menu);

            AddScreen<AboutScreen>(ui, "aboutScreen", "ReturnToMainMenu");
            AddScreen<ExtrasScreen>(ui, "extrasScreen", "ReturnToMainMenu");
            var howTo = AddScreen<HowToPlayScreen>(ui, "howToPlayScreen", "ReturnToMainMenu");
            // The page scroll gets a viewport, and each page is a full-width text object 1200
            // tall, in the order listed.
            var pages = howTo.Child<MagneticScrollView.MagneticScrollRect>("magneticScrollRect");
            var viewport = UI("viewport", pages);
            pages.Set("viewport", (RectTransform)viewport.transform);
            var listItems = new List<RectTransform>();
            foreach (string page in new[] { "Draw a card", "Follow its rule", "Kings fill the cup", "The last king" })
            {
                var p = UI(page, viewport, typeof(TextMeshProUGUI));
                p.GetComponent<TextMeshProUGUI>().text = page;
                ((RectTransform)p.transform).sizeDelta = new Vector2(Screen.width, 1200);
                listItems.Add((RectTransform)p.transform);
            }
            howTo.Set("listItems", listItems);

            // The deck screens are built before the game screens, and both come after the menu.
            BuildDeckScreens(ui);
            BuildGameScreens(ui);

            var finalKing = AddScreen<FinalKingScreen>(ui, "finalKingScreen", "ReturnToMainMenu");
            Buttons(finalKing, "PlayAgain", "ReturnToMainMenu");
            // The continue button is passed to the screen as a GameObject, not a Button.
            finalKing.Set("continueButton", Btn(finalKing, "continueButton", finalKing, "ContinuePlaying").gameObject);
            Buttons(AddScreen<FinalCardScreen>(ui, "finalCardScreen", "ReturnToMainMenu"), "PlayAgain", "ReturnToMainMenu");
        }

        /// <summary>A screen or modal under the canvas, inactive unless it is the first one, with its back button action if any.</summary>
        private static T AddScreen<T>(UIManager ui, string field, string backAction = null) where T : UIScreen
        {
            // The object is named after the screen type, and the UIManager field name comes from
            // the caller.
            var go = UI(typeof(T).Name, ui, typeof(T));
            ((RectTransform)go.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            if (backAction != null) BackButton(go.GetComponent<T>(), backAction);
            // Every screen except MenuScreen starts inactive.
            if (typeof(T) != typeof(MenuScreen)) go.SetActive(false);
            ui.Set(field, go.GetComponent<T>());
            return go.GetComponent<T>();
        }

        /// <summary>The Android back button (AndroidBackButtonHelper) runs the screen's action.</summary>
        private static void BackButton(UIScreen screen, string action)
        {
            // Each screen gets its own event, so one back action never reaches another screen.
            var onBack = new UnityEngine.Events.UnityEvent();
            onBack.Wire(screen, action);
            screen.gameObject.AddComponent<AndroidBackButtonHelper>().Set("onBackPressed", onBack);
        }

        /// <summary>A shown card face (CardUI) stored in the owner's field: a tap presses it, and a drag, picking it by its
        /// collider, can flick it away.</summary>
        private static CardUI CardView(Component owner, string field)
        {
            var go = UI(field, owner, typeof(CardUI));
            ((RectTransform)go.transform).sizeDelta = new Vector2(600, 840);
            // The collider matches the 600 x 840 rect, so a drag can pick the card by its
            // collider.
            go.AddComponent<CardUIInteractable>().Set("interactable", true);
            go.AddComponent<BoxCollider2D>().size = new Vector2(600, 840);
            var card = go.GetComponent<CardUI>();
            // A null name puts the Button on the card face itself, calling its Pressed.
            Btn(card, null, card, "Pressed");
            owner.Set(field, card);
            return card;
        }

        /// <summary>The container that slides a card in and out over the whole screen, holding the card view.</summary>
        private static CardContainer CardContainer(Component owner, string field, CardUI card)
        {
            var go = UI(field, owner, typeof(CardContainer));
            ((RectTransform)go.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            // The container starts hidden.
            go.SetActive(false);
            // With worldPositionStays false, the card keeps its local size and position under the
            // container.
            card.transform.SetParent(go.transform, false);
            // The cardUI field takes the CardUIInteractable that CardView adds. A CardUI made some
            // other way would give it none.
            var container = go.GetComponent<CardContainer>().Set("cardUI", card.GetComponent<CardUIInteractable>())
                .Set("fadeBackground", true).Set("background", UI("background", go, typeof(Image)).GetComponent<Image>());
            // The Button is left unwired here; callers wire its onClick to their own handler.
            go.AddComponent<Button>();
            owner.Set(field, container);
            return container;
        }

        /// <summary>A message banner (MessageController) stored in the owner's field.</summary>
        private static MessageController Messages(Component owner, string field)
        {
            var go = UI(field, owner, typeof(Animator), typeof(MessageController));
            // The banner's Animator sits on the same object and is passed to it, along with the
            // red and purple message colours.
            var m = go.GetComponent<MessageController>().Set("animator", go.GetComponent<Animator>())
                .Set("redMessageColour", new Color(0.8f, 0.2f, 0.2f)).Set("purpleMessageColour", new Color(0.5f, 0.3f, 0.7f));
            owner.Set(field, m);
            return m;
        }
    }
}

/*
 * Exercises the utility library inside a simulated Unity host: each test builds objects as a scene
 * would, through Host.LoadScene and the SceneBuilder helpers, then steps or runs frames and
 * asserts on component state. The constructor resets the host, kills every DOTween tween and
 * points persistentDataPath at a fresh temporary folder; Dispose deletes that folder and detaches
 * the log listener. Every line the host prints lands in log, so tests can assert on warnings or on
 * the absence of exceptions. A few tests start the whole game through Game to check library parts
 * where they are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using MivoNor.Localization;
using MivoNor.UI;
using MivoNor.UI.Utils;
using MivoNor.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Example.SceneBuilder;

namespace Tests
{
    /// <summary>The utility library: each component placed on objects as a scene would, then run frames.</summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// Every host output line written during this test, in order; tests search it for warnings
        /// and for lines starting with exception.
        /// </summary>
        private readonly List<string> log = new List<string>();

        public LibraryTests()
        {
            Host.Reset();
            DOTween.KillAll();
            // The GUID makes the folder unique to this instance, and xUnit creates a new instance
            // for each test, so saved choices such as the language never leak between tests.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "cardgame-lib-" + Guid.NewGuid().ToString("N"));
            // Host.Output is a static event, so the handler added here must be removed in Dispose
            // or later tests would keep writing into this list.
            Host.Output += log.Add;
        }

        public void Dispose()
        {
            Host.Output -= log.Add;
            if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
        }

        /// <summary>
        /// Creates a UI object named name under parent, or at the root when parent is null, and
        /// returns the component T added to it.
        /// </summary>
        private static T Put<T>(string name, Component parent = null) where T : Component => UI(name, parent).Add<T>();
        /// <summary>
        /// Builds a sized RectTransform at anchored position (0, y); only the scroll test uses it,
        /// to lay out a viewport, its content and items.
        /// </summary>
        private static RectTransform Rect(string name, Component parent, float w, float h, float y = 0)
        {
            var r = (RectTransform)UI(name, parent).transform;
            r.sizeDelta = new Vector2(w, h);
            r.anchoredPosition = new Vector2(0, y);
            return r;
        }

        /// <summary>
        /// Rounds to three decimals so float sizes can be compared with double literals, for
        /// example 607.49997 against 607.5.
        /// </summary>
        private static double R(float f) => Math.Round(f, 3);

        /// <summary>
        /// Has no behaviour of its own and exists only to run coroutines on.
        /// </summary>
        private class Driver : MonoBehaviour { }

        // ---- 18. Localization ----

        [Fact]
        public void LocalizationAnswersInTheKeptLanguageAndRelabelsEnabledLocalizers()
        {
            TextLocalizer title = null, hidden = null;
            Host.LoadScene(() =>
            {
                Put<LocalizationManager>("Localization");
                title = Put<TextLocalizer>("Title");
                title.key = "MobileAct_0025";
                title.textCase = TextCase.Upper;
                hidden = Put<TextLocalizer>("Hidden");
                hidden.key = "MobileAct_0025";
            });
            var loc = LocalizationManager.Instance;
            // The upper-case localizer and the plain one show the same text in two cases, and an
            // unknown key gives an empty string.
            Assert.Equal(("LOADING", "Loading", ""), (title.text, hidden.text, loc.GetText("Nope")));
            // The hidden localizer is disabled before the language changes, so it keeps its
            // English text: only enabled localizers are relabelled.
            hidden.gameObject.SetActive(false);
            loc.ChangeLanguageTo(LocalizationManager.Language.fr);
            Assert.Equal(("CHARGEMENT", "Loading"), (title.text, hidden.text));
            title.SetText("MobileAct_0027", TextCase.Lower);
            Assert.Equal("soir", title.text);
            // An unknown key blanks the label and logs the warning checked below.
            title.SetText("Nope");
            Assert.Equal("", title.text);
            Assert.Contains("warning TextLocalizer: Empty string for key: Nope", log);

            // The choice is kept: the next start answers in French.
            Host.Reset();
            // Host.Reset does not clear persistentDataPath, so the new manager reads back the
            // French choice saved above.
            Host.LoadScene(() => Put<LocalizationManager>("Localization"));
            Assert.Equal(LocalizationManager.Language.fr, LocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("matin", LocalizationManager.Instance.GetText("MobileAct_0026"));
            LocalizationManager.Instance.ChangeLanguageTo(LocalizationManager.Language.jp);
            // The jp language maps to the ja-JP culture.
            Assert.Equal("ja-JP", LocalizationManager.Instance.CurrentCulture.Name);
        }

        [Fact]
        public void TimeFieldsWrapWhenSteppedAndClampWhenTyped()
        {
            TimeField ampm = null, hour = null, minute = null, military = null;
            TimeField Field(string name, TimeField.Type type) { var f = Put<TimeField>(name); f.type = type; return f; }
            Host.LoadScene(() =>
            {
                Put<LocalizationManager>("Localization");
                ampm = Field("AmPm", TimeField.Type.AmPm);
                hour = Field("Hour", TimeField.Type.Hour);
                minute = Field("Minute", TimeField.Type.Minute);
                military = Field("Military", TimeField.Type.MilitaryHour);
            });
            // One frame lets the fields initialise, so the AM/PM field reads AM and the hour reads
            // 00.
            Host.Step();
            Assert.Equal(("AM", "00"), (ampm.text, hour.text));
            ampm.Increment();
            Assert.Equal(("PM", 1), (ampm.text, ampm.CurrentNumber));
            // A second increment wraps the AM/PM field from PM back to AM, as the assertion two
            // lines down shows.
            ampm.Increment();
            // 25 is out of range and the hour shows 12.
            hour.SetValue(25);
            Assert.Equal(("AM", "12"), (ampm.text, hour.text));
            // Stepping wraps at both ends: the hour goes up from 12 to 00 and back down to 12, and
            // the military hour goes down from 00 to 23.
            hour.Increment();
            Assert.Equal("00", hour.text);
            hour.Decrement();
            military.Decrement();
            foreach (string value in new[] { "61", "0", "x" }) minute.SetValue(value);
            Assert.Equal(("12", "23", "01", 1), (hour.text, military.text, minute.text, minute.CurrentNumber));
            // Typed text is only checked when editing ends: 75 is clamped to 59, -3 to 00, 7 is
            // padded to 07, and letters fall back to 00.
            foreach (var (typed, shown) in new[] { ("75", "59"), ("-3", "00"), ("7", "07"), ("abc", "00") })
            {
                minute.text = typed;
                minute.onEndEdit.Invoke(typed);
                Assert.Equal(shown, minute.text);
            }
            ampm.SetValue(1); // not validated: digits
            Assert.Equal("01", ampm.text);
        }

        [Fact]
        public void LaddaButtonShowsLoadingWithItsFillAndBlocksItsButtonMeanwhile()
        {
            LaddaButton ladda = null;
            Host.LoadScene(() =>
            {
                Put<LocalizationManager>("Localization");
                // startOnClick is set before the scene starts, so a tap on the button itself
                // begins loading.
                ladda = Put<LaddaButton>("Buy").Set("startOnClick", true);
                Put<Button>("button", ladda);
                FillTree(ladda.gameObject);
            });
            Host.Step();
            var (button, fill, animator) = (ladda.Button, ladda.Get<Image>("loadingBackground"), ladda.GetComponent<Animator>());
            int started = 0, ended = 0;
            ladda.onStarted.AddListener(_ => started++);
            ladda.onEnded.AddListener(_ => ended++);
            // After its first frame the ladda is not interactable and its animator reports
            // loading; making it interactable enables the button and clears the IsLoading flag.
            Assert.Equal((false, true), (button.interactable, animator.GetBool("IsLoading")));
            ladda.interactable = true;
            Assert.Equal((true, false), (button.interactable, animator.GetBool("IsLoading")));

            Assert.True(button.Tap());
            // The tap starts loading: the label reads Loading, the button is blocked, the fill is
            // still hidden and onStarted has fired once.
            Assert.Equal(("Loading", false, false, 1), (ladda.text, button.interactable, fill.enabled, started));
            // Partial progress shows the fill at 0.4 while loading continues, and started stays at
            // 1, so progress does not count as a new start.
            ladda.SetLoading(0.4f);
            Host.Step();
            Assert.Equal((true, 0.4f, 1, true), (fill.enabled, fill.fillAmount, started, animator.GetBool("IsLoading")));
            // Progress 1 ends loading: the label reads Done, the button is usable again, the fill
            // hides and onEnded fires once.
            ladda.SetLoading(1);
            Assert.Equal(("Done", true, false, 1), (ladda.text, button.interactable, fill.enabled, ended));
        }

        // ---- 19. UI helpers ----

        [Fact]
        public void PanelFlowShowsOnePanelAndKeepsItsHistory()
        {
            PanelFlow flow = null;
            CanvasGroup[] p = null;
            Host.LoadScene(() =>
            {
                flow = Put<PanelFlow>("Flow");
                // Four CanvasGroups, A to D, under the flow become its panels list, with A opened
                // at start.
                p = "ABCD".Select(c => Put<CanvasGroup>(c.ToString(), flow)).ToArray();
                flow.Set("panels", p).openAtStart = p[0];
            });
            int changes = 0;
            flow.OnPanelChanged += () => changes++;
            // State is the names of the active panels, a space, then the history; for example "D
            // ABD" means only D is shown and the history holds A, B, D.
            string State() => string.Concat(p.Where(x => x.gameObject.activeSelf).Select(x => x.name)) + " "
                + string.Concat(flow.Get<List<CanvasGroup>>("panelHistory").Select(x => x.name));
            Host.Step();
            Assert.Equal(("A ", 0), (State(), flow.CurrentPanelIndex));
            flow.GoToNextPanel();
            flow.GoToPanel(p[3]);
            // Going to the panel already shown still pushes it, so the history reads ABD; the
            // previous step below then pops that D and leaves D shown.
            flow.GoToPanel(p[3]);
            Assert.Equal(("D ABD", 3), (State(), flow.CurrentPanelIndex));
            flow.GoToNextPanel(); // the last panel has no next
            flow.GoToPreviousPanel();
            Assert.Equal("D AB", State());
            flow.GoBackToPanel(p[2]); // not in the history
            // Going back to B shows B and trims the history to what came before it, which here is
            // A.
            flow.GoBackToPanel(p[1]);
            Assert.Equal("B A", State());
            flow.ResetToFirstPanel();
            flow.GoToPreviousPanel(); // no history
            // The count shows that OnPanelChanged fired seven times over the whole sequence above.
            Assert.Equal(("A ", 7), (State(), changes));

            // Opened at a later panel, the first one is closed too.
            Host.LoadScene(() =>
            {
                flow = Put<PanelFlow>("Flow2");
                p = "EFG".Select(c => Put<CanvasGroup>(c.ToString(), flow)).ToArray();
                flow.Set("panels", p).openAtStart = p[2];
            });
            Host.Step();
            // Opened at G, the flow shows only G, starts with an empty history and reports index
            // 2.
            Assert.Equal(("G ", 2), (State(), flow.CurrentPanelIndex));
        }

        [Fact]
        public void RadioTogglesKeepExactlyOneOnAmongTheirParentsToggles()
        {
            RadioToggle[] t = null;
            Host.LoadScene(() =>
            {
                var group = UI("Group", (Component)null);
                // All three toggles start off; after one frame the group turns the first one on so
                // that one is always on.
                t = new[] { UI("A", group), UI("B", group), UI("C", group) }.Select(g => g.Add<RadioToggle>().Set("m_IsOn", false)).ToArray();
            });
            Host.Step();
            bool[] On() => t.Select(x => x.isOn).ToArray();
            Assert.Equal(new[] { true, false, false }, On());
            t[2].isOn = true;
            Assert.Equal(new[] { false, false, true }, On());
            // Turning off the only toggle that is on is refused, so C stays on.
            t[2].isOn = false;
            Assert.Equal(new[] { false, false, true }, On());
        }

        [Fact]
        public void CanvasGroupFaderFadesOverTimeAndTellsWhenDone()
        {
            CanvasGroupFader fader = null;
            Host.LoadScene(() => fader = Put<CanvasGroupFader>("Panel"));
            Host.Step();
            var group = fader.GetComponent<CanvasGroup>();
            int ins = 0, outs = 0;
            fader.OnFadeIn += () => ins++;
            fader.OnFadeOut += () => outs++;
            // The group is already fully visible, so this FadeIn does nothing and ins stays 0.
            fader.FadeIn(); // already at its target
            fader.FadeOut();
            // FadeOut makes the group non-interactable immediately, before the alpha starts to
            // drop.
            Assert.False(group.interactable);
            Host.Step(6);
            Assert.InRange(group.alpha, 0.3f, 0.7f);
            Host.Run(0.2f);
            // The fade out has finished at alpha 0 and fired OnFadeOut once.
            Assert.Equal((0f, 0, 1), (group.alpha, ins, outs));
            fader.FadeInOverDuration(1);
            Host.Run(0.5f);
            // During a timed fade in the group is interactable already, while the alpha is still
            // about halfway.
            Assert.True(group.interactable);
            Assert.InRange(group.alpha, 0.4f, 0.6f);
            fader.FadeOut(); // stops the fade in
            Host.Run(0.5f);
            // The interrupted fade in never fires OnFadeIn; only the second fade out is counted.
            Assert.Equal((0f, 0, 2), (group.alpha, ins, outs));
            // A zero duration sets the alpha at once and leaves the group interactable.
            fader.FadeTo(0.5f, 0);
            Assert.Equal((0.5f, true), (group.alpha, group.interactable));
            fader.FadeOut();
            Host.Step(3);
            fader.gameObject.SetActive(false); // the fade cut short ends at its target
            fader.gameObject.SetActive(true);
            Assert.Equal(0f, group.alpha);
            fader.FadeIn();
            // After the fade that was cut short, a later FadeIn still runs to 1.
            Host.Run(0.5f);
            Assert.Equal(1f, group.alpha);
        }

        [Fact]
        public void CanvasScalerAndLetterboxFitTheAspect()
        {
            CanvasAspectScaler design = null, own = null;
            UIManager ui = null;
            Host.LoadScene(() =>
            {
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
                // The scaler brings its Canvas, and the Canvas its RectTransform.
                design = new GameObject("Design", typeof(CanvasAspectScaler)).GetComponent<CanvasAspectScaler>().Set("designSize", new Vector2(1080, 1080));
                own = Put<CanvasAspectScaler>("Own");
                ((RectTransform)own.transform).sizeDelta = new Vector2(1000, 1000);
                // The letterbox helpers below are placed under this object, and their sizes are
                // derived from its size.
                ui = Put<UIManager>("UIManager");
            });
            // Screen 1080 x 1920: the height stays, the width follows the screen's aspect.
            Vector2 Size(Component c) => ((RectTransform)c.transform).sizeDelta;
            // On the 1080 x 1920 screen the height is kept and the width scaled by 1080/1920: 1080
            // × 1080 / 1920 = 607.5 for the design scaler and 1000 × 1080 / 1920 = 562.5 for the
            // one with its own size.
            Assert.Equal((607.5, 562.5, 1000.0), (R(Size(design).x), R(Size(own).x), R(Size(own).y)));
            UnityEngine.Object.Destroy(Camera.main);
            Host.Step();
            // With no main camera, rescaling keeps the last width and logs the warning checked
            // below.
            design.ScaleRect();
            Assert.Equal(607.5, R(Size(design).x));
            Assert.Contains("warning [CanvasAspectScaler]::No main camera found!", log);

            // A tall screen is letterboxed to the narrowest portrait aspect (9:16); a square one keeps its height.
            UILetterboxHelper Letterbox(float w, float h)
            {
                ((RectTransform)ui.transform).sizeDelta = new Vector2(w, h);
                // A new helper is added on each call, so it reads the size that was just set.
                var helper = Put<UILetterboxHelper>("Letterbox", ui);
                Host.Step();
                return helper;
            }
            var tall = Letterbox(1080, 2400);
            // The 1080 x 2400 screen is narrower than 9:16, so the height becomes 1080 × 16 / 9 =
            // 1920 and the vertical ratio 1920 / 2400 = 0.8.
            Assert.Equal((1920.0, 1.0, 0.8), (R(Size(tall).y), R(tall.ScreenSizeRatio.x), R(tall.ScreenSizeRatio.y)));
            var square = Letterbox(1000, 1000);
            Assert.Equal((1000.0, 0.667, 1.0), (R(Size(square).y), R(square.ScreenSizeRatio.x), R(square.ScreenSizeRatio.y)));
        }

        [Fact]
        public void LoadingButtonStretchyFieldAndBackButtonHelpers()
        {
            LoadingButton send = null;
            StretchyInputField note = null;
            AndroidBackButtonHelper plain = null, onScreen = null;
            UIScreen screen = null;
            Host.LoadScene(() =>
            {
                send = Put<LoadingButton>("Send");
                note = Put<StretchyInputField>("Note");
                plain = Put<AndroidBackButtonHelper>("Plain");
                screen = Put<UIScreen>("Screen");
                onScreen = screen.gameObject.AddComponent<AndroidBackButtonHelper>();
                // The screen manager opens Screen as its first screen, which is why back presses
                // on that screen are ignored until it has finished opening.
                Put<ScreenManager>("Screens").Set("initialScreen", screen);
                foreach (Component c in new Component[] { send, plain, onScreen }) FillTree(c.gameObject);
            });
            // The first frame's press comes while the screen is still opening.
            int a = 0, b = 0;
            plain.Get<UnityEvent>("onBackPressed").AddListener(() => a++);
            onScreen.Get<UnityEvent>("onBackPressed").AddListener(() => b++);
            void Back() { Input.PressKey(KeyCode.Escape); Host.Step(); }
            Back();
            // The first press reaches only the plain helper; the screen's helper ignores it, and
            // by the end of that frame the screen is open.
            Assert.Equal((1, 0, UIScreen.AnimState.Open), (a, b, screen.State));
            Back();
            Assert.Equal((2, 1), (a, b));

            GameObject label = send.Get<GameObject>("labelContainer"), spinner = send.Get<GameObject>("loadingContainer");
            send.SetLoading(true);
            // While loading, the button is blocked and its label container is swapped for the
            // loading container; turning loading off reverses all three.
            Assert.Equal((false, false, true), (send.interactable, label.activeSelf, spinner.activeSelf));
            send.SetLoading(false);
            Assert.Equal((true, true, false), (send.interactable, label.activeSelf, spinner.activeSelf));

            note.text = "a longer note";
            // Two frames let the stretchy field resize to its new text, which must keep the text
            // and log no exception.
            Host.Step(2);
            Assert.Equal("a longer note", note.text);
            Assert.DoesNotContain(log, l => l.StartsWith("exception"));
        }

        [Fact]
        public void ScrollingTheDeckBuildersCardsEnablesTheirButtonsAgain()
        {
            using var game = new Game();
            game.Run("call MenuScreen.OpenMyDecks");
            game.Run("call MyDecksScreen.CreateNewDeck");
            game.Run("call NewDeckModal.BuildDeck");
            var builder = UIManager.Instance.DeckBuildingScreen;
            var buttons = builder.Get<List<Button>>("buttonsToToggle");
            builder.ToggleCardButtonEnabled(false); // as a drag does
            // Scrolling the deck builder's cards turns their buttons back on after a drag turned
            // them off; the NotEmpty check keeps the All check from passing on an empty list.
            game.Run("call DeckBuildingScreen.cardScroll.ScrollForward");
            Assert.NotEmpty(buttons);
            Assert.All(buttons, b => Assert.True(b.enabled));
        }

        // ---- 20. Utilities ----

        [Serializable]
        public class Sample
        {
            public string Name;
            public List<int> Scores;
        }

        /// <summary>
        /// The server codes 10, 20 and 99 differ from the enum's own values 0, 1 and 2, so the
        /// conversions below must go through the attributes.
        /// </summary>
        public enum Tier { [ServerEnum(10)] Free, [ServerEnum(20)] Paid, [ServerEnum(99)] Gold }

        [Fact]
        public void AveragesSerializationAndServerEnums()
        {
            var average = new RunningAverage(2, 2);
            // Seeded with 2 and 2, adding 5 gives (2 × 2 + 5) / 3 = 3 over 3 values.
            average.AddValue(5);
            Assert.Equal((3f, 3f), (average.Average, average.N));

            // The ampersand and angle brackets test escaping on each round trip: binary, XML, and
            // the string extension.
            var sample = new Sample { Name = "Ann & <Bo>", Scores = new List<int> { 3, 1 } };
            string xml = SerializationHelper.SerializeToXml(sample);
            foreach (Sample back in new[] { SerializationHelper.DeSerialize<Sample>(SerializationHelper.Serialize(sample)),
                SerializationHelper.XmlDeSerialize<Sample>(xml), xml.DeserializeToObject<Sample>() })
                Assert.Equal("Ann & <Bo> 3,1", back.Name + " " + string.Join(",", back.Scores));
            // A null object serialises to an empty string.
            Assert.Equal("", SerializationHelper.SerializeToXml<Sample>(null));

            Assert.Equal(20, Tier.Paid.ToServer());
            Assert.Equal(Tier.Gold, (Tier)99.FromServer<Tier>());
            // Code 7 has no matching attribute and converts to Free.
            Assert.Equal(Tier.Free, (Tier)7.FromServer<Tier>());
        }

        [Fact]
        public void TransformAndScrollUtilities()
        {
            var root = new GameObject("Root") { tag = "Card" };
            GameObject Child(string name, GameObject parent, string tag)
            {
                var go = new GameObject(name) { tag = tag };
                go.transform.SetParent(parent.transform);
                return go;
            }
            // The tree is Root(Card) → A(Card) → B(Deck) → C(Card), plus Root → D(Untagged).
            var b = Child("B", Child("A", root, "Card"), "Deck");
            Child("C", b, "Card");
            Child("D", root, "Untagged");
            string Names(List<Transform> found) => string.Concat(found.Select(t => t.name));
            // The root itself is included, and the search goes on through B, whose tag does not
            // match, to reach C.
            Assert.Equal("RootAC", Names(root.transform.FindChildrenByTag("Card")));
            // With false the root is left out, and both tags are matched, giving A, B and C.
            Assert.Equal("ABC", Names(root.transform.FindChildrenByTag(false, "Card", "Deck")));
            Assert.Equal("", Names(root.transform.FindChildrenByTag()));
            // No tags or a null transform give an empty list rather than an exception.
            Assert.Equal("", Names(((Transform)null).FindChildrenByTag("Card")));

            // The curve time is the time of the last key; an empty curve gives 0.
            Assert.Equal(2.5f, new AnimationCurve(new Keyframe(0, 0), new Keyframe(2.5f, 1)).GetCurveTime());
            Assert.Equal(0f, new AnimationCurve().GetCurveTime());

            // A 3000 px list in a 1000 px viewport: the top item scrolls to 1, the bottom one to 0.
            var scroll = Put<ScrollRect>("Scroll");
            scroll.viewport = Rect("Viewport", scroll, 400, 1000);
            scroll.content = Rect("Content", scroll.viewport, 400, 3000);
            float Center(float y) => UnityUtils.CenterOnItem(Rect("Item", scroll.content, 400, 200, y), scroll, false);
            // The top item gives 1 and the bottom item, at -2800 with height 200, gives 0.
            Assert.Equal((1f, 0f), (Center(0), Center(-2800)));
            Assert.Equal(0.49, Center(-1500), 3);
        }

        [Fact]
        public void TexturesRotateFlipAndScaleOnTheirPixels()
        {
            // 3 x 2 pixels numbered from the bottom left: rows [0 1 2] and [3 4 5].
            Texture2D Tex()
            {
                var t = new Texture2D(3, 2);
                t.SetPixels32(Enumerable.Range(0, 6).Select(i => new Color32((byte)i, 0, 0, 255)).ToArray());
                return t;
            }
            string Pixels(Texture2D t) => $"{t.width}x{t.height} " + string.Join(",", t.GetPixels32().Select(c => c.r));
            // Rotating by 90 and by -270 gives the same result, as do 180 and -180, and 360 leaves
            // the pixels unchanged.
            foreach (var (degrees, rotated) in new[] { (90, "2x3 3,0,4,1,5,2"), (180, "3x2 5,4,3,2,1,0"), (-90, "2x3 2,5,1,4,0,3"), (-180, "3x2 5,4,3,2,1,0"), (-270, "2x3 3,0,4,1,5,2"), (360, "3x2 0,1,2,3,4,5") })
            {
                var t = Tex();
                t.RotateTexture(degrees);
                Assert.Equal(rotated, Pixels(t));
            }
            var flipped = Tex();
            flipped.FlipTextureVertically();
            Assert.Equal("3x2 3,4,5,0,1,2", Pixels(flipped));

            var source = Tex();
            // The scaled copy repeats each pixel twice in each direction while the source stays 3
            // x 2.
            Assert.Equal("6x4 0,0,1,1,2,2,0,0,1,1,2,2,3,3,4,4,5,5,3,3,4,4,5,5", Pixels(source.CreateScaledTexture(6, 4)));
            Assert.Equal("3x2 0,1,2,3,4,5", Pixels(source));
            // ScaleTexture resizes in place: at width 6 and the same height, each pixel is
            // repeated twice in its row.
            source.ScaleTexture(6, 2);
            Assert.Equal("6x2 0,0,1,1,2,2,3,3,4,4,5,5", Pixels(source));
        }

        [Fact]
        public void TweenWaitsResumeACoroutineWhenTheTweenGetsThere()
        {
            Driver driver = null;
            Host.LoadScene(() => driver = new GameObject("Box").AddComponent<Driver>());
            var resumed = new Dictionary<string, float>();
            IEnumerator Wait(string name, CustomYieldInstruction wait)
            {
                yield return wait;
                resumed[name] = Time.time;
            }
            // The move waits 0.5 s and then runs for 1 s, so it starts at 0.5, is halfway at 1.0
            // and completes at 1.5; grow lasts 5 s and is still running at 2 s.
            Tween move = driver.transform.DOMove(Vector3.one, 1).SetDelay(0.5f), grow = driver.transform.DOScale(2, 5);
            driver.StartCoroutine(Wait("start", new DOTweenCYInstruction.WaitForStart(move)));
            driver.StartCoroutine(Wait("half", new DOTweenCYInstruction.WaitForPosition(move, 0.5f)));
            driver.StartCoroutine(Wait("done", new DOTweenCYInstruction.WaitForCompletion(move)));
            driver.StartCoroutine(Wait("loop", new DOTweenCYInstruction.WaitForElapsedLoops(move, 1)));
            driver.StartCoroutine(Wait("kill", new DOTweenCYInstruction.WaitForKill(grow)));
            Host.Run(2);
            // The kill wait has not resumed yet because grow has not been killed; the other four
            // resumed in the order they were inserted.
            Assert.Equal(new[] { "start", "half", "done", "loop" }, resumed.Keys);
            Assert.InRange(resumed["start"], 0.5f, 0.54f);
            Assert.InRange(resumed["half"], 1f, 1.04f);
            Assert.InRange(resumed["done"], 1.5f, 1.54f);
            // Killing grow by hand at 2 s resumes the kill wait within the next two frames.
            grow.Kill();
            Host.Step(2);
            Assert.InRange(resumed["kill"], 2f, 2.04f);
        }

        // ---- 21. Motion components ----

        [Fact]
        public void BobMouseLookAndSpinMoveTheirObjects()
        {
            SmoothBob bob = null;
            SmoothMouseLook both = null, onlyX = null, onlyY = null;
            Spin free = null, body = null;
            Host.LoadScene(() =>
            {
                bob = new GameObject("Bob").AddComponent<SmoothBob>();
                bob.transform.position = new Vector3(1, 2, 3);
                bob.amplitude = 0.5f;
                bob.frequency = 2;
                // The Rigidbody on this object is why the mouse look is expected to set
                // freezeRotation.
                both = new GameObject("Both", typeof(Rigidbody)).AddComponent<SmoothMouseLook>();
                onlyX = new GameObject("X").AddComponent<SmoothMouseLook>();
                onlyX.axes = SmoothMouseLook.RotationAxes.X;
                onlyY = new GameObject("Y").AddComponent<SmoothMouseLook>();
                onlyY.axes = SmoothMouseLook.RotationAxes.Y;
                free = new GameObject("Free").AddComponent<Spin>();
                body = new GameObject("Body", typeof(Rigidbody)).AddComponent<Spin>();
                body.rotationsPerSecond = new Vector3(0, 0, 0.25f);
            });
            Input.SetAxis("Mouse X", 1);
            Input.SetAxis("Mouse Y", 5);
            var heights = new List<float>();
            for (int i = 0; i < 200; i++)
            {
                Host.Step();
                heights.Add(bob.transform.position.y - 2);
                Assert.Equal((1f, 3f), (bob.transform.position.x, bob.transform.position.z));
                // The mouse moves only during the first ten frames, and the rotation must then
                // settle and hold.
                if (i == 9) { Input.SetAxis("Mouse X", 0); Input.SetAxis("Mouse Y", 0); }
            }
            // Over 200 frames the bob reaches about ±0.5, its amplitude, while x and z never move.
            Assert.InRange(heights.Min(), -0.5f, -0.45f);
            Assert.InRange(heights.Max(), 0.45f, 0.5f);
            // 10 frames of mouse give 20 degrees on X and 100 on Y, the smoothed Y clamped to 60.
            Quaternion yaw = Quaternion.AngleAxis(20, Vector3.up), pitch = Quaternion.AngleAxis(60, Vector3.left);
            Assert.True(onlyX.transform.localRotation == yaw && onlyY.transform.localRotation == pitch);
            Assert.True(both.transform.localRotation == yaw * pitch && both.GetComponent<Rigidbody>().freezeRotation);
            // 200 frames: 0.1 turns a second gives 120 degrees, 0.25 gives 300.
            Assert.True(free.transform.rotation == Quaternion.Euler(0, 120, 0) && body.transform.rotation == Quaternion.Euler(0, 0, 300));
        }

        [Fact]
        public void MouseControlGrabsTheBodyUnderALongPressOrPanAndThrowsItOnRelease()
        {
            Rigidbody body = null, anchor = null;
            HingeJoint joint = null;
            Host.LoadScene(() =>
            {
                var cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
                cam.transform.position = new Vector3(0, 0, -10);
                new GameObject("TouchKitManager", typeof(TouchKitManager));
                anchor = new GameObject("Anchor").AddComponent<Rigidbody>();
                anchor.isKinematic = true;
                var hand = new GameObject("Hand", typeof(HingeJoint), typeof(MouseControl));
                // The kinematic anchor is the joint's connected body whenever nothing is grabbed.
                hand.GetComponent<MouseControl>().Set("anchor", anchor);
                hand.GetComponent<Rigidbody>().isKinematic = true;
                joint = hand.GetComponent<HingeJoint>();
                // A 3 x 3 card lying on the table, its face at z 0 (192 screen px a unit).
                body = new GameObject("Card", typeof(Rigidbody), typeof(BoxCollider)).GetComponent<Rigidbody>();
                body.position = new Vector3(0, 0, 0.005f);
                body.GetComponent<BoxCollider>().size = new Vector3(3, 3, 0.01f);
            });
            void Finger(TouchPhase phase, float x, float y)
            {
                Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(x, y), phase = phase } };
                Host.Step();
            }
            // A press is a Began touch held for 32 stationary frames, enough to count as a long
            // press.
            void Press(float x, float y) { Finger(TouchPhase.Began, x, y); for (int i = 0; i < 32; i++) Finger(TouchPhase.Stationary, x, y); }
            // Releasing also clears the touches and runs two more frames, so the next gesture
            // starts from no touch.
            void Release(float x, float y) { Finger(TouchPhase.Ended, x, y); Input.touches = new Touch[0]; Host.Step(2); }

            // At (100, 100) there is no card under the finger, so the joint stays on the anchor.
            Press(100, 100); // beside the card
            Assert.Same(anchor, joint.connectedBody);
            Release(100, 100);
            // A fixed collider with no body is neither grabbed by a press nor by a pan.
            var wall = new GameObject("Wall", typeof(BoxCollider)).GetComponent<BoxCollider>();
            wall.transform.position = new Vector3(0, 4, 0.005f);
            wall.size = new Vector3(3, 1, 0.01f);
            // The wall at world y 4 sits at screen y 960 + 4 × 192 = 1728, so the press and the
            // pan both land on a collider that has no body.
            Press(540, 1728);
            Release(540, 1728);
            Finger(TouchPhase.Began, 500, 1728);
            for (int i = 1; i <= 4; i++) Finger(TouchPhase.Moved, 500 + 20 * i, 1728);
            Release(580, 1728);
            Assert.Same(anchor, joint.connectedBody);
            Assert.DoesNotContain(log, l => l.Contains("exception"));
            // Screen (540, 960) is world (0, 0), the centre of the card, so the long press
            // connects the card.
            Press(540, 960);
            Assert.Same(body, joint.connectedBody);
            for (int i = 1; i <= 15; i++) Finger(TouchPhase.Moved, 540 + 10 * i, 960);
            Finger(TouchPhase.Stationary, 690, 960);
            // Fifteen moves of 10 px drag the card 150 px, that is 150 / 192 world units.
            Assert.Equal(150 / 192f, body.position.x, 3);
            Release(690, 960);
            Assert.Same(anchor, joint.connectedBody);
            // The throw speed comes from the last move, 10 px in one frame at 60 frames a second:
            // 10 / 192 × 60 ≈ 3.13.
            Assert.Equal(10 / 192f * 60, body.velocity.x, 3);

            // A fast pan from the card grabs it at once; the throw is capped at 30.
            Finger(TouchPhase.Began, 690, 960);
            // Moves of 150 px a frame, 150 / 192 × 60 ≈ 46.9 units a second, exceed the cap, so
            // the throw ends at exactly -30 on y.
            for (int i = 1; i <= 14; i++) Finger(TouchPhase.Moved, 690, 960 - 150 * i);
            Release(690, 960 - 150 * 14);
            Assert.InRange((body.velocity - new Vector3(0, -30, 0)).magnitude, 0, 1e-3f);

            // Once the hand is gone, a press on the card no longer reaches it.
            body.velocity = Vector3.zero;
            body.position = new Vector3(0, 0, 0.005f);
            // With the hand destroyed, the joint reference still reads the anchor, showing that
            // the press below grabbed nothing.
            UnityEngine.Object.Destroy(joint.gameObject);
            Host.Step();
            Press(540, 960);
            Assert.Same(anchor, joint.connectedBody);
            Release(540, 960);
        }

        [Fact]
        public void MouseControlUIRemovesATappedTableCardWhereNoUIManagerRuns()
        {
            GameObject card = null;
            Host.LoadScene(() =>
            {
                new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = new Vector3(0, 0, -10);
                new GameObject("TouchKitManager", typeof(TouchKitManager));
                new GameObject("MouseControl", typeof(MouseControlUI));
                // A 1 x 1.4 card at world 2 3: screen 924 1536.
                card = new GameObject("Card", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(CardInteraction));
                card.transform.position = new Vector3(2, 3, -1);
                card.GetComponent<BoxCollider2D>().size = new Vector2(1, 1.4f);
            });
            void Tap(float x, float y)
            {
                foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
                {
                    Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(x, y), phase = phase } };
                    Host.Step();
                }
                Input.touches = new Touch[0];
                Host.Step(2);
            }
            // The tap at the screen centre hits nothing, so the card survives.
            Tap(540, 960);
            Assert.True(card != null);
            Tap(924, 1536);
            // Unity's overloaded equality makes a destroyed card compare equal to null.
            Assert.True(card == null);
        }

        [Fact]
        public void TestCardSpawnerPreSpawnsWhenAllowedAndSpawnsARadialPile()
        {
            using var game = new Game();
            var pile = new GameObject("Pile").transform;
            new GameObject("Old").transform.SetParent(pile);
            // Each spawner copies the card prefab from the game's CardSpawner and places cards
            // around (1, 2, 0) at radius 2 ± 0.5 into pile.
            TestCardSpawner Spawner(bool allowed) => new GameObject("TestSpawner").AddComponent<TestCardSpawner>()
                .Set("cardPrefab", Game.One<CardSpawner>().Get<GameObject>("cardPrefab")).Set("spawnParent", pile)
                .Set("spawnAround", new Vector3(1, 2, 0)).Set("spawnRadius", 2f).Set("radiusVariance", 0.5f).Set("allowTestSpawn", allowed);
            // Child i must sit at angle 360 × i / n around the centre, between 1.5 and 2.5 away,
            // turned to within 15 degrees of the tangent (angle + 90).
            void AssertRadial()
            {
                for (int i = 0; i < pile.childCount; i++)
                {
                    Transform card = pile.GetChild(i);
                    Vector3 d = card.position - new Vector3(1, 2, 0);
                    float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                    Assert.InRange(d.magnitude, 1.5f, 2.5f);
                    Assert.InRange(Mathf.DeltaAngle(angle, 360f * i / pile.childCount), -0.01f, 0.01f);
                    Assert.InRange(Mathf.DeltaAngle(card.eulerAngles.z, angle + 90), -15f, 15f);
                }
            }
            var spawner = Spawner(true);
            // The spawner with test spawning disallowed adds nothing, so the ten cards all come
            // from the first one.
            Spawner(false);
            Host.Step();
            Assert.Equal(10, pile.childCount);
            AssertRadial();

            var rules = CardManager.Instance.GetAllCards().Take(3).ToList();
            // Three rules plus two king cards must give exactly those five names, still laid out
            // in a circle.
            spawner.SpawnCards(rules, 2);
            Host.Step();
            var names = pile.GetComponentsInChildren<CardInteraction>().Select(c => c.CardInfo.Name).OrderBy(n => n);
            Assert.Equal(rules.Select(c => c.Name).Concat(Enumerable.Repeat(CardManager.Instance.KingCard.Name, 2)).OrderBy(n => n), names);
            AssertRadial();
        }
    }
}

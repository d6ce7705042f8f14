using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DG.Tweening;
using MivoNor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// One run of the game: builds the scene, runs the player loop and plays a user's actions given
    /// as commands (see README), then tells what happened and what the screen shows.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private readonly List<string> lines = new List<string>();
        private readonly bool paced;
        private int reported;
        private DateTime nextFrame = DateTime.UtcNow;
        public bool Quit { get; private set; }

        /// <summary>Everything printed since the scene was built (log lines, sounds, urls, analytics, haptics).</summary>
        public IReadOnlyList<string> Lines => lines;

        /// <param name="paced">Run frames in real time (the example) rather than as fast as possible (tests).</param>
        public Session(SceneOptions options, bool paced = false)
        {
            this.paced = paced;
            Host.Reset();
            DOTween.KillAll();
            Host.Output += OnOutput;
            Input.acceleration = new Vector3(0, 0, -1);
            GameScene.Build(options);
            Frames(60);
        }

        private void OnOutput(string line)
        {
            lock (lines) lines.Add(line);
        }

        public void Dispose() => Host.Output -= OnOutput;

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Host.Step();
                if (!paced) continue;
                nextFrame = nextFrame.AddSeconds(Time.deltaTime);
                TimeSpan wait = nextFrame - DateTime.UtcNow;
                if (wait > TimeSpan.Zero) System.Threading.Thread.Sleep(wait);
                else nextFrame = DateTime.UtcNow;
            }
        }

        /// <summary>Runs one command and the frames it needs (at least a second), and returns the report.</summary>
        public string Run(string command)
        {
            string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            int frames = 60;
            string result = null;
            try
            {
                switch (words[0])
                {
                    case "call": result = Call(words[1], words.Skip(2).ToArray()); break;
                    case "type": result = TypeInto(words[1], string.Join(" ", words.Skip(2))); break;
                    case "tap": frames -= Touch(Point(words, 1), Point(words, 1), 1); break;
                    case "drag": frames -= Touch(Point(words, 1), Point(words, 3), 8); break;
                    case "shake": frames -= Shake(words.Length > 1 ? Number(words[1]) : 3f); break;
                    case "back": Input.PressKey(KeyCode.Escape); break;
                    case "pick": result = Find<NativePicker>(1).Answer(int.Parse(words[1])) ? null : "the picker takes no such number"; break;
                    case "clipboard": GUIUtility.systemCopyBuffer = command.Trim().Substring("clipboard".Length).Trim(); break;
                    case "focus": Host.SendToAll("OnApplicationFocus", words[1] == "on"); break;
                    case "wait": frames = Math.Max(1, (int)Math.Round(Number(words[1]) / Time.deltaTime)); break;
                    case "show": frames = 0; break;
                    case "quit": QuitApp(); return Report();
                    default: return "unknown command: " + words[0] + "\n";
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is MissingMemberException || e is InvalidOperationException)
            {
                return "cannot " + command.Trim() + ": " + e.Message + "\n";
            }
            Frames(Math.Max(0, frames));
            return (result != null ? result + "\n" : "") + Report();
        }

        /// <summary>Put away and closed, as a phone does: focus lost, paused (the saves are written), quit.</summary>
        public void QuitApp()
        {
            Host.SendToAll("OnApplicationFocus", false);
            Host.SendToAll("OnApplicationPause", true);
            Host.SendToAll("OnApplicationQuit");
            Quit = true;
        }

        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static Vector2 Point(string[] w, int at) => new Vector2(Number(w[at]), Number(w[at + 1]));

        /// <summary>One finger from a to b over the given frames (0 moves for a tap), then lifted.</summary>
        private int Touch(Vector2 a, Vector2 b, int moves)
        {
            Input.touches = new[] { new Touch { fingerId = 1, position = a, phase = TouchPhase.Began } };
            TouchFrame();
            for (int i = 1; i <= moves && a != b; i++)
            {
                Vector2 p = a + (b - a) * ((float)i / moves);
                Input.touches = new[] { new Touch { fingerId = 1, position = p, phase = TouchPhase.Moved } };
                TouchFrame();
            }
            Input.touches = new[] { new Touch { fingerId = 1, position = b, phase = TouchPhase.Ended } };
            TouchFrame();
            Input.touches = new Touch[0];
            return moves + 2;
        }

        /// <summary>A frame of the touch: the EventSystem routes it to the UI, TouchKit reads Input.touches.</summary>
        private void TouchFrame()
        {
            EventSystem.current?.Pointer(Input.touches[0]);
            Frames(1);
        }

        /// <summary>One jolt of the phone with the given acceleration (in g) for a frame, then it rests.</summary>
        private int Shake(float g)
        {
            Input.acceleration = new Vector3(g, 0, -1).normalized * g;
            Frames(1);
            Input.acceleration = new Vector3(0, 0, -1);
            return 1;
        }

        // ---- call and type ----

        /// <summary>The n-th active instance of a type named "Type" or "Type#n", then the fields of a path.</summary>
        private static object Resolve(string[] path, int count)
        {
            string[] head = path[0].Split('#');
            object target = Find(head[0], head.Length > 1 ? int.Parse(head[1]) : 1);
            for (int i = 1; i < count; i++) target = target.Get(path[i]) ?? throw new ArgumentException(path[i] + " is not set");
            return target;
        }

        public static T Find<T>(int n) where T : Component => (T)Find(typeof(T).Name, n);

        private static Component Find(string type, int n)
        {
            Component[] all = Host.FindAll<Component>().Where(c => c.GetType().Name == type).ToArray();
            if (all.Length < n) throw new ArgumentException($"no active {type} #{n}");
            return all[n - 1];
        }

        /// <summary>What a tap on the button wired to that method does; a field holding a Button is tapped itself.</summary>
        private string Call(string spec, string[] args)
        {
            string[] path = spec.Split('.');
            object target = Resolve(path, path.Length - 1);
            string name = path[path.Length - 1];
            if (target.Get(name, optional: true) is Button field) return field.Tap() ? null : "the button can't be tapped now";
            MethodInfo method = Methods(target.GetType()).FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional && !typeof(BaseEventData).IsAssignableFrom(p.ParameterType)) <= args.Length && m.GetParameters().Length >= args.Length)
                ?? throw new MissingMethodException(target.GetType().Name, name);
            Button[] wired = Host.FindAll<Button>(true).Where(b => b.onClick.IsWiredTo((UnityEngine.Object)target, name)).ToArray();
            if (wired.Length > 0)
            {
                Button usable = wired.FirstOrDefault(b => b.gameObject.activeInHierarchy && b.IsInteractable());
                if (usable == null) return "the button can't be tapped now";
                if (args.Length == 0) { usable.Tap(); return null; }
            }
            ParameterInfo[] ps = method.GetParameters();
            object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.IsOptional ? p.DefaultValue : Convert("", p.ParameterType)).ToArray();
            try { method.Invoke(target, values); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        private static IEnumerable<MethodInfo> Methods(Type t)
        {
            for (; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return m;
        }

        private static object Convert(string arg, Type type)
        {
            if (type == typeof(string)) return arg;
            if (type.IsEnum) return Enum.Parse(type, arg, true);
            if (typeof(BaseEventData).IsAssignableFrom(type)) return new PointerEventData();
            if (type == typeof(Deck)) return CardManager.Instance.AllDecks.First(d => d.Name == arg);
            if (type == typeof(Card)) return CardManager.Instance.GetAllCards().Concat(new[] { CardManager.Instance.KingCard }).First(c => c.Name == arg || c.CardId == arg);
            if (typeof(Component).IsAssignableFrom(type)) return Resolve(arg.Split('.'), arg.Split('.').Length);
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }

        private string TypeInto(string spec, string text)
        {
            string[] path = spec.Split('.');
            object field = Resolve(path, path.Length);
            if (field is TMP_InputField input) input.Type(text);
            else if (field is InputField legacy) { legacy.text = text; legacy.onEndEdit.Invoke(text); }
            else return spec + " is not an input field";
            return null;
        }

        // ---- the report ----

        /// <summary>The lines printed since the last report, then the screen.</summary>
        public string Report()
        {
            var sb = new StringBuilder();
            lock (lines)
            {
                for (; reported < lines.Count; reported++) sb.AppendLine(lines[reported]);
            }
            sb.Append(ScreenText());
            return sb.ToString();
        }

        /// <summary>What the screen shows: open screens and modals, the texts of visible labels, the picker and the table's cards.</summary>
        public static string ScreenText()
        {
            var sb = new StringBuilder();
            foreach (UIScreen s in Host.FindAll<UIScreen>().Where(s => s.State != UIScreen.AnimState.Closed && s.State != UIScreen.AnimState.Closing))
            {
                sb.AppendLine($"[{(s is UIModal ? "modal" : "screen")} {s.GetType().Name}]");
                Labels(s.transform, "", sb);
            }
            NativePicker picker = Host.FindAll<NativePicker>().FirstOrDefault(p => p.IsOpen);
            if (picker != null) sb.AppendLine($"[picker {picker.Min} to {picker.Max}, at {picker.Current}]");
            CardInteraction[] cards = Host.FindAll<CardInteraction>();
            if (cards.Length > 0 && Camera.main != null)
            {
                sb.AppendLine($"[table {cards.Length} cards]");
                foreach (CardInteraction c in cards.OrderBy(c => c.transform.position.z))
                {
                    Vector3 p = Camera.main.WorldToScreenPoint(c.transform.position);
                    sb.AppendLine($"  {c.CardInfo?.Name} at {Math.Round(p.x)} {Math.Round(p.y)}");
                }
            }
            return sb.ToString();
        }

        /// <summary>Whether some of the rect lies on the screen, seen through the main camera (the canvas's).</summary>
        private static bool OnScreen(RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Vector3[] seen = corners.Select(c => Camera.main.WorldToScreenPoint(c)).ToArray();
            return seen.Max(p => p.x) > 0.5f && seen.Min(p => p.x) < Screen.width - 0.5f && seen.Max(p => p.y) > 0.5f && seen.Min(p => p.y) < Screen.height - 0.5f;
        }

        /// <summary>Texts of the active labels under t that lie on the screen; a part hidden by its animator (IsOpen false) or faded out is skipped.</summary>
        private static void Labels(Transform t, string path, StringBuilder sb)
        {
            foreach (Transform child in t)
            {
                GameObject go = child.gameObject;
                if (!go.activeInHierarchy || go.GetComponent<UIScreen>() != null) continue;
                Animator a = go.GetComponent<Animator>();
                if (a != null && a.TryGetBool("IsOpen", out bool open) && !open) continue;
                CanvasGroup g = go.GetComponent<CanvasGroup>();
                if (g != null && g.alpha < 0.01f) continue;
                string p = path + "/" + go.name;
                TMP_Text label = go.GetComponent<TMP_Text>();
                if (label != null && label.text.Length > 0 && label.color.a >= 0.01f && OnScreen((RectTransform)child)) sb.AppendLine($"  {p.TrimStart('/')}: {label.text.Replace("\n", "\\n")}");
                Labels(child, p, sb);
            }
        }
    }
}

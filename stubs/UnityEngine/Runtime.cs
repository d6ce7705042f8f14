// Stand-in for the Unity engine's runtime services: Time (a fixed 1/60 s frame), Input, Screen and
// the clipboard (all set by the host), Application, Debug (printed through Host.Print),
// PlayerPrefs and saves under persistentDataPath, Resources (read from the Resources folder next
// to the program, copied from src/Resources), SystemInfo, Cursor and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Engine services are held in static state that the host sets, or resets between runs. Time
    /// advances by a fixed step per frame, and pressed keys last until EndFrame. PlayerPrefs and
    /// Resources go straight to files on disk.
    /// </summary>
    public static class Time
    {
        public static float deltaTime => 1f / 60f;
        public static float fixedDeltaTime => 1f / 60f;
        public static float smoothDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance() { frameCount++; time = frameCount * deltaTime; }
        internal static void Reset() { frameCount = 0; time = 0; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    /// <summary>Input state is set by the host each frame (touches, acceleration, keys, mouse axes).</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 acceleration { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>Not Unity API: the host presses a key for the coming frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        /// <summary>Not Unity API: the host sets an input axis ("Mouse X", "Mouse Y").</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        internal static void EndFrame() => keysDown.Clear();
        internal static void Reset() { keysDown.Clear(); axes.Clear(); touches = new Touch[0]; acceleration = Vector3.zero; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; }
    }

    public static class GUIUtility
    {
        /// <summary>The device clipboard.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, tvOS = 31
    }

    public static class Application
    {
        public static string identifier { get; set; } = "com.example.cardgame";
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>The folder the host names; saves and PlayerPrefs live here.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "cardgame-data");
        /// <summary>
        /// Only prints the address; Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url) => Host.Print("open url " + url);
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Linux stand-in";
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        public static void Log(object message) => Host.Print("log " + message);
        public static void LogWarning(object message) => Host.Print("warning " + message);
        public static void LogError(object message) => Host.Print("error " + message);
        /// <summary>
        /// Prints only the exception type and message, without the stack trace Unity's console
        /// shows.
        /// </summary>
        public static void LogException(Exception exception) => Host.Print($"exception {exception.GetType().Name}: {exception.Message}");
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }

    /// <summary>Key-value settings kept in a JSON file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static string Path => System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Read() => File.Exists(Path)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path)) : new Dictionary<string, object>();

        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Read().TryGetValue(key, out object v) ? Convert.ToInt32(v) : defaultValue;

        /// <summary>
        /// Each call rereads and rewrites the whole file. Unity keeps preferences in memory and
        /// writes them to disk on PlayerPrefs.Save or on quit.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            var all = Read();
            all[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path, JsonConvert.SerializeObject(all));
        }
    }

    public class TextAsset : Object
    {
        private readonly string content;
        public TextAsset(string text) { content = text; }
        public string text => content;
    }

    public class Sprite : Object
    {
        /// <summary>Card art is missing: a sprite is a blank placeholder with a name.</summary>
        public static Sprite Placeholder(string name) => new Sprite { name = name };
    }

    /// <summary>Reads src/Resources, which the build copies next to the program as Resources/.</summary>
    public static class Resources
    {
        public static string root = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path)
        {
            string dir = System.IO.Path.Combine(root, System.IO.Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, System.IO.Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault() : null;
            // Any file found becomes a TextAsset holding its text, whatever its extension, so
            // Load<T> for any other type gives null. Unity, by contrast, loads an image as a
            // texture.
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = System.IO.Path.GetFileName(path) };
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public sealed class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    public sealed class TextAreaAttribute : PropertyAttribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.SceneManagement { }

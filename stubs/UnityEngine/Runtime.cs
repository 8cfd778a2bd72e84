// Stand-in for the Unity engine's runtime services (UnityEngine, UnityEngine.SceneManagement):
// Time, Input as the host sets it, Debug's log, Application, PlayerPrefs kept in a JSON file,
// Resources holding the prefabs the host gives, and SceneManager loading the scenes the host gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's runtime services for a host that drives the frames. Time, Input and
    /// SceneManager change only when the host calls their internal Advance, EndFrame and EndOfFrame
    /// methods. PlayerPrefs persist to a JSON file, and Resources and SceneManager return only what
    /// the host has registered; Reset clears that static state between runs.
    /// </summary>
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl,
        Mouse0, Mouse1, Mouse2
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
            frameCount++;
        }
        internal static void Reset() { time = deltaTime = unscaledTime = 0; timeScale = 1; frameCount = 0; }
    }

    /// <summary>Input as the host sets it; Down compares with the keys held at the end of the previous frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetAxis(string name, float value) => axes[name] = value;

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !before.Contains(key);
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        public static float GetAxisRaw(string name) => Math.Sign(GetAxis(name));

        internal static void EndFrame()
        {
            before.Clear(); before.UnionWith(keys);
        }
        internal static void Reset()
        {
            keys.Clear(); before.Clear(); axes.Clear();
        }
    }

    public static class Debug
    {
        /// <summary>Every line logged, for the host; LogHandler shows them (the console by default).</summary>
        public static readonly List<string> Logged = new List<string>();
        public static Action<LogType, string> LogHandler = (type, text) => Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);

        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Logged.Add(text);
            LogHandler?.Invoke(type, text);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        /// <summary>
        /// The context object is ignored in this stub, while Unity uses it to highlight that object
        /// in the Editor.
        /// </summary>
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        /// <summary>
        /// DrawLine does nothing in this stub, whereas Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }

    public static class Application
    {
        /// <summary>The platform the game runs on; the host sets it to run the mobile branches.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Quit only sets a host flag in this stub; Unity closes the player.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    /// <summary>Player preferences kept in a JSON file that FilePath chooses.</summary>
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, JsonElement> values;

        public static string FilePath
        {
            get => path ??= Environment.GetEnvironmentVariable("ZS_PREFS") ?? "playerprefs.json";
            set { path = value; values = null; }
        }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        /// <summary>
        /// Every Set rewrites the whole file at once in this stub, whereas Unity keeps changes in
        /// memory until Save or quitting.
        /// </summary>
        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
    }

    /// <summary>The assets under Resources that the host gives (prefabs).</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static void Add(string path, Object asset) => assets[path] = asset;
        public static Object Load(string path) => assets.TryGetValue(path, out var a) ? a : null;
        public static Object Load(string path, Type systemTypeInstance) => Load(path) is Object a && systemTypeInstance.IsInstanceOfType(a) ? a : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        internal static void Reset() => assets.Clear();
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    /// <summary>Loads the scenes the host gives it; a load happens at the end of the frame.</summary>
    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static Scene active = new Scene { buildIndex = -1 };
        static int pending = -1;
        static AsyncOperation pendingOp;
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void AddScene(string name, Action build) => scenes.Add((name, build));
        public static Scene GetActiveScene() => active;

        static int IndexOf(string name)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }

        public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName));
        public static void LoadScene(int sceneBuildIndex) { if (sceneBuildIndex >= 0) { pending = sceneBuildIndex; pendingOp = null; } }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(IndexOf(sceneName));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0) return null;
            pending = sceneBuildIndex;
            return pendingOp = new AsyncOperation();
        }

        internal static void EndOfFrame()
        {
            if (pending < 0) return;
            if (pendingOp != null && pendingOp.progress < 0.9f)
            {
                // Async progress here is not tied to any loading: it rises 0.3 per end of frame
                // (0.3, 0.6, 0.9), and the switch happens on the next end of frame. Unity's
                // progress follows the real load.
                pendingOp.progress = Math.Min(0.9f, pendingOp.progress + 0.3f);
                return;
            }
            int index = pending; var op = pendingOp;
            pending = -1; pendingOp = null;
            EngineHost.UnloadScene();
            active = new Scene { name = scenes[index].name, buildIndex = index };
            EngineHost.Build(scenes[index].build);
            if (op != null) { op.progress = 1f; op.isDone = true; }
            // The event always reports Single, since this stub never loads additively.
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            scenes.Clear(); pending = -1; pendingOp = null; sceneLoaded = null;
            active = new Scene { buildIndex = -1 };
        }
    }
}

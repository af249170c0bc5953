// Stand-in for the Unity engine (UnityEngine): time, the log, the application, the screen, input,
// prefs, resources, scenes and quality settings. Values that the engine would read from the
// machine are set by the host through UnityHost. Not the engine; see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>Every line logged, with its type; the host reads them.</summary>
        public static event Action<LogType, string> logMessageReceived;

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            logMessageReceived?.Invoke(type, text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.ToString()); }
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "unity-standin");

        public static bool isEditor { get; set; }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool quitRequested { get; private set; }

        /// <summary>Settable by the host, so each run or test can use a folder of its own.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }

        public static void Quit()
        {
            // The program keeps running: this only logs and sets quitRequested for the host,
            // unlike Unity, where Quit closes the player.
            Debug.Log("Application.Quit");
            quitRequested = true;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate); }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are settable here, while in Unity they are read-only and change only
        /// through SetResolution.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static bool fullScreen
        {
            get { return fullScreenMode != FullScreenMode.Windowed; }
            set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static Resolution currentResolution
        {
            // This is the window size with a fixed 60 Hz, unlike Unity, which gives the desktop's
            // resolution when the player runs in a window.
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }

        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate)
        {
            // The preferred refresh rate is ignored.
            SetResolution(w, h, fullscreen);
        }

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            SetResolution(w, h, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public int systemWidth { get { return Screen.width; } }
        public int systemHeight { get { return Screen.height; } }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode
    {
        Alpha1,
        Alpha2,
        Alpha3
    }

    /// <summary>Keys, buttons and the mouse as the host sets them for a frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<string> held = new HashSet<string>();
        internal static readonly HashSet<string> down = new HashSet<string>();
        internal static readonly HashSet<string> up = new HashSet<string>();

        /// <summary>The middle of the screen until the host moves it.</summary>
        public static Vector3 mousePosition { get; set; } = new Vector3(640f, 360f, 0f);

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key.ToString()); }
        public static bool GetButtonDown(string name) { return down.Contains(name); }
        public static bool GetMouseButton(int button) { return held.Contains("Mouse" + button); }
    }

    /// <summary>Kept in a file under persistentDataPath, written on Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, string>();
                    if (File.Exists(loadedFrom))
                    {
                        foreach (string line in File.ReadAllLines(loadedFrom))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                        }
                    }
                }
                return values;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v;
            float f;
            return Values.TryGetValue(key, out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v;
            int i;
            return Values.TryGetValue(key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue;
        }

        /// <summary>
        /// Values reach the file only in Save. Unity also writes its prefs when the application
        /// quits, which does not happen here.
        /// </summary>
        public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "=" + kv.Value));
        }
    }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset(string text) { content = text; }

        public string text { get { return content; } }
    }

    /// <summary>
    /// Prefabs and assets that the host registered by path; text files from the Resources folder
    /// that ships beside the program; a blank placeholder for art that no job reads.
    /// </summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            Object asset;
            if (assets.TryGetValue(path, out asset) && type.IsInstanceOfType(asset)) return asset;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (string ext in new[] { ".txt", ".yaml", ".yml", ".json", ".bytes" })
                {
                    string file = Path.Combine(folder, path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                }
            }
            // Any texture, sprite, material or shader path gives a new blank object, even one that
            // names no asset, whereas Unity's Resources.Load returns null for a missing asset.
            if (typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite) || type == typeof(Material) || type == typeof(Shader))
            {
                Object blank = (Object)Activator.CreateInstance(type, true);
                blank.name = Path.GetFileName(path);
                return blank;
            }
            return null;
        }
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static string[] names { get; set; } = { "Low", "Medium", "High" };

        public static int GetQualityLevel() { return level; }

        public static void SetQualityLevel(int index) { level = Mathf.Clamp(index, 0, names.Length - 1); }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame, as the engine does.</summary>
        public static void LoadScene(string sceneName) { Engine.sceneToLoad = sceneName; }

        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
    }
}

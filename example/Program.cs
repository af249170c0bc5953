using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start. It does the engine's part: builds the scenes and prefabs, loads the first scene and
/// runs frames at 60 per second of game time, printing the game's log. Standard input stands in
/// for the mouse and keyboard, a line at a time:
///   wait SECONDS        run the game for that long
///   click NAME          press the button (or toggle) on the active object of that name
///   set NAME VALUE      set the slider or dropdown of that name
///   key NAME [VALUE]    a Rewired action, a key or an input button, for one frame
///   hold NAME           a Rewired action, a key or an input button, held until released
///   release NAME        lets it go
///   mouse X Y           move the mouse to that screen point
///   enable NAME         switch on an object that the scene holds switched off
/// It ends when the input ends. Each sound and music event is printed as it starts.
/// </summary>
public static class Program
{
    public const float FrameTime = 1f / 60f;

    public static int Main(string[] args)
    {
        Application.persistentDataPath = Path.Combine(Environment.CurrentDirectory, "save");
        Debug.logMessageReceived += (type, text) =>
            Console.WriteLine(type == LogType.Log ? text : string.Format("[{0}] {1}", type, text));

        Controls.Register();
        Prefabs.Register();
        Scenes.Register();
        UnityHost.LoadScene("MainMenu");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Command(line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
            if (Application.quitRequested) break;
        }
        return 0;
    }

    public static void Command(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;

        Console.WriteLine("> " + line);
        switch (words[0])
        {
            case "wait":
                for (int i = Mathf.Max(1, Mathf.RoundToInt(Number(words, 1) / FrameTime)); i > 0; i--) Frame();
                break;
            case "click":
                Click(Find(words));
                break;
            case "set":
                Set(Find(words), Number(words, 2));
                break;
            case "key":
                Key(words[1], words.Length > 2 ? Number(words, 2) : (float?)null);
                Frame();
                break;
            case "hold":
            case "release":
                Hold(words[1], words[0] == "hold");
                break;
            case "mouse":
                UnityHost.SetMouse(Number(words, 1), Number(words, 2));
                break;
            case "enable":
                GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.name == words[1]).Select(t => t.gameObject).FirstOrDefault();
                if (!go) throw new ArgumentException("no object named " + words[1]);
                go.SetActive(true);
                break;
            default:
                Console.WriteLine("! unknown command: " + words[0]);
                break;
        }
        ShowSounds();
    }

    static int soundsShown;

    /// <summary>The sound and music events started since the last call: what would be heard.</summary>
    static void ShowSounds()
    {
        var played = FMODUnity.RuntimeManager.Played;
        if (played.Count < soundsShown) soundsShown = 0;
        for (; soundsShown < played.Count; soundsShown++) Console.WriteLine("[sound {0}]", played[soundsShown]);
    }

    static string shownScene;
    static int sceneFrames;

    /// <summary>
    /// One frame. The frame after a scene has loaded, its texts are printed: what the screen
    /// shows.
    /// </summary>
    static void Frame()
    {
        UnityHost.Step(FrameTime);
        ShowSounds();
        if (UnityHost.ActiveScene != shownScene)
        {
            shownScene = UnityHost.ActiveScene;
            sceneFrames = 0;
        }
        if (++sceneFrames == 2)
        {
            Console.WriteLine("[screen {0}]", shownScene);
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                if (text.text.Trim().Length > 0) Console.WriteLine("  {0}: {1}", text.name, text.text.Trim().Replace("\n", " | "));
            }
        }
    }

    static float Number(string[] words, int index)
    {
        return float.Parse(words[index], CultureInfo.InvariantCulture);
    }

    /// <summary>The active object of that name; NAME#N is the Nth of several with the name.</summary>
    static GameObject Find(string[] words)
    {
        string[] parts = words[1].Split('#');
        int nth = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == parts[0]).Skip(nth - 1).Select(t => t.gameObject).FirstOrDefault();
        if (!go) throw new ArgumentException("no active object named " + words[1]);
        return go;
    }

    /// <summary>Presses a button or flips a toggle; anything else is clicked where it shows on the screen.</summary>
    static void Click(GameObject go)
    {
        Button button = go.GetComponent<Button>();
        Toggle toggle = go.GetComponent<Toggle>();
        if (button) button.Press();
        else if (toggle) toggle.isOn = !toggle.isOn;
        else if (Camera.main)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(go.transform.position);
            UnityHost.SetMouse(screen.x, screen.y);
            Game.Player.Press((int)PlayerController.Actions.Select);
            Frame();
        }
        else throw new ArgumentException(go.name + " can't be clicked");
    }

    static void Hold(string name, bool held)
    {
        PlayerController.Actions action;
        if (Enum.TryParse(name, out action)) Game.Player.Hold((int)action, held);
        else UnityHost.Hold(name, held);
    }

    static void Set(GameObject go, float value)
    {
        Slider slider = go.GetComponent<Slider>();
        Dropdown dropdown = go.GetComponent<Dropdown>();
        if (slider) slider.value = value;
        else if (dropdown) dropdown.value = (int)value;
        else throw new ArgumentException(go.name + " has no value to set");
    }

    static void Key(string name, float? value)
    {
        Rewired.Player player = Game.Player;
        PlayerController.Actions action;
        if (Enum.TryParse(name, out action))
        {
            if (value.HasValue) player.SetAxis((int)action, value.Value, true);
            else player.Press((int)action);
        }
        else if (value.HasValue)
        {
            throw new ArgumentException(name + " is not an action with a value");
        }
        else
        {
            UnityHost.Press(name);
        }
    }
}

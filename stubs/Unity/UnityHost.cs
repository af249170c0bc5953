// The Unity stand-in's own host API, not part of the engine: what the engine's player and editor
// would do. The host (the example, the tests) registers the scenes and prefabs, sets the input,
// and advances frames. See README.md.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityHost
    {
        /// <summary>Exceptions thrown by the scripts' messages; the engine logs them and goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Destroys every object, and forgets the scenes, prefabs, input and the clock.</summary>
        public static void Reset()
        {
            foreach (GameObject root in Engine.Roots()) Engine.DestroyNow(root);
            Engine.Reset();
            Resources.assets.Clear();
            Exceptions.Clear();
            Input.held.Clear();
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Input.EndFrame();
            Time.time = 0f;
            Time.unscaledTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
        }

        public static void RegisterScene(string name, Action build) { Engine.sceneBuilders[name] = build; }

        /// <summary>Loads a scene now, as the player does with the first scene.</summary>
        public static void LoadScene(string name) { Engine.LoadSceneNow(name); }

        public static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }

        /// <summary>
        /// Builds a prefab: an object outside the scene that gets no messages until it is
        /// instantiated. Registered for Resources.Load when a path is given.
        /// </summary>
        public static GameObject Prefab(string path, Action<GameObject> build)
        {
            Engine.BeginAsset();
            try
            {
                GameObject go = new GameObject(path == null ? "Prefab" : System.IO.Path.GetFileName(path));
                build(go);
                if (path != null) Resources.assets[path] = go;
                return go;
            }
            finally
            {
                Engine.EndAsset();
            }
        }

        public static void RegisterAsset(string path, Object asset) { Resources.assets[path] = asset; }

        /// <summary>Builds objects in the scene with their messages held back until the end, as a scene load does.</summary>
        public static void Build(Action build)
        {
            Engine.BeginLoad();
            try
            {
                build();
            }
            finally
            {
                Engine.EndLoad();
            }
        }

        /// <summary>One frame of dt seconds.</summary>
        public static void Step(float dt = 1f / 60f) { Engine.Step(dt); }

        /// <summary>A key, mouse button ("Mouse0") or input button pressed for the next frame.</summary>
        public static void Press(string name)
        {
            Input.held.Add(name);
            Input.down.Add(name);
        }

        public static void Hold(string name, bool held)
        {
            if (held && Input.held.Add(name)) Input.down.Add(name);
            else if (!held && Input.held.Remove(name)) Input.up.Add(name);
        }

        public static void SetMouse(float x, float y) { Input.mousePosition = new Vector3(x, y, 0f); }

        internal static void ReportException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }
    }
}

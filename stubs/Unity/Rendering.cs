// Stand-in for the Unity engine (UnityEngine): the renderer-side types. They keep the values that
// the scripts give them and draw nothing. The Animator plays no clips: the states that the
// scripts ask about follow from Play and from the bools that the prefab maps to state tags.
// Not the engine; see README.md.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>Holds the values set on it by name.</summary>
    public class Material : Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public bool SetPass(int pass) { return true; }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            colors = new Color[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            triangles = new int[0];
        }

        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
        internal MaterialPropertyBlock block;

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;
        public void Stop(bool withChildren) { isPlaying = false; }
    }

    public class Light : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void MultiTexCoord(int unit, Vector3 v) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public struct AnimatorStateInfo
    {
        internal string tag;

        public bool IsTag(string t) { return tag == t; }
    }

    /// <summary>An animation event: the method that a clip calls at a time into it, with its argument.</summary>
    public class AnimationEvent
    {
        public string functionName;
        public string stringParameter;
        public int intParameter;
        public float time;
    }

    /// <summary>
    /// Keeps its parameters. The prefab says which state tag each bool leads to (boolTags) and
    /// which tag a played state has (stateTags), the part that an animator controller asset plays.
    /// A trigger or Play puts it in that state for stateLength seconds, or until Rebind. The
    /// animation events of a played state's clip (stateEvents) are called once as it plays; those
    /// of the state a bool leads to (boolEvents) every stateLength seconds while the bool is set,
    /// as a looping clip calls them. An event is called on the GameObject's scripts, with the
    /// argument of the type that the method takes.
    /// </summary>
    public class Animator : Behaviour
    {
        public Dictionary<string, string> boolTags = new Dictionary<string, string>();
        public Dictionary<string, string> stateTags = new Dictionary<string, string>();
        public Dictionary<string, AnimationEvent[]> stateEvents = new Dictionary<string, AnimationEvent[]>();
        public Dictionary<string, AnimationEvent[]> boolEvents = new Dictionary<string, AnimationEvent[]>();
        public float stateLength = 0.5f;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Clip> loops = new Dictionary<string, Clip>();
        string state = "";
        float playedAt;
        Clip played;

        /// <summary>A clip's events as it plays: from when, and up to which time into it they are called.</summary>
        class Clip
        {
            public AnimationEvent[] events;
            public float start = Time.time;
            public float calledTo = -1f;
        }

        /// <summary>A state that is already playing goes on rather than starting over.</summary>
        public void Play(string stateName)
        {
            if (stateName == state && Time.time - playedAt < stateLength) return;
            state = stateName;
            playedAt = Time.time;
            AnimationEvent[] events;
            played = stateEvents.TryGetValue(stateName, out events) ? new Clip { events = events } : null;
        }

        void Update()
        {
            if (played != null) Call(played, false);
            foreach (Clip clip in loops.Values.ToArray()) Call(clip, true);
        }

        /// <summary>Calls the clip's events that fall between the last call and now.</summary>
        void Call(Clip clip, bool loop)
        {
            float now = Time.time - clip.start;
            foreach (AnimationEvent e in clip.events)
            {
                float t = e.time;
                if (loop && clip.calledTo > t) t += Mathf.Floor((clip.calledTo - t) / stateLength) * stateLength;
                for (; t <= now; t += stateLength)
                {
                    if (t > clip.calledTo)
                    {
                        foreach (Component c in go.components.ToArray())
                        {
                            if (c is MonoBehaviour) Engine.Send(c, e.functionName, e.stringParameter, e.intParameter);
                        }
                    }
                    if (!loop) break;
                }
            }
            clip.calledTo = now;
        }

        public void SetBool(string name, bool value)
        {
            bool was;
            bools.TryGetValue(name, out was);
            bools[name] = value;
            AnimationEvent[] events;
            if (!value) loops.Remove(name);
            else if (!was && boolEvents.TryGetValue(name, out events)) loops[name] = new Clip { events = events };
        }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetTrigger(string name) { Play(name); }

        public void Rebind()
        {
            bools.Clear();
            floats.Clear();
            loops.Clear();
            state = "";
            played = null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            string tag;
            if (state.Length > 0 && Time.time - playedAt < stateLength && stateTags.TryGetValue(state, out tag)) return new AnimatorStateInfo { tag = tag };
            foreach (var kv in bools.Where(b => b.Value))
            {
                if (boolTags.TryGetValue(kv.Key, out tag)) return new AnimatorStateInfo { tag = tag };
            }
            return new AnimatorStateInfo { tag = "" };
        }
    }
}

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

    /// <summary>
    /// Keeps its parameters. The prefab says which state tag each bool leads to (boolTags) and
    /// which tag a played state has (stateTags), the part that an animator controller asset plays.
    /// A trigger or Play puts it in that state for stateLength seconds, or until Rebind. At the
    /// end of a played state, the method that stateEvents names for it is called on the
    /// GameObject's scripts, as an animation event would be.
    /// </summary>
    public class Animator : Behaviour
    {
        public Dictionary<string, string> boolTags = new Dictionary<string, string>();
        public Dictionary<string, string> stateTags = new Dictionary<string, string>();
        public Dictionary<string, string> stateEvents = new Dictionary<string, string>();
        public float stateLength = 0.5f;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        string state = "";
        float playedAt;
        bool eventDue;

        /// <summary>A state that is already playing goes on rather than starting over.</summary>
        public void Play(string stateName)
        {
            if (stateName == state && Time.time - playedAt < stateLength) return;
            state = stateName;
            playedAt = Time.time;
            eventDue = stateEvents.ContainsKey(stateName);
        }

        void Update()
        {
            if (eventDue && Time.time - playedAt >= stateLength)
            {
                eventDue = false;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour) Engine.Send(c, stateEvents[state]);
                }
            }
        }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetTrigger(string name) { Play(name); }

        public void Rebind()
        {
            bools.Clear();
            floats.Clear();
            state = "";
            eventDue = false;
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

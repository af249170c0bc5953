// Stand-in for the Unity engine (UnityEngine): the renderer-side types. They keep the values that
// the scripts give them and draw nothing. The Animator plays no clips: the states that the
// scripts ask about follow from Play and from the bools that the prefab maps to state tags.
// Not the engine; see README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Default,
        Depth
    }

    public class RenderTexture : Texture
    {
        public RenderTexture() { }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }

        public static RenderTexture active { get; set; }
        public bool Create() { return true; }
        public void Release() { }
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    /// <summary>Holds the values set on it by name.</summary>
    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; }

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetInt(string name, int value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public void SetMatrix(string name, Matrix4x4 value) { values[name] = value; }
        public float GetFloat(string name) { object v; return values.TryGetValue(name, out v) ? Convert.ToSingle(v) : 0f; }
        public Color GetColor(string name) { object v; return values.TryGetValue(name, out v) ? (Color)v : default(Color); }
        public bool SetPass(int pass) { return true; }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public float GetFloat(string name) { object v; return values.TryGetValue(name, out v) ? Convert.ToSingle(v) : 0f; }
        public void Clear() { values.Clear(); }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            colors = new Color[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            normals = new Vector3[0];
            triangles = new int[0];
        }

        public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
        public void SetColors(List<Color> c) { colors = c.ToArray(); }
        public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv = u.ToArray(); else uv2 = u.ToArray(); }
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }
        public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
        public Material sharedMaterial;
        public Material[] materials = new Material[0];
        public Material[] sharedMaterials = new Material[0];
        internal MaterialPropertyBlock block;

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties; }
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values.Clear();
            if (block != null) foreach (var kv in block.values) properties.values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public int positionCount = 2;
        public bool useWorldSpace = true;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            if (positions.Length < positionCount) Array.Resize(ref positions, positionCount);
            positions[index] = position;
        }

        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Clear() { }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int QUADS = 7;
        public const int LINES = 1;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void MultiTexCoord(int unit, Vector3 v) { }
        public static void Color(Color c) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public struct AnimatorStateInfo
    {
        internal string tag;
        internal string state;

        public bool IsTag(string t) { return tag == t; }
        public bool IsName(string n) { return state == n; }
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
        bool eventDue;
        public float stateLength = 0.5f;
        public float speed = 1f;
        float playedAt;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state = "";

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
        public void Play(string stateName, int layer) { Play(stateName); }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool b; return bools.TryGetValue(name, out b) && b; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }
        public void SetInteger(string name, int value) { floats[name] = value; }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            Play(name);
        }

        public void ResetTrigger(string name) { triggers.Remove(name); }

        public void Rebind()
        {
            bools.Clear();
            floats.Clear();
            triggers.Clear();
            state = "";
            eventDue = false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            string tag;
            if (state.Length > 0 && Time.time - playedAt < stateLength && stateTags.TryGetValue(state, out tag)) return new AnimatorStateInfo { tag = tag, state = state };
            foreach (var kv in bools.Where(b => b.Value))
            {
                if (boolTags.TryGetValue(kv.Key, out tag)) return new AnimatorStateInfo { tag = tag, state = kv.Key };
            }
            return new AnimatorStateInfo { tag = "", state = state };
        }
    }
}

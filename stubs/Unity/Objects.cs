// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour and ScriptableObject. The messages they receive are sent by Engine.cs. Not the
// engine; see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Object
    {
        static int nextId = 1;

        internal bool destroyed;
        readonly int instanceId = nextId++;
        string objectName = "";

        public HideFlags hideFlags;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object o) { return o is Object && this == (Object)o; }
        public override int GetHashCode() { return instanceId; }
        /// <summary>
        /// Uses the short type name, as in "Cube (GameObject)". Unity includes the namespace,
        /// giving "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Engine.Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Engine.Instantiate(original, null, false, Vector3.zero, Quaternion.identity, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return Engine.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Engine.Instantiate(original, null, true, position, rotation, true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Engine.Instantiate(original, parent, true, position, rotation, true);
        }

        /// <summary>
        /// This method and FindObjectsOfType search only components, so asking for GameObject
        /// always gives null or an empty array here. Unity finds GameObjects too.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component c in Engine.LiveComponents())
            {
                if (c is T t && c.gameObject.activeInHierarchy) return t;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (Component c in Engine.LiveComponents())
            {
                if (c is T t && (includeInactive || c.gameObject.activeInHierarchy)) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfState = true;
        internal bool asset;
        internal bool dontDestroyOnLoad;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            asset = Engine.BuildingAsset;
            Transform t = new Transform();
            t.go = this;
            components.Add(t);
            Engine.AddRoot(this);
        }

        public GameObject(string name, params Type[] types) : this(name)
        {
            foreach (Type type in types) AddComponent(type);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfState; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transform.parent;
                return activeSelfState && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfState) return;
            bool was = activeInHierarchy;
            activeSelfState = value;
            Engine.HierarchyActiveChanged(this, was);
        }

        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            if (type == typeof(RectTransform))
            {
                // A RectTransform takes the place of the plain Transform, as in the engine.
                RectTransform rt = new RectTransform();
                rt.CopyFrom(transform);
                rt.go = this;
                components[0] = rt;
                return rt;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed) list.Add(t);
            }
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, list);
        }

        /// <summary>
        /// Walks up the parents whether or not they are active. Unity's overload without
        /// includeInactive returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null && !(c is Object o && !o)) return c;
            }
            return default(T);
        }

        /// <summary>An active object by name, or by a path of names from a root.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject root in Engine.Roots())
            {
                if (!root.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                    if (root.name != parts[0]) continue;
                    Transform t = root.transform.Find(parts[1]);
                    if (t && t.gameObject.activeInHierarchy) return t.gameObject;
                    continue;
                }
                Transform found = FindActive(root.transform, name);
                if (found) return found.gameObject;
            }
            return null;
        }

        static Transform FindActive(Transform t, string name)
        {
            if (!t.gameObject.activeInHierarchy) return null;
            if (t.name == name) return t;
            foreach (Transform child in t.children)
            {
                Transform found = FindActive(child, name);
                if (found) return found;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;
        internal bool started;
        internal bool enabledState;

        public GameObject gameObject
        {
            get
            {
                if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                return go;
            }
        }
        /// <summary>
        /// Unlike gameObject, this property does not check destroyed, and neither do name, tag or
        /// CompareTag, so on a destroyed component they still reach its object. Unity throws
        /// MissingReferenceException for these as well.
        /// </summary>
        public Transform transform { get { return go.transform; } }

        public override string name
        {
            get { return go.name; }
            set { go.name = value; }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        public bool CompareTag(string t) { return go.tag == t; }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { go.GetComponents(results); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(go.GetComponentsInChildren<T>());
        }

        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

        internal virtual bool IsEnabled { get { return true; } }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (value == enabledField) return;
                enabledField = value;
                Engine.EnabledChanged(this);
            }
        }

        internal override bool IsEnabled { get { return enabledField; } }
    }



    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object. Unity also sends Awake and OnEnable to the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }
}

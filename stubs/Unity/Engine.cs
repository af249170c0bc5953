// Stand-in for the Unity engine (UnityEngine): the part of the engine that runs the scripts. It
// keeps the scene's objects, sends the messages (Awake, OnEnable, Start, FixedUpdate, Update,
// LateUpdate, OnRenderImage, OnDisable, OnDestroy) in [DefaultExecutionOrder] order, clones
// hierarchies for Instantiate, destroys at the end of the frame and loads scenes. The host drives
// it through UnityHost. Not the engine; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Component> pendingStart = new List<Component>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> delayedDestroy = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        static int loading;
        static int buildingAsset;
        static float fixedAccumulator;

        internal static string sceneToLoad;
        internal static string activeScene = "";
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();

        internal static bool BuildingAsset { get { return buildingAsset > 0; } }

        internal static void BeginAsset() { buildingAsset++; }
        internal static void EndAsset() { buildingAsset--; }

        internal static IEnumerable<GameObject> Roots() { return roots.ToArray(); }

        /// <summary>Every component of the scene's objects, Transforms included.</summary>
        internal static IEnumerable<Component> LiveComponents()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject root in roots) list.AddRange(Hierarchy(root));
            return list;
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.asset && !roots.Contains(go)) roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }

        internal static void SetAsset(GameObject go, bool asset)
        {
            if (go.asset == asset) return;
            go.asset = asset;
            foreach (Component c in go.components)
            {
                if (asset) components.Remove(c);
                else components.Add(c);
            }
            foreach (Transform child in go.transform.children) SetAsset(child.gameObject, asset);
        }

        internal static void Reset()
        {
            roots.Clear();
            components.Clear();
            pendingStart.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            sceneBuilders.Clear();
            sceneToLoad = null;
            activeScene = "";
            loading = 0;
            buildingAsset = 0;
            fixedAccumulator = 0f;
        }

        //////////////////////////////////////////////////////////////////////////
        // Messages

        static int Order(Component c)
        {
            Type t = c.GetType();
            int order;
            if (!orders.TryGetValue(t, out order))
            {
                DefaultExecutionOrder attr = (DefaultExecutionOrder)t.GetCustomAttributes(typeof(DefaultExecutionOrder), true).FirstOrDefault();
                order = attr == null ? 0 : attr.order;
                orders[t] = order;
            }
            return order;
        }

        static MethodInfo Method(Type t, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(t, name);
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type s = t; s != null && m == null && s != typeof(MonoBehaviour); s = s.BaseType)
                {
                    m = s.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name);
                }
                methods[key] = m;
            }
            return m;
        }

        internal static bool Send(Component c, string name, params object[] args)
        {
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) return false;
            try
            {
                ParameterInfo[] parameters = m.GetParameters();
                // Of several arguments, as an animation event carries, a method gets the one of its type.
                if (parameters.Length == 1 && args.Length > 1) args = new[] { args.FirstOrDefault(a => parameters[0].ParameterType.IsInstanceOfType(a)) };
                m.Invoke(c, parameters.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                UnityHost.ReportException(e.InnerException);
            }
            return true;
        }

        static List<Component> Sorted(IEnumerable<Component> list)
        {
            return list.Select((c, i) => new { c, i }).OrderBy(x => Order(x.c)).ThenBy(x => x.i).Select(x => x.c).ToList();
        }

        static void Activate(IEnumerable<Component> list)
        {
            foreach (Component c in Sorted(list))
            {
                if (c.destroyed || c.go.asset || !c.go.activeInHierarchy) continue;
                if (!c.awoken)
                {
                    c.awoken = true;
                    Send(c, "Awake");
                }
                if (!c.destroyed && c.IsEnabled && c.go.activeInHierarchy && !c.enabledState)
                {
                    c.enabledState = true;
                    if (!c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
                    Send(c, "OnEnable");
                }
            }
        }

        static void Deactivate(IEnumerable<Component> list)
        {
            foreach (Component c in list.ToArray())
            {
                if (!c.enabledState) continue;
                c.enabledState = false;
                Send(c, "OnDisable");
            }
        }

        static List<Component> Hierarchy(GameObject go)
        {
            List<Component> list = new List<Component>(go.components);
            foreach (Transform child in go.transform.children) list.AddRange(Hierarchy(child.gameObject));
            return list;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.go.asset) return;
            components.Add(c);
            if (loading == 0 && c.go.activeInHierarchy) Activate(new[] { c });
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            if (go.asset || loading > 0 || wasActive == go.activeInHierarchy) return;
            if (go.activeInHierarchy) Activate(Hierarchy(go));
            else Deactivate(Hierarchy(go));
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.go.asset || loading > 0) return;
            if (b.enabled) Activate(new Component[] { b });
            else Deactivate(new Component[] { b });
        }

        /// <summary>Holds back the messages of the objects made until EndLoad, as a scene load does.</summary>
        internal static void BeginLoad() { loading++; }

        internal static void EndLoad()
        {
            if (--loading == 0) Activate(components.ToArray());
        }

        //////////////////////////////////////////////////////////////////////////
        // Instantiate

        internal static T Instantiate<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            if (src == null)
            {
                // An asset such as a ScriptableObject or a Material: a copy of its fields.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, true);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }

            int savedAsset = buildingAsset;
            buildingAsset = 0;
            BeginLoad();
            GameObject clone;
            try
            {
                List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
                clone = CloneObject(src, map, pairs);
                foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map, pair.Key.GetType().Assembly == typeof(Engine).Assembly);
                clone.name = src.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, worldPositionStays && !place);
                if (place)
                {
                    clone.transform.position = position;
                    clone.transform.rotation = rotation;
                }
            }
            finally
            {
                buildingAsset = savedAsset;
                loading--;
            }
            // Inside a scene load, while loading is above zero, the clone's Awake and OnEnable
            // wait for EndLoad; Unity sends them to an active clone before Instantiate returns.
            if (loading == 0) Activate(Hierarchy(clone));
            return (T)map[original];
        }

        static GameObject CloneObject(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject clone = new GameObject(src.name);
            clone.tag = src.tag;
            clone.layer = src.layer;
            clone.hideFlags = src.hideFlags;
            clone.activeSelfState = src.activeSelfState;
            map[src] = clone;

            Transform st = src.transform;
            if (st is RectTransform) clone.AddComponent<RectTransform>();
            Transform ct = clone.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            map[st] = ct;
            pairs.Add(new KeyValuePair<Component, Component>(st, ct));

            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = clone;
                clone.components.Add(copy);
                components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }

            foreach (Transform child in st.children)
            {
                GameObject childClone = CloneObject(child.gameObject, map, pairs);
                childClone.transform.SetParent(ct, false);
            }
            return clone;
        }

        static readonly HashSet<string> engineFields = new HashSet<string> { "go", "awoken", "started", "enabledState", "destroyed", "instanceId", "objectName", "children", "parentField", "localPositionField", "localRotationField", "localScaleField" };

        /// <summary>
        /// Copies what the engine serializes: for the project's classes, public and [SerializeField]
        /// fields of serializable types; for the stand-in's own, every field. References into the
        /// cloned hierarchy point at the copy.
        /// </summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool everyField)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineFields.Contains(f.Name) && t.Assembly == typeof(Engine).Assembly && (t == typeof(Object) || t == typeof(Component) || t == typeof(Transform))) continue;
                    bool copy = everyField || t.Assembly == typeof(Engine).Assembly
                        ? !f.IsInitOnly
                        : (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serializable(f.FieldType);
                    if (copy) f.SetValue(dst, CloneValue(f.GetValue(src), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            // Any struct counts as serializable here; Unity serializes a struct of the project
            // only when it carries [Serializable], so such fields are copied here where Unity
            // would leave them at their defaults.
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            Type t = value.GetType();
            if (value is Delegate d) return CloneDelegate(d, map);
            if (value is Object || value is string || t.IsPrimitive || t.IsEnum) return value;
            if (value is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object o in list) copy.Add(CloneValue(o, map));
                return copy;
            }
            if (value is IDictionary dict)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[e.Key] = CloneValue(e.Value, map);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>)) return Activator.CreateInstance(t, value);
            if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
                if (!t.IsValueType) CopyFields(value, copy, map, false);
                return copy;
            }
            return value;
        }

        /// <summary>
        /// A listener wired to the cloned hierarchy calls the copy, as the engine's persistent
        /// listeners do; a closure over it gets a copy of the closure.
        /// </summary>
        static Delegate CloneDelegate(Delegate d, Dictionary<object, object> map)
        {
            object target = d.Target;
            if (target == null || d.GetInvocationList().Length > 1) return d;
            object mapped;
            if (!map.TryGetValue(target, out mapped))
            {
                if (!target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) return d;
                mapped = Activator.CreateInstance(target.GetType(), true);
                foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object v = f.GetValue(target);
                    object m;
                    f.SetValue(mapped, v != null && map.TryGetValue(v, out m) ? m : v);
                }
            }
            return Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
        }

        //////////////////////////////////////////////////////////////////////////
        // Destroy

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0f) delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                List<Component> list = Hierarchy(go);
                Deactivate(list);
                foreach (Component c in list)
                {
                    if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
                }
                foreach (Component c in list)
                {
                    c.destroyed = true;
                    c.go.destroyed = true;
                    pendingStart.Remove(c);
                }
                Transform p = go.transform.parent;
                if (p != null) p.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (comp != null)
            {
                if (comp is Transform) throw new InvalidOperationException("Destroying the transform component is not permitted.");
                Deactivate(new[] { comp });
                if (comp.awoken) Send(comp, "OnDestroy");
                comp.destroyed = true;
                comp.go.components.Remove(comp);
                pendingStart.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void ProcessDestroys()
        {
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
            {
                if (delayedDestroy[i].Key <= Time.time)
                {
                    Destroy(delayedDestroy[i].Value, 0f);
                    delayedDestroy.RemoveAt(i);
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
            components.RemoveAll(c => c.destroyed);
        }

        //////////////////////////////////////////////////////////////////////////
        // The frame

        static void Broadcast(string message)
        {
            foreach (Component c in Sorted(components.Where(x => x.enabledState && x.started && Method(x.GetType(), message) != null)))
            {
                if (c.enabledState && !c.destroyed) Send(c, message);
            }
        }

        static void RunStarts()
        {
            foreach (Component c in Sorted(pendingStart.ToArray()))
            {
                if (c.destroyed) { pendingStart.Remove(c); continue; }
                if (!c.enabledState) continue;
                pendingStart.Remove(c);
                c.started = true;
                Send(c, "Start");
            }
        }

        internal static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // Time.deltaTime is dt times timeScale with no cap; Unity limits it to
            // Time.maximumDeltaTime.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            RunStarts();

            fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // No cap on fixed steps per frame: a long dt runs every step it covers, while Unity
            // stops at Time.maximumDeltaTime. With fixedDeltaTime 0.02 and dt 0.05, two steps run
            // and 0.01 carries over.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                foreach (Rigidbody rb in components.OfType<Rigidbody>().ToArray())
                {
                    if (!rb.destroyed && rb.go.activeInHierarchy) rb.Simulate(Time.fixedDeltaTime);
                }
            }
            Time.deltaTime = frameDelta;

            Broadcast("Update");
            Broadcast("LateUpdate");

            foreach (Camera cam in components.OfType<Camera>().Where(x => x.enabledState).ToArray())
            {
                foreach (Component c in cam.go.components.ToArray())
                {
                    if (c.enabledState) Send(c, "OnRenderImage", cam.sourceTexture, (RenderTexture)null);
                }
            }

            // Destroys run after OnRenderImage here, so a component destroyed this frame still
            // gets its render message; Unity finishes destroys after the update loop and before
            // rendering.
            ProcessDestroys();
            Input.EndFrame();

            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                LoadSceneNow(name);
            }
        }

        internal static void LoadSceneNow(string name)
        {
            Action builder;
            if (!sceneBuilders.TryGetValue(name, out builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }

            foreach (GameObject root in roots.ToArray())
            {
                if (!root.dontDestroyOnLoad) DestroyNow(root);
            }
            pendingDestroy.RemoveAll(o => o == null);
            components.RemoveAll(c => c.destroyed);
            activeScene = name;
            BeginLoad();
            try
            {
                builder();
            }
            finally
            {
                EndLoad();
            }
        }
    }
}

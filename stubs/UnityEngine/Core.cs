// Stand-in for the Unity engine's core object model (UnityEngine.CoreModule): plain objects, no engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object x ? this == x : o is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";
        internal Object CloneRaw() => (Object)MemberwiseClone();

        // Destruction is deferred to the end of the frame (after LateUpdate), or to t seconds later.
        public static void Destroy(Object obj, float t = 0f) { if (obj) EngineLoop.pendingDestroys.Add((obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) { if (obj) DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) c.Kill(active);
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                go.transform.parentField?.children.Remove(go.transform);
                go.transform.destroyed = true;
                GameObject.registry.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                c.Kill(c.gameObject != null && c.gameObject.activeInHierarchy);
                c.gameObject?.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Unity accepts only a root GameObject or a component on one and warns otherwise. This
        /// stub instead marks the root of whatever hierarchy the given object sits in.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject g) return (T)(Object)GameObject.CloneHierarchy(g, new Dictionary<Object, Object>());
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                GameObject.CloneHierarchy(c.gameObject, map);
                return (T)map[c];
            }
            // Any other asset, such as a ScriptableObject or a Material, is copied field by field,
            // so a list or other reference-typed field stays shared with the original. Unity gives
            // the copy its own serialized data.
            var o = (T)original.CloneRaw();
            o.name = original.name + "(Clone)";
            return o;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => SceneObjects(!includeInactive).OfType<T>().ToArray();

        internal static IEnumerable<Object> SceneObjects(bool activeOnly)
        {
            foreach (var go in GameObject.registry.ToArray())
            {
                if (activeOnly && !go.activeInHierarchy) continue;
                yield return go;
                foreach (var c in go.components) yield return c;
            }
        }
    }

    public class Component : Object
    {
        // A property as in Unity, so code copying a component's fields by reflection does not move it to another object.
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject?.name; set { if (gameObject != null) gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal void Kill(bool wasActive)
        {
            if (this is MonoBehaviour mb && mb.awoken)
            {
                if (wasActive && mb.enabled) EngineLoop.Send(mb, "OnDisable");
                EngineLoop.Send(mb, "OnDestroy");
            }
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject != null && gameObject.activeInHierarchy)
                    EngineLoop.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.Start(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = "";
            EngineLoop.Send(o, "Awake");
            EngineLoop.Send(o, "OnEnable");
            return o;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root => parentField == null ? this : parentField.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        // By index, as in Unity: a child removed during the walk moves the next one into its place.
        public IEnumerator GetEnumerator() { for (int i = 0; i < childCount; i++) yield return GetChild(i); }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            for (var t = p; t != null; t = t.parentField) if (t == this) { Debug.LogError("Cannot parent a transform under its own child."); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            GameObject.ChangeActivation(gameObject, () =>
            {
                parentField?.children.Remove(this);
                parentField = p;
                p?.children.Add(this);
            });
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        static float Div(float a, float b) => Math.Abs(b) < 1e-12f ? 0 : a / b;

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        /// <summary>
        /// Unlike Unity, this multiplies the scales axis by axis and ignores rotations in between.
        /// With a parent scaled (2,1,1) and a child of scale (1,1,1) turned 90° about z, this gives
        /// (2,1,1), where Unity reports about (1,2,1).
        /// </summary>
        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentField == null ? v : parentField.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(localRotation) * ((parentField == null ? p : parentField.InverseTransformPoint(p)) - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// A plain stored value here; Unity's RectTransform.rect is read-only and worked out from
        /// its anchors, pivot and size.
        /// </summary>
        public Rect rect { get; set; }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> registry = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool activeSelfField = true, keepOnLoad, inScene = true;
        public Transform transform;
        public int layer;
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            registry.Add(this);
        }

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && inScene && activeSelfField && (transform.parentField == null || transform.parentField.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value != activeSelfField) ChangeActivation(this, () => activeSelfField = value);
        }

        // Runs change, then sends Awake/OnEnable or OnDisable to the behaviours whose GameObject's activeInHierarchy flipped.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var before = new List<(GameObject go, bool was)>();
            void Collect(Transform t) { before.Add((t.gameObject, t.gameObject.activeInHierarchy)); foreach (var c in t.children) Collect(c); }
            Collect(root.transform);
            change();
            foreach (var (go, was) in before)
            {
                if (go.activeInHierarchy == was) continue;
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (was) { if (mb.enabled && mb.awoken) EngineLoop.Send(mb, "OnDisable"); }
                    else Activate(mb);
                }
            }
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; EngineLoop.Send(mb, "Awake"); }
            if (mb.enabled && mb && mb.gameObject.activeInHierarchy) EngineLoop.Send(mb, "OnEnable");
        }

        public T AddComponent<T>() where T : Component
        {
            var type = typeof(T);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && components.Any(type.IsInstanceOfType))
            {
                Debug.LogWarning($"Can't add component '{type.Name}' to {name} because such a component is already added.");
                return null;
            }
            var c = (T)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
                var old = transform;
                t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
                t.parentField = old.parentField; t.children = old.children;
                if (old.parentField != null) old.parentField.children[old.parentField.children.IndexOf(old)] = t;
                foreach (var ch in t.children) ch.parentField = t;
                components[components.IndexOf(old)] = t;
                old.destroyed = true;
                transform = t;
                return c;
            }
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) Activate(mb);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                list.AddRange(g.components.OfType<T>());
                foreach (var c in g.transform.children) Walk(c.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }

        // A path "a/b/c" matches an active object c whose parent is b whose parent is a; a leading '/' makes a a root.
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            var parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (var go in registry)
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transform;
                int i = parts.Length - 2;
                for (; i >= 0; i--) { t = t.parentField; if (t == null || t.name != parts[i]) break; }
                if (i < 0 && (!rooted || t.parentField == null)) return go;
            }
            return null;
        }

        // The engine's built-in primitive: a mesh of the primitive's extent (its corners), a renderer with the default material, and its collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Vector3 size = type == PrimitiveType.Plane ? new Vector3(10, 0, 10) : type == PrimitiveType.Quad ? new Vector3(1, 1, 0)
                : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1, 2, 1) : Vector3.one;
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++) corners[i] = Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            var mesh = new Mesh { name = type.ToString(), vertices = corners };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }

        internal static GameObject CloneHierarchy(GameObject original, Dictionary<Object, Object> map)
        {
            var root = CloneTree(original, map);
            // Only fields holding a single Object or an Object array are pointed into the clone. A
            // List of references stays the very list of the original, while Unity remaps
            // serialized lists too.
            foreach (var pair in map)
                if (pair.Value is Component c)
                    for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (f.GetValue(c) is Object o && map.TryGetValue(o, out var copy)) f.SetValue(c, copy);
                            // An array of references (e.g. Player.hmdTransforms) is the clone's own, pointing into the clone.
                            else if (f.GetValue(c) is Object[] arr)
                            {
                                var own = (Object[])arr.Clone();
                                for (int i = 0; i < own.Length; i++) if (!(own[i] is null) && map.TryGetValue(own[i], out var e)) own[i] = e;
                                f.SetValue(c, own);
                            }
                        }
            root.name = original.name + "(Clone)";
            root.transform.parentField = null;
            root.transform.localPosition = original.transform.position;
            root.transform.localRotation = original.transform.rotation;
            foreach (var go in map.Values.OfType<GameObject>().ToArray())
                if (go.activeInHierarchy) foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) Activate(mb);
            return root;
        }

        static GameObject CloneTree(GameObject o, Dictionary<Object, Object> map)
        {
            var go = (GameObject)o.CloneRaw();
            go.components = new List<Component>();
            go.inScene = true;
            go.keepOnLoad = false;
            map[o] = go;
            registry.Add(go);
            foreach (var c in o.components)
            {
                // The copy takes every field of the original, including private unserialized ones
                // and runtime state. Unity's Instantiate copies only serialized fields and leaves
                // the rest at their initial values.
                var cc = (Component)c.CloneRaw();
                if (cc is MonoBehaviour mb) mb.awoken = mb.started = false;
                // As in Unity, a clone shares the original's material until its own .material makes its own copy.
                if (cc is Renderer r) r.sharedMaterial = r.sharedMaterial;
                go.components.Add(cc);
                map[c] = cc;
            }
            go.transform = (Transform)map[o.transform];
            go.transform.children = new List<Transform>();
            foreach (var child in o.transform.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.parentField = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DisallowMultipleComponent : Attribute { }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}

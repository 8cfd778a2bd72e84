// Stand-in for the Unity engine's object model (UnityEngine): objects with Unity's null rules,
// game objects, components, the hierarchy, Instantiate and Destroy, and the message loop that the
// engine runs each frame. It renders nothing. EngineHost is the host's side: the start and the
// tests build scenes with it and run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// The bounds are dropped and nothing clamps the field; Unity's RangeAttribute keeps them in
    /// its min and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    /// <summary>
    /// The type is not stored, and AddComponent never reads this attribute, so required components
    /// are not added as Unity adds them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>A host entry of the engine's old master server list; the lobby rows only hold one.</summary>
    public sealed class HostData { }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    /// <summary>Base of everything the engine owns; a destroyed object equals null.</summary>
    public class Object
    {
        static int nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] readonly int id = ++nextId;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldSpace) where T : Object => (T)Instantiate((Object)original, parent, worldSpace);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) EngineHost.destroyQueue.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object marks its whole root as persistent here, while Unity accepts only
            // root objects and warns for others.
            if (go) go.transform.root.gameObject.persistent = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineHost.Objects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go.components.Where(type.IsInstanceOfType));
            }
            return found.ToArray();
        }
    }

    /// <summary>An object of the engine's that is no scene object, made by CreateInstance.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type);
            so.name = "";
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool asset, persistent;
        bool active = true;
        string tagName = "Untagged";

        public int layer { get; set; }
        public bool isStatic { get; set; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            EngineHost.all.Add(this);
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(t);
            foreach (var c in components) if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
        }
        internal GameObject(string name, bool bare) { this.name = name; EngineHost.all.Add(this); }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) { if (components.Count > 0 && components[0] is Transform) components[0] = t; else components.Insert(0, t); }
            else components.Add(c);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isAsset => transform.root.gameObject.asset;
        public string tag
        {
            get => tagName;
            set { if (!TagManager.tags.Contains(value)) throw new UnityException("Tag: " + value + " is not defined."); tagName = value; }
        }
        /// <summary>
        /// An undefined tag just gives false here, where Unity logs an error.
        /// </summary>
        public bool CompareTag(string tag) => tagName == tag;

        internal void SetActiveQuiet(bool value) => active = value;
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            EngineHost.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var old = transform; var rt = new RectTransform();
                rt.TakeOver(old); Attach(rt); return rt;
            }
            if (typeof(UI.Graphic).IsAssignableFrom(type) && !(transform is RectTransform)) AddComponent(typeof(RectTransform)); // as the engine's graphics require
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (activeInHierarchy && !isAsset) EngineHost.Wake(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.components.Where(type.IsInstanceOfType));
                foreach (var c in t.children.ToArray()) Walk(c);
            }
            Walk(transform);
            return found.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
            return default;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in components.ToArray())
                    if (!c.destroyed) received |= Messages.Call(c, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (var go in EngineHost.Objects)
                if (go.activeInHierarchy && (name.Contains('/') ? go.transform.Path().EndsWith(name.TrimStart('/')) : go.name == name)) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        /// <summary>
        /// An undefined tag gives an empty array here, while Unity throws a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineHost.Objects.Where(g => g.activeInHierarchy && g.tagName == tag).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        [NonSerialized] internal bool awoken, enableCalled, started;

        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => owner.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public void SendMessage(string methodName) => owner.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (owner == null || !awoken || !owner.activeInHierarchy) return;
                if (value) EngineHost.Enable(this); else EngineHost.Disable(this);
            }
        }
        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<(string method, float time, float repeat)> invokes = new List<(string, float, float)>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; coroutines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.Runs(routine)).ToArray()) StopCoroutine(c);
        }
        public void StopCoroutine(string methodName)
        {
            // Stops any coroutine whose iterator comes from a method of that name, however it was
            // started; Unity's string form stops only coroutines started with
            // StartCoroutine(string).
            foreach (var c in coroutines.Where(c => c.method == methodName).ToArray()) StopCoroutine(c);
        }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) StopCoroutine(c); }

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add((methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => invokes.Clear();
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        [NonSerialized] internal Vector3 localPos = Vector3.zero, scale = Vector3.one;
        [NonSerialized] internal Quaternion localRot = Quaternion.identity;

        internal void TakeOver(Transform old)
        {
            localPos = old.localPos; localRot = old.localRot; scale = old.scale;
            parentT = old.parentT; children = old.children;
            if (parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
            foreach (var c in children) c.parentT = this;
        }

        internal string Path() => parentT == null ? name : parentT.Path() + "/" + name;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        // As the engine does, a zero quaternion set as a rotation is taken as no rotation.
        public Quaternion localRotation { get => localRot; set => localRot = Quaternion.Dot(value, value) < 1e-12f ? Quaternion.identity : value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Vector3 lossyScale => parentT == null ? scale : Vector3.Scale(parentT.lossyScale, scale);
        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.TransformPoint(localPos);
            set => localPos = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Enumerates a copy of the child list, so reparenting or destroying children inside a
        /// foreach still visits every original child. Unity's enumerator reads the live list and
        /// can skip children moved away during the loop.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 lossy = lossyScale;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                if (p != null) { var ps = p.lossyScale; scale = new Vector3(lossy.x / ps.x, lossy.y / ps.y, lossy.z / ps.z); }
                else scale = lossy;
            }
            EngineHost.ActivationChanged(gameObject, was);
        }
        internal void SetParentQuiet(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            parentT = p; p.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }
        public void SetSiblingIndex(int index) { if (parentT != null) { parentT.children.Remove(this); parentT.children.Insert(Math.Min(index, parentT.children.Count), this); } }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        public Transform FindChild(string n) => Find(n);
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale; var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }

        public void Translate(Vector3 translation) => position += TransformDirection(translation);
        public void Rotate(Vector3 eulers) => localRot = localRot * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These are plain fields, so setting anchoredPosition, sizeDelta or the anchors moves and
        /// resizes nothing. In Unity, anchoredPosition and sizeDelta drive the transform's local
        /// position and size.
        /// </summary>
        public Vector2 anchoredPosition, sizeDelta, anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The size here is sizeDelta alone. Unity adds the parent's size times anchorMax minus
        /// anchorMin, so stretched anchors give a different rect there.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>Finds and calls the engine's messages by name, private ones too, as the engine does.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo[]> cache = new Dictionary<(Type, string, int), MethodInfo[]>();

        /// <summary>The type's methods of that name with at most maxParameters parameters, most derived first; Photon's RPCs use it too.</summary>
        internal static MethodInfo[] Find(Type type, string name, int maxParameters = 1)
        {
            if (cache.TryGetValue((type, name, maxParameters), out var m)) return m;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(mi => mi.Name == name && mi.GetParameters().Length <= maxParameters && !list.Any(o => o.GetBaseDefinition() == mi.GetBaseDefinition())));
            return cache[(type, name, maxParameters)] = list.ToArray();
        }

        internal static bool Has(object target, string name) => Find(target.GetType(), name).Length > 0;

        internal static void Invoke(object target, string name)
        {
            // When no parameterless method exists, a one-parameter method is called with a null
            // argument; Unity's Invoke calls only parameterless methods.
            var mi = Find(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0) ?? Find(target.GetType(), name).FirstOrDefault();
            if (mi != null) Run(target, mi, null);
        }

        static object Run(object target, MethodInfo mi, object arg)
        {
            var ps = mi.GetParameters();
            try { return mi.Invoke(target, ps.Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        /// <summary>Calls the message; an IEnumerator result (Start, OnTrigger...) runs as a coroutine.</summary>
        internal static bool Call(object target, string name, object arg = null, bool withArg = false)
        {
            var methods = Find(target.GetType(), name);
            var mi = methods.FirstOrDefault(x => x.GetParameters().Length == 1 && withArg && (arg == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
                     ?? methods.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (mi == null) return false;
            var result = Run(target, mi, arg);
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            return true;
        }
    }

    /// <summary>Copies an object with its children and components, re-pointing references inside the copy.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType());
                CopyFields(so, copy, new Dictionary<object, object> { [so] = copy });
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject Make(Transform t, Transform newParent)
            {
                var go = new GameObject(t.name, true) { layer = t.gameObject.layer };
                go.tag = t.gameObject.tag;
                if (!t.gameObject.activeSelf) go.SetActiveQuiet(false);
                map[t.gameObject] = go;
                foreach (var c in t.gameObject.components)
                {
                    var nc = (Component)Activator.CreateInstance(c.GetType());
                    map[c] = nc;
                    go.Attach(nc);
                }
                var nt = go.transform;
                nt.localPos = t.localPos; nt.localRot = t.localRot; nt.scale = t.scale;
                if (newParent != null) { nt.parentT = newParent; newParent.children.Add(nt); }
                foreach (var child in t.children) Make(child, nt);
                return go;
            }
            var root = Make(source.transform, null);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            root.name = source.name + "(Clone)";
            if (position.HasValue) { root.transform.localPos = position.Value; root.transform.localRot = rotation.Value; }
            else if (worldSpace) { root.transform.localPos = source.transform.position; root.transform.localRot = source.transform.rotation; }
            if (parent != null) root.transform.SetParentQuiet(parent, position.HasValue || worldSpace);
            EngineHost.WakeTree(root);
            return original is GameObject ? root : (Object)map[original];
        }

        /// <summary>
        /// Every instance field declared in this stub's assembly counts, including private ones
        /// without SerializeField. Unity's Instantiate copies only serialized fields and leaves the
        /// others at their initial values.
        /// </summary>
        static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute)) &&
            (f.DeclaringType.Assembly == typeof(Cloner).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField)));

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v is Delegate d) return CopyListener(d, map);
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object) return v;
            var type = v.GetType();
            if (type.IsValueType) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) nl.Add(Copy(e, map));
                return nl;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)v) nd[Copy(e.Key, map)] = Copy(e.Value, map);
                return nd;
            }
            // Classes of this stub's assembly are deep-copied even without Serializable. Unity
            // does not serialize such a field, so its copy keeps the field's initial value.
            if (type.IsSerializable || type.Assembly == typeof(Cloner).Assembly)
            {
                var n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                // The copy is registered before its fields are filled, so cycles and an object
                // reached through two fields stay shared in the clone. Unity serializes plain
                // classes by value, giving each field its own copy.
                map[v] = n;
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsStatic) f.SetValue(n, Serialized(f) ? Copy(f.GetValue(v), map) : f.GetValue(v));
                return n;
            }
            // Any other reference type, such as a HashSet, is shared between original and clone
            // here. Unity does not serialize it, so the clone would get the field's initial value.
            return v;
        }

        // A listener on an object inside the copy calls the copy, as the engine re-points persistent calls
        // (their target and object argument); a closure is copied with its captured objects re-pointed.
        static Delegate CopyListener(Delegate d, Dictionary<object, object> map)
        {
            object target = d.Target;
            if (target == null || d.GetInvocationList().Length > 1) return d;
            if (!map.TryGetValue(target, out var mapped))
            {
                var type = target.GetType();
                if (!type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) return d;
                var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (!fields.Any(f => f.GetValue(target) is object o && map.ContainsKey(o))) return d;
                mapped = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                foreach (var f in fields) f.SetValue(mapped, f.GetValue(target) is object o && map.TryGetValue(o, out var m) ? m : f.GetValue(target));
            }
            return Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
        }
    }

    public static partial class Physics
    {
        internal static void Step(float dt) => StepImpl(dt);
        static partial void StepImpl(float dt);
    }

    /// <summary>The host's side of the engine: scenes are built and frames run through it.</summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static int building;
        public static bool QuitRequested { get; internal set; }

        /// <summary>Live scene objects (prefabs excluded), in creation order.</summary>
        public static IEnumerable<GameObject> Objects
        {
            get { all.RemoveAll(g => g.destroyed); return all.Where(g => !g.isAsset).ToList(); }
        }

        public static void Reset()
        {
            foreach (var go in all.ToList()) go.destroyed = true;
            foreach (var go in all.ToList()) foreach (var c in go.components) c.destroyed = true;
            all.Clear(); destroyQueue.Clear(); building = 0; QuitRequested = false;
            Time.Reset(); Input.Reset(); Resources.Reset(); SceneManager.Reset(); Debug.Logged.Clear();
            Random.InitState(1); // a reset engine repeats its runs
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.Reset(); Advertisements.Advertisement.Reset();
            Purchasing.StoreStandIn.Reset(); RCC_Settings.Reset();
            Application.platform = RuntimePlatform.WindowsPlayer;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        /// <summary>Runs build with Awake and OnEnable held back until it returns, as a scene load does.</summary>
        public static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { building--; }
            if (building == 0) foreach (var go in Objects.Where(g => g.transform.parent == null)) WakeTree(go);
        }

        public static GameObject MakeAsset(GameObject go) { go.transform.root.gameObject.asset = true; return go; }

        internal static void WakeTree(GameObject go)
        {
            if (building > 0 || !go.activeInHierarchy || go.isAsset) return;
            foreach (var c in go.components.ToArray()) if (!c.destroyed && go.activeInHierarchy) Wake(c);
            foreach (var t in go.transform.children.ToArray()) WakeTree(t.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (building > 0) return;
            if (!c.awoken) { c.awoken = true; Messages.Call(c, "Awake"); }
            if (c is Behaviour b && b.enabled && !c.enableCalled && !c.destroyed && c.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (building > 0 || b.enableCalled) return;
            b.enableCalled = true;
            Messages.Call(b, "OnEnable");
        }

        internal static void Disable(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            Messages.Call(c, "OnDisable");
        }

        static void SleepTree(GameObject go, bool stopCoroutines)
        {
            foreach (var c in go.components.ToArray())
            {
                Disable(c);
                if (stopCoroutines && c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var t in go.transform.children.ToArray())
                if (t.gameObject.activeSelf) SleepTree(t.gameObject, stopCoroutines);
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || go.isAsset) return;
            if (now) WakeTree(go); else SleepTree(go, true);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) SleepTree(go, true);
                DestroyTree(go);
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                Disable(c);
                if (c.awoken) Messages.Call(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
                if (c.awoken) Messages.Call(c, "OnDestroy");
                c.destroyed = true;
            }
            foreach (var t in go.transform.children.ToArray()) DestroyTree(t.gameObject);
            go.destroyed = true;
        }

        internal static void UnloadScene()
        {
            foreach (var go in Objects.Where(g => g.transform.parent == null && !g.persistent).ToList()) DestroyNow(go);
        }

        static IEnumerable<Component> Live(Func<Component, bool> filter)
        {
            foreach (var go in Objects)
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (!c.destroyed && c.awoken && (!(c is Behaviour b) || b.enabled) && filter(c)) yield return c;
        }

        static void Send(string message)
        {
            foreach (var c in Live(c => Messages.Has(c, message)).ToList())
                if (!c.destroyed && c.started && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Messages.Call(c, message);
        }

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += dt) Frame(dt);
        }

        /// <summary>One frame of the engine's loop.</summary>
        public static void Frame(float dt = 0.02f)
        {
            DestroyDue(); // what the host's own calls (clicks) destroyed goes before this frame's physics, as in the engine
            Time.Advance(dt);
            foreach (var c in Live(c => !c.started).ToList())
            {
                c.started = true;
                Messages.Call(c, "Start");
            }
            // FixedUpdate runs once per frame here, using that frame's dt. Unity runs it zero or
            // more times per frame at a fixed timestep.
            if (Time.deltaTime > 0)
            {
                Send("FixedUpdate");
                Physics.Step(Time.deltaTime);
            }
            Send("Update");
            RunInvokes();
            RunCoroutines();
            Send("LateUpdate");
            DestroyDue();
            SceneManager.EndOfFrame();
            Input.EndFrame();
        }

        static void DestroyDue()
        {
            foreach (var d in destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        static void RunInvokes()
        {
            foreach (var go in Objects)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                    for (int i = 0; i < mb.invokes.Count; i++)
                    {
                        var inv = mb.invokes[i];
                        if (inv.time > Time.time || mb.destroyed) continue;
                        if (inv.repeat >= 0) mb.invokes[i] = (inv.method, inv.time + Math.Max(inv.repeat, 1e-3f), inv.repeat);
                        else mb.invokes.RemoveAt(i--);
                        if (Messages.Has(mb, inv.method)) Messages.Invoke(mb, inv.method);
                        else Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called.");
                    }
        }

        static void RunCoroutines()
        {
            foreach (var go in Objects)
                if (go.activeInHierarchy)
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                        foreach (var co in mb.coroutines.ToArray())
                            if (!co.done && co.Ready()) co.Step();
        }
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string method;
        object waiting;
        float until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            method = routine.GetType().Name.Split('>')[0].TrimStart('<');
        }

        internal bool Runs(IEnumerator routine) => stack.Contains(routine);

        internal bool Ready()
        {
            switch (waiting)
            {
                case WaitForSeconds _: return Time.time >= until;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal void Step()
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; stack.Clear(); break; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waiting = y;
                if (y is WaitForSeconds ws) until = Time.time + ws.seconds;
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    internal static class TagManager
    {
        internal static readonly List<string> tags = new List<string>();
        internal static readonly List<string> layers = new List<string>();
        static TagManager()
        {
            // Tags and layers come only from this file, read once on first use. Unity's built-in
            // tags such as Untagged exist here only if the file lists them. The tag setter, and
            // therefore every Instantiate, throws for a tag the file lacks.
            var path = System.IO.Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.json");
            using var doc = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(path));
            foreach (var t in doc.RootElement.GetProperty("tags").EnumerateArray()) tags.Add(t.GetString());
            foreach (var l in doc.RootElement.GetProperty("layers").EnumerateArray()) layers.Add(l.GetString());
        }
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
        public static int NameToLayer(string layerName) => TagManager.layers.IndexOf(layerName);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        /// <summary>
        /// Cloner copies this field because the class lives in this stub's assembly, so listeners
        /// added with AddListener survive Instantiate, re-pointed to the copy. Unity copies only
        /// persistent listeners, so a clone there starts with no runtime ones.
        /// </summary>
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

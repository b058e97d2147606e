// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, ScriptableObject) and its player loop. Not the engine: only what the game calls,
// written from its callers. StandInPlayer runs the frames that Unity's player would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return ReferenceEquals(this, other) || other == null && IsNull(this); }

        public override int GetHashCode() { return base.GetHashCode(); }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        /// <summary>Destroys at the end of the current frame, as Unity does.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !StandInPlayer.destroyQueue.Contains(obj)) StandInPlayer.destroyQueue.Add(obj);
        }

        /// <summary>
        /// This does nothing in this stub, whereas Unity keeps the object alive across scene loads;
        /// StandInPlayer.Reset destroys every root scene object whether or not it was passed here.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in StandInPlayer.sceneObjects.ToArray())
            {
                if (!go.activeInHierarchy || !go.inScene) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object Instantiate(Object original) { return StandInPlayer.Clone(original, null); }

        public static T Instantiate<T>(T original) where T : Object { return (T)StandInPlayer.Clone(original, null); }

        public static Object Instantiate(Object original, Transform parent) { return StandInPlayer.Clone(original, parent); }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }
    }

    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        private bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            AddComponentInternal(typeof(Transform), false);
            StandInPlayer.sceneObjects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>An object under a registered prefab is an asset: it gets no Awake, Start or Update.</summary>
        internal bool inScene { get { return !transform.root.gameObject.isAsset; } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            // Activating only awakes components that were never awoken, and deactivating only
            // drops the coroutines of this tree; unlike Unity, neither sends OnEnable or
            // OnDisable.
            if (value) StandInPlayer.AwakeTree(this);
            else StandInPlayer.StopTreeCoroutines(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) { return AddComponentInternal(type, true); }

        private Component AddComponentInternal(Type type, bool awake)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (awake && activeInHierarchy && inScene) StandInPlayer.Awake(c);
            return c;
        }

        internal void AttachClone(Component c)
        {
            c.owner = this;
            if (c is Transform) components[0] = c; else components.Add(c);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

        /// <summary>
        /// Children are searched whether they are active or not, unlike Unity, whose
        /// GetComponentInChildren skips inactive objects by default.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform)
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>
        /// A method that no component has is passed over silently here, whereas Unity's SendMessage
        /// by default logs an error when there is no receiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToArray()) StandInPlayer.Invoke(c, methodName, value);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }

        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }

        public void SendMessage(string methodName, object value = null) { owner.SendMessage(methodName, value); }

        /// <summary>Copies this component's serialised state from a prefab's component (Instantiate).</summary>
        internal virtual void CopyFrom(Component source, Func<object, object> remap)
        {
            for (var t = GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Component).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields of game scripts are never copied, even with SerializeField,
                    // and public ones are copied whatever their type, whereas Unity's Instantiate
                    // copies just the fields it can serialise.
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engineType && !f.IsPublic) continue;
                    f.SetValue(this, remap(f.GetValue(source)));
                }
            }
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            // Only OnEnabledChanged follows a change; unlike Unity, no OnEnable or OnDisable
            // message reaches the script.
            set { if (isEnabled != value) { isEnabled = value; OnEnabledChanged(); } }
        }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }

        internal virtual void OnEnabledChanged() { }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return StandInPlayer.StartCoroutine(this, routine); }

        public void StopAllCoroutines() { StandInPlayer.coroutines.RemoveAll(c => c.owner == this); }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal object wait;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent)
        {
            // The local position is kept, so the world position moves with the new parent, whereas
            // Unity's SetParent keeps the world position by default.
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        /// <summary>
        /// Only direct children match, by whole name; unlike Unity, a path such as a/b is not
        /// followed.
        /// </summary>
        public Transform Find(string childName) { return children.FirstOrDefault(c => c.name == childName); }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        /// <summary>World position; the stand-in ignores the parents' rotation and scale.</summary>
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        /// <summary>Turns the object about the axis through its own position, angle in degrees.</summary>
        public void RotateAround(Vector3 axis, float angle) { eulerAngles = eulerAngles + axis.normalized * angle; }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            var s = (Transform)source;
            localPosition = s.localPosition;
            localScale = s.localScale;
            eulerAngles = s.eulerAngles;
        }
    }

    /// <summary>
    /// The stand-in's player loop: Awake when an object becomes active, Start before its first Update, then
    /// Update, FixedUpdate and coroutines each frame, and destruction at the frame's end.
    /// </summary>
    public static class StandInPlayer
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static bool QuitRequested { get; set; }

        /// <summary>Holds a key down for the next frame.</summary>
        public static void HoldKey(KeyCode key) { heldKeys.Add(key); }

        /// <summary>Destroys every scene object and clears the loop, for a new scene.</summary>
        public static void Reset()
        {
            foreach (var go in sceneObjects.ToArray()) if (go.inScene && go.transform.parent == null) Object.Destroy(go);
            FlushDestroyed();
            coroutines.Clear();
            heldKeys.Clear();
            QuitRequested = false;
            Time.Reset();
        }

        public static void RunFrame()
        {
            Time.Advance();
            foreach (var b in Behaviours()) if (!b.started) { b.started = true; Invoke(b, "Start"); }
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
            // times on its fixed timestep; no LateUpdate is ever sent.
            foreach (var b in Behaviours()) if (b.started) Invoke(b, "FixedUpdate");
            foreach (var go in sceneObjects.ToArray())
                if (go.activeInHierarchy && go.inScene && go.GetComponent(typeof(Rigidbody2D)) is Rigidbody2D body) body.Step();
            foreach (var b in Behaviours()) if (b.started) Invoke(b, "Update");
            foreach (var c in coroutines.ToArray()) if (!c.owner.destroyed && c.owner.isActiveAndEnabled) Step(c);
            coroutines.RemoveAll(c => c.finished || c.owner.destroyed);
            heldKeys.Clear();
            FlushDestroyed();
        }

        /// <summary>Sends a message (a Unity or NGUI event such as OnApplicationPause) to every active object.</summary>
        public static void Broadcast(string methodName, object value = null)
        {
            foreach (var b in Behaviours()) Invoke(b, methodName, value);
        }

        private static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in sceneObjects.ToArray())
                if (go.activeInHierarchy && go.inScene)
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour b && b.enabled && !b.destroyed) list.Add(b);
            return list;
        }

        internal static MethodInfo FindMethod(Type type, string methodName)
        {
            if (methods.TryGetValue((type, methodName), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
            methods[(type, methodName)] = found;
            return found;
        }

        internal static void Invoke(Component c, string methodName, object value = null)
        {
            var m = FindMethod(c.GetType(), methodName);
            if (m == null || c.destroyed) return;
            var ps = m.GetParameters();
            try
            {
                object result = m.Invoke(c, ps.Length == 0 ? null : new[] { value });
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour b && !b.awoken) { b.awoken = true; Invoke(b, "Awake"); }
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy || !go.inScene) return;
            foreach (var c in go.components.ToArray()) Awake(c);
            foreach (Transform child in go.transform) AwakeTree(child.gameObject);
        }

        internal static void StopTreeCoroutines(GameObject go)
        {
            coroutines.RemoveAll(c => c.owner.gameObject == go || IsUnder(c.owner.transform, go.transform));
        }

        private static bool IsUnder(Transform t, Transform ancestor)
        {
            for (; t != null; t = t.parent) if (t == ancestor) return true;
            return false;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            var wait = c.wait;
            if (wait != null)
            {
                if (wait is float until && Time.time < until) return;
                if (wait is WWW www && !www.isDone) return;
                if (wait is Coroutine inner && !inner.finished) return;
                c.wait = null;
            }
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                if (!top.MoveNext()) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) c.wait = Time.time + w.seconds;
                else if (y is WWW || y is Coroutine) c.wait = y;
                return;
            }
            c.finished = true;
        }

        private static void FlushDestroyed()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        private static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyNow(c);
                go.transform.SetParent(null);
                go.destroyed = true;
                sceneObjects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    coroutines.RemoveAll(r => r.owner == b);
                    if (b.awoken) Invoke(b, "OnDestroy");
                }
                c.destroyed = true;
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        /// <summary>Instantiate: a deep copy of the hierarchy, with references inside it pointed at the copies.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            var sourceRoot = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(sourceRoot, map);
            copy.transform.SetParent(parent);
            foreach (var pair in map)
                if (pair.Key is Component sc) ((Component)pair.Value).CopyFrom(sc, v => Remap(v, map));
            // The (Clone) suffix is added only when no parent is given, whereas Unity adds it to
            // every instantiated copy.
            copy.name = sourceRoot.name + (parent == null ? "(Clone)" : "");
            AwakeTree(copy);
            return original is Component ? map[original] : copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            foreach (var c in source.components)
            {
                var cc = c is Transform ? copy.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) copy.AttachClone(cc);
                map[c] = cc;
                if (c is Behaviour sb) ((Behaviour)cc).enabled = sb.enabled;
            }
            foreach (Transform child in source.transform) CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Array array)
            {
                var result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(Remap(array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) result.Add(Remap(item, map));
                return result;
            }
            return value;
        }
    }
}

// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform): a plain object tree whose life cycle Host drives. No rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Models Unity objects as a plain tree: each GameObject registers with Host when constructed
    /// and holds a component list, while Transform keeps the parent and child links. Destroy only
    /// queues the object for Host, and a destroyed object compares equal to null. Instantiate
    /// copies a hierarchy and creates fresh components by reflection. It copies their public or
    /// SerializeField fields, remaps references into the source hierarchy onto the copies, then
    /// hands the clone to Host's Awake pass.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        private string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        // 破棄済みのオブジェクトは null と等しい (Unity と同じ)
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }

        public override bool Equals(object o) { return ReferenceEquals(this, o); }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return Clone(original, null, true, null); }

        /// <summary>
        /// The rotation argument is ignored here; Unity applies it to the clone.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Clone(original, null, true, position); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Clone(original, parent, false, null); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return Clone(original, parent, worldPositionStays, null); }

        public static void Destroy(Object obj) { Host.QueueDestroy(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            Transform root = go.transform;
            while (root.parent != null) root = root.parent;
            root.gameObject.persistent = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Host.Live())
            {
                if (!go.activeInHierarchy) continue;
                T found = go.components.OfType<T>().FirstOrDefault(c => !c.destroyed);
                if (found != null) return found;
            }
            return null;
        }

        // 階層ごと複製し、元の階層への参照は複製側の対応物に付け替える
        private static T Clone<T>(T original, Transform parent, bool worldPositionStays, Vector3? position) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) copy.transform.position = position.Value;
            Host.AwakeTree(copy);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelf = source.activeSelf;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)go.transform;
            to.localPosition = from.localPosition;
            to.anchorMin = from.anchorMin;
            to.anchorMax = from.anchorMax;
            map[source] = go;
            map[from] = to;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in from)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(to, false);
            }
            return go;
        }

        // 直列化されるフィールド (public か SerializeField) だけを写す
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType))
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }

        /// <summary>
        /// Fields holding custom [Serializable] classes are not copied here, while Unity's
        /// Instantiate copies them.
        /// </summary>
        private static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        internal bool persistent;

        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform();
            Attach(transform);
            Host.Register(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) Host.AwakeTree(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Awake is not called inside AddComponent here but on a later Host Awake pass; Unity
            // calls it at once when the GameObject is active.
            var c = new T();
            Attach(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        // 自身から子へ深さ優先で探す
        public T GetComponentInChildren<T>()
        {
            // Inactive objects are searched too, while Unity by default returns only components on
            // active GameObjects.
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag yields an empty array here; Unity throws.
            return Host.Live().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        // 名前のメソッドを全コンポーネントで呼ぶ (private も)。IEnumerator を返すものはコルーチンとして始める
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo m = Host.FindMethod(mb.GetType(), methodName, value == null ? 0 : 1) ?? Host.FindMethod(mb.GetType(), methodName, 0);
                if (m == null) continue;
                received = true;
                Host.Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received) Host.Out.WriteLine("error: SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }

        public void Invoke(string methodName, float time) { Host.Invoke(this, methodName, time); }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            // Only positions are added; parent rotation and scale, which Unity applies, are not
            // modelled.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null)
            {
                p.children.Add(this);
                if (p.gameObject.asset) Host.MarkAsset(gameObject);
            }
            if (worldPositionStays) position = world;
        }

        public int GetSiblingIndex() { return _parent == null ? 0 : _parent.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Math.Max(0, Math.Min(index, _parent.children.Count)), this);
        }

        // "a/b" の形で子をたどる (非アクティブも含む)
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.destroyed && c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return children.Where(c => !c.destroyed).ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        // アンカーの幅 × 画面サイズ
        public Rect rect
        {
            // Unity sizes the rect from the parent rect plus sizeDelta; this stub uses only the
            // anchors and screen size.
            get { return new Rect(0, 0, (anchorMax.x - anchorMin.x) * Screen.width, (anchorMax.y - anchorMin.y) * Screen.height); }
        }
    }
}

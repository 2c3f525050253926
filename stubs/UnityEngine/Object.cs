// Stand-in for the Unity engine's object model (not Unity's code): Object with its destroyed-aware
// equality, GameObject with components, Component, Behaviour, ScriptableObject, and Instantiate that
// clones serialized fields and remaps references inside the cloned hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly HashSet<Object> alive = new HashSet<Object>();
        private static int nextId = 1;
        private readonly int id = nextId++;
        internal bool destroyed;
        private string objectName;

        /// <summary>The Resources path the object was loaded from, written back by JsonUtility.</summary>
        internal string resourcePath;

        public virtual string name
        {
            get => objectName ?? "";
            set => objectName = value;
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || Host.toDestroy.Contains(obj)) return;
            Host.toDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyHierarchy();
            else if (obj is Component c) c.DestroyComponent();
            else
            {
                obj.destroyed = true;
                alive.Remove(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MoveToScene(SceneManager.dontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            IEnumerable<Object> all = GameObject.all.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.Cast<Object>().Prepend(g));
            return all.Concat(alive).OfType<T>().Where(o => !IsNull(o))
                .Where(o => !(o is Behaviour b) || b.enabled).Distinct().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Clone(original, parent, worldPositionStays);

        private static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (sourceGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                Serialization.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                alive.Add(copy);
                copy.Message("Awake");
                copy.Message("OnEnable");
                return copy;
            }

            GameObject root = sourceGo.CloneStructure(map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component) Serialization.CopyFields(pair.Key, pair.Value, map);
            root.name = sourceGo.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            else root.MoveToScene(SceneManager.GetActiveScene());
            root.activeSelfField = sourceGo.activeSelf;
            root.Activate();
            return map[original];
        }

        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a Unity message (Awake, Update, ...) by name, as the engine does.</summary>
        internal object Message(string method, params object[] args)
        {
            Type type = GetType();
            if (!messages.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; t != null && info == null; t = t.BaseType)
                    info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
                messages[(type, method)] = info;
            }
            if (info == null) return null;
            try
            {
                object result = info.Invoke(this, args);
                if (result is IEnumerator routine && this is MonoBehaviour mb) mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            alive.Add(so);
            so.Message("Awake");
            so.Message("OnEnable");
            return so;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal Scene sceneField;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            sceneField = SceneManager.GetActiveScene();
            // Every GameObject made here gets a RectTransform as its transform, where Unity gives
            // an ordinary GameObject a plain Transform. Code that checks for a RectTransform
            // therefore finds one on every object in this stub.
            AttachComponent(new RectTransform());
            foreach (Type t in components) AddComponent(t);
        }

        private GameObject(string name, bool inactive)
        {
            this.name = name;
            activeSelfField = !inactive;
            all.Add(this);
            AttachComponent(new RectTransform());
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag only compares strings. Unity
        /// rejects a tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public void SetActive(bool value)
        {
            if (value == activeSelfField || destroyed) return;
            if (value)
            {
                activeSelfField = true;
                Activate();
            }
            else
            {
                List<Behaviour> wasActive = Behaviours().Where(b => b.isActiveAndEnabled).ToList();
                activeSelfField = false;
                foreach (Behaviour b in wasActive)
                {
                    (b as MonoBehaviour)?.StopAllCoroutines();
                    b.enabledCalled = false;
                    b.Message("OnDisable");
                }
            }
        }

        /// <summary>Awake then OnEnable for every behaviour that is now active in the hierarchy.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            List<Behaviour> list = Behaviours().ToList();
            foreach (Behaviour b in list)
                if (b && b.gameObject.activeInHierarchy && !b.awoken)
                {
                    b.awoken = true;
                    b.Message("Awake");
                }
            foreach (Behaviour b in list)
                if (b && b.isActiveAndEnabled && !b.enabledCalled)
                {
                    b.enabledCalled = true;
                    b.Message("OnEnable");
                }
        }

        private IEnumerable<Behaviour> Behaviours() =>
            transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<Behaviour>()).ToList();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            if (c is Behaviour b && activeInHierarchy)
            {
                b.awoken = true;
                b.Message("Awake");
                if (b.isActiveAndEnabled && !b.enabledCalled)
                {
                    b.enabledCalled = true;
                    b.Message("OnEnable");
                }
            }
            return c;
        }

        private void AttachComponent(Component c)
        {
            c.gameObjectField = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Host.behaviours.Add(mb);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));


        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            transform.SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components).Where(c => c).OfType<T>().FirstOrDefault();


        public bool CompareTag(string value) => tag == value;


        internal void MoveToScene(Scene target)
        {
            if (transform.parent != null) transform.SetParent(null, true);
            sceneField = target;
        }

        internal GameObject CloneStructure(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, true) { tag = tag };
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (Component c in components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachComponent(cc);
                if (c is Behaviour b) ((Behaviour)cc).enabledField = b.enabledField;
                map[c] = cc;
            }
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            if (transform is RectTransform rt) rt.CopyLayoutTo((RectTransform)copy.transform);
            foreach (Transform child in transform.children.ToList())
            {
                GameObject cc = child.gameObject.CloneStructure(map);
                cc.activeSelfField = child.gameObject.activeSelfField;
                cc.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyHierarchy();
            bool wasActive = activeInHierarchy;
            foreach (Component c in components.ToList().AsEnumerable().Reverse())
            {
                if (c is Behaviour b && wasActive && b.enabledField) b.Message("OnDisable");
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c is Behaviour b2 && b2.awoken) b2.Message("OnDestroy");
                if (c is MonoBehaviour mb2) Host.behaviours.Remove(mb2);
                c.destroyed = true;
            }
            transform.SetParent(null, false);
            destroyed = true;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject => gameObjectField;
        public Transform transform => gameObjectField?.transform;

        public override string name
        {
            get => gameObjectField?.name ?? base.name;
            set
            {
                if (gameObjectField != null) gameObjectField.name = value;
                else base.name = value;
            }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public bool CompareTag(string value) => gameObject.CompareTag(value);

        internal void DestroyComponent()
        {
            if (destroyed) return;
            // Unity logs an error and leaves the Transform in place when asked to destroy it. This
            // stub throws an InvalidOperationException instead, which reaches the caller of
            // DestroyImmediate.
            if (this is Transform) throw new InvalidOperationException("Can't remove Transform: destroy the GameObject instead.");
            if (this is Behaviour b)
            {
                if (b.isActiveAndEnabled) b.Message("OnDisable");
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                if (b.awoken) b.Message("OnDestroy");
                if (b is MonoBehaviour mb2) Host.behaviours.Remove(mb2);
            }
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken;
        internal bool enabledCalled;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (value == enabledField) return;
                enabledField = value;
                if (!gameObject.activeInHierarchy) return;
                if (value)
                {
                    if (!awoken)
                    {
                        awoken = true;
                        Message("Awake");
                    }
                    enabledCalled = true;
                    Message("OnEnable");
                }
                else
                {
                    enabledCalled = false;
                    Message("OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => !destroyed && enabledField && gameObject != null && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Serialized-field copying used by Instantiate: public or [SerializeField] instance fields;
    /// Unity objects inside the cloned hierarchy are remapped, [Serializable] values deep-copied.
    /// </summary>
    internal static class Serialization
    {
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var stops = new[] { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object), typeof(ValueType) };
            for (Type t = type; t != null && !stops.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        yield return f;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            // A list or one-dimensional array whose elements are themselves lists or arrays passes
            // this check. Such nested collections are therefore copied by Instantiate and written
            // to JSON here, though Unity serializes neither.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            // Every generic type other than List<T> is rejected here, while current Unity
            // serializes fields of a closed generic [Serializable] class or struct.
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the clone. Unity's serializer gives a null field of a
                // [Serializable] class a new default instance instead.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal)) return value;
            object clone = Activator.CreateInstance(type, true);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}

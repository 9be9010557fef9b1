// Stand-in for the game engine's object model: Object (fake null, Instantiate, Destroy), GameObject,
// Component, Behaviour and MonoBehaviour, plus the blank content the engine's scenes and prefabs would hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original) where T : Object
        {
            var component = original as Component;
            var map = new Dictionary<Object, Object>();
            // Any Object other than a GameObject or a component fails this cast with an
            // InvalidCastException, while the engine clones such assets too.
            var copy = cloneTree(component != null ? component.gameObject : (GameObject)(Object)original, null, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList()) {
                // Only fields declared by classes outside the stub's assembly are copied. State
                // held by the engine's own components, such as a SpriteRenderer's color or an
                // AudioSource's clip, is not carried over, while the engine copies it.
                foreach (var field in serializedFields(pair.Key.GetType())) {
                    field.SetValue(pair.Value, remap(field.GetValue(pair.Key), map));
                }
            }
            // Awake goes to every copied behaviour here, inactive objects included; the engine
            // runs Awake only on objects that are active.
            foreach (var c in map.Values.OfType<MonoBehaviour>().ToList()) Messages.Send(c, "Awake");
            return (T)(component != null ? map[component] : copy);
        }

        public static void Destroy(Object obj)
        {
            if (obj != null) EngineLoop.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            // The whole root of any object is kept, while the engine keeps only root objects and
            // warns when given a child.
            go.transform.root.gameObject.keep = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so asking for GameObject gives an empty array, unlike
            // the engine.
            return EngineLoop.components.Where(c => !c.destroyed && c.gameObject.activeInHierarchy).OfType<T>().ToArray();
        }

        static GameObject cloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? source.name + "(Clone)" : source.name) { activeSelf = source.activeSelf, blank = source.blank };
            var from = (RectTransform)source.transform;
            var to = (RectTransform)copy.transform;
            to.parentTo(parent);
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.localRotation = from.localRotation;
            to.sizeDelta = from.sizeDelta;
            to.offsetMin = from.offsetMin;
            map[source] = copy;
            map[from] = to;
            foreach (var c in source.components.Where(c => !(c is Transform))) map[c] = copy.create(c.GetType());
            foreach (var child in from.children.ToList()) cloneTree(child.gameObject, to, map);
            return copy;
        }

        static object remap(object value, Dictionary<Object, Object> map)
        {
            var obj = value as Object;
            if ((object)obj != null && map.ContainsKey(obj)) return map[obj];
            var array = value as Array;
            if (array == null || !typeof(Object).IsAssignableFrom(array.GetType().GetElementType())) return value;
            var copy = (Array)array.Clone();
            for (var i = 0; i < copy.Length; i++) copy.SetValue(remap(copy.GetValue(i), map), i);
            return copy;
        }

        // The fields the engine would serialize, declared by the game's own classes (not the engine's).
        internal static IEnumerable<FieldInfo> serializedFields(Type type)
        {
            for (var t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
            }
        }

        // Gives every null serialized field of a new component the blank content a scene would hold.
        internal static void fillBlanks(Component owner)
        {
            foreach (var field in serializedFields(owner.GetType())) {
                if (field.GetValue(owner) == null) field.SetValue(owner, blank(field.FieldType, field.Name, owner.gameObject));
            }
        }

        static object blank(Type type, string name, GameObject owner)
        {
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType())) {
                var array = Array.CreateInstance(type.GetElementType(), 5);
                for (var i = 0; i < array.Length; i++) array.SetValue(blank(type.GetElementType(), name, owner), i);
                return array;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
                var go = new GameObject(name) { blank = true };
                go.transform.SetParent(owner.transform, false);
                return type == typeof(GameObject) ? go : go.getComponent(type);
            }
            // An asset, or a plain class the engine's serializer would create (the runtime's own types aside).
            var creatable = !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
            var serializable = type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly;
            return creatable && (typeof(Object).IsAssignableFrom(type) || serializable) ? Activator.CreateInstance(type) : null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool blank, keep, asset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            var rt = new RectTransform();
            attach(rt);
            transform = rt;
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; internal set; }
        public bool activeInHierarchy {
            get { return activeSelf && !asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// No OnEnable or OnDisable is sent to the object's behaviours, as the engine would send.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T GetComponent<T>() { return (T)(object)getComponent(typeof(T)); }

        public T AddComponent<T>() where T : Component
        {
            var c = create(typeof(T));
            Messages.Send(c, "Awake");
            return (T)c;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return transform.tree().Where(t => t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        }

        void attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            EngineLoop.components.Add(c);
        }

        internal Component create(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            attach(c);
            return c;
        }

        // A blank object (a scene's or prefab's stand-in) gives a blank component it lacks, as its prefab would hold.
        internal Component getComponent(Type type)
        {
            var found = components.FirstOrDefault(c => type.IsInstanceOfType(c));
            if (found != null || !blank || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) return found;
            found = create(type);
            fillBlanks(found);
            Messages.Send(found, "Awake");
            return found;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        /// <summary>
        /// Changing this sends no OnEnable or OnDisable, unlike the engine.
        /// </summary>
        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A coroutine starts here even on an inactive object, which the engine refuses with an
            // error.
            var coroutine = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(coroutine);
            coroutine.step();
            return coroutine;
        }
    }

    // Finds the engine's messages (Awake, Start, Update, ...) by name, private ones of base classes included.
    internal static class Messages
    {
        static readonly Dictionary<Tuple<Type, string>, MethodInfo> cache = new Dictionary<Tuple<Type, string>, MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            var key = Tuple.Create(type, name);
            MethodInfo method;
            if (!cache.TryGetValue(key, out method)) {
                for (var t = type; method == null && t != null; t = t.BaseType) {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name);
                }
                cache[key] = method;
            }
            return method;
        }

        internal static void Send(Component target, string name, params object[] args)
        {
            var method = Find(target.GetType(), name);
            if (method == null || method.GetParameters().Length != args.Length) return;
            try {
                var result = method.Invoke(target, args);
                if (result is IEnumerator) ((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }
    }
}

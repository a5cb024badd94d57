// Stand-in for the Unity engine's Object, GameObject, Component and Transform: Unity's null rule,
// components, Instantiate and Destroy. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        private string m_name;

        /// <summary>
        /// A destroyed object's name is still readable here; Unity throws
        /// MissingReferenceException.
        /// </summary>
        public virtual string name { get => m_name; set => m_name = value; }
        public HideFlags hideFlags { get; set; }

        // Unity's null rule: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals is reference identity here, so a destroyed object does not Equals null; in Unity
        /// it does, just as with ==.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>Copies a GameObject and its components; the copy's data is its own.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be copied here; passing a component throws
            // InvalidCastException, whereas Unity copies the component's GameObject and returns
            // the copied component.
            return (T)(Object)((GameObject)(Object)original).Clone(position, rotation);
        }

        /// <summary>Destroys at once, running OnDestroy of a GameObject's behaviours.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Unity destroys after the current frame's updates, not at once. A destroyed component
            // is only marked here: it stays in its GameObject's list, GetComponent still returns
            // it and its OnDestroy is not run, where Unity removes it and runs OnDestroy.
            obj.m_destroyed = true;
            (obj as GameObject)?.Destroyed();
        }

        // One scene that is never unloaded: there is nothing to keep.
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_isPrefab;
        private bool m_active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Register(this);
        }

        /// <summary>A prefab: held by the world, copied by Instantiate, never woken or run itself.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name) { m_isPrefab = true };

        public Transform transform { get; }
        public bool activeSelf => m_active;
        internal bool IsLive => m_active && !m_isPrefab && !m_destroyed;

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (IsLive) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t) return t;
            return default;
        }

        public void SetActive(bool value)
        {
            m_active = value;
            if (IsLive) foreach (Component c in m_components.ToArray()) Engine.Wake(c);
        }

        internal GameObject Clone(Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(name + "(Clone)") { m_active = m_active };
            var map = new Dictionary<object, object> { [this] = copy, [transform] = copy.transform };
            var pairs = new List<(Component from, Component to)>();
            foreach (Component c in m_components)
            {
                if (c is Transform) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.m_gameObject = copy;
                copy.m_components.Add(d);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var (from, to) in pairs) CopyFields(from, to, from.GetType(), map);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (copy.IsLive) foreach (Component c in copy.m_components.ToArray()) Engine.Wake(c);
            return copy;
        }

        // Like Unity's serializer: references inside the copied object point at the copy, other
        // objects are shared, and lists and [Serializable] classes are copied.
        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.Name != nameof(Component.m_gameObject)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Object || v.GetType().IsValueType) return v is Object && map.TryGetValue(v, out object m) ? m : v;
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a)
            {
                var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                return map[v] = arr;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                map[v] = copy;
                foreach (object e in list) copy.Add(CopyValue(e, map));
                return copy;
            }
            if (!v.GetType().IsDefined(typeof(SerializableAttribute), false)) return v;
            object clone = RuntimeHelpers.GetUninitializedObject(v.GetType());
            map[v] = clone;
            CopyFields(v, clone, v.GetType(), map);
            return clone;
        }

        internal void Destroyed()
        {
            Engine.Unregister(this);
            foreach (Component c in m_components) c.m_destroyed = true;
            // Marked first, so code run from OnDestroy already sees these objects as null.
            foreach (Component c in m_components)
                if (c is MonoBehaviour b && b.m_awake) Engine.Send(b, "OnDestroy");
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    }

    public sealed class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class MonoBehaviour : Component
    {
        internal bool m_awake;
    }

    public enum HideFlags { None = 0, HideAndDontSave = 61 }
}

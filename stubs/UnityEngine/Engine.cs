// Stand-in for the Unity engine's player loop, which the host drives: each Frame advances Time and
// calls FixedUpdate, Update and OnGUI of live behaviours. Prefabs a world holds are not live.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        static float _fixedTime;

        internal static void Register(GameObject go) => Objects.Add(go);
        internal static void Unregister(GameObject go) => Objects.Remove(go);

        internal static List<T> Live<T>() =>
            Objects.Where(go => go.IsLive).SelectMany(go => go.m_components).OfType<T>().ToList();

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.time += deltaTime;
            _fixedTime += deltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            for (; _fixedTime >= Time.fixedDeltaTime; _fixedTime -= Time.fixedDeltaTime) SendAll("FixedUpdate");
            Time.deltaTime = deltaTime;
            SendAll("Update");
            GUI.drawn.Clear();
            SendAll("OnGUI");
        }

        /// <summary>Destroys every object, prefabs too, as leaving a world does.</summary>
        public static void UnloadAll()
        {
            foreach (GameObject go in Objects.ToArray()) Object.Destroy(go);
        }

        internal static void Wake(Component c)
        {
            if (c is MonoBehaviour b && !b.m_awake)
            {
                b.m_awake = true;
                Send(b, "Awake");
            }
        }

        static void SendAll(string message)
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
                if (b != null && b.gameObject.IsLive) Send(b, message);
        }

        // Messages are found by name on the class or its bases, private or not, as Unity does.
        internal static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!Messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                Messages[key] = m;
            }
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }
}

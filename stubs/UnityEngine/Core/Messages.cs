// Stand-in for the engine's message dispatch: lifecycle methods and SendMessage/BroadcastMessage by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    internal enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy }

    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly string[] Names = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> s_Lifecycle = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<(Type, string, Type), (MethodInfo, bool)> s_Receivers = new Dictionary<(Type, string, Type), (MethodInfo, bool)>();

        // Most-derived parameterless declaration of each lifecycle method, private ones in base classes included.
        internal static MethodInfo[] For(Type type)
        {
            lock (s_Lifecycle)
            {
                if (s_Lifecycle.TryGetValue(type, out MethodInfo[] found))
                    return found;
                found = new MethodInfo[Names.Length];
                for (int i = 0; i < Names.Length; i++)
                    found[i] = FindParameterless(type, Names[i]);
                s_Lifecycle[type] = found;
                return found;
            }
        }

        internal static MethodInfo FindParameterless(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract)
                    return m;
            }
            return null;
        }

        internal static void Call(Object target, Msg msg)
        {
            MethodInfo m = target is Component c ? c.MessageMethods[(int)msg] : For(target.GetType())[(int)msg];
            if (m != null)
                Invoke(m, target, null);
        }

        // Runs a game callback; an exception is reported (and the caller goes on) instead of escaping.
        internal static void Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                EngineLoop.ReportException(e);
            }
        }

        // Calls methodName on every MonoBehaviour of the object (broadcast: and of its active children),
        // enabled or not; a one-parameter receiver gets the value, a parameterless one is called without.
        internal static void Send(GameObject go, string methodName, object value, SendMessageOptions options, bool broadcast)
        {
            List<GameObject> targets = broadcast ? go.ActiveSubtree() : new List<GameObject> { go };
            bool received = false;
            foreach (GameObject target in targets)
            {
                foreach (Component c in target.Components.ToArray())
                {
                    if (!(c is MonoBehaviour) || c.IsDestroyed)
                        continue;
                    (MethodInfo method, bool withArg) = FindReceiver(c.GetType(), methodName, value);
                    if (method == null)
                        continue;
                    received = true;
                    Invoke(method, c, withArg ? new[] { value } : null);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // The most-derived method of that name taking the value (or none); also finds UnityEvents' persistent calls.
        internal static (MethodInfo, bool) FindReceiver(Type type, string name, object value)
        {
            var key = (type, name, value?.GetType());
            lock (s_Receivers)
            {
                if (s_Receivers.TryGetValue(key, out var cached))
                    return cached;
                (MethodInfo, bool) found = (null, false);
                for (Type t = type; t != null && t != typeof(object) && found.Item1 == null; t = t.BaseType)
                {
                    MethodInfo none = null, one = null;
                    foreach (MethodInfo m in t.GetMethods(Declared))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract)
                            continue;
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0)
                            none = m;
                        else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                            one = m;
                    }
                    if (value != null)
                        found = one != null ? (one, true) : (none, false);
                    else
                        found = none != null ? (none, false) : (one, true);
                }
                s_Receivers[key] = found;
                return found;
            }
        }
    }
}

// Stand-in for the Unity engine: message dispatch (SendMessage and the MonoBehaviour callbacks) by name, any visibility.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Messages
    {
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static MethodInfo[] Methods(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!cache.TryGetValue(type, out byName)) cache[type] = byName = new Dictionary<string, MethodInfo[]>();
            MethodInfo[] found;
            if (!byName.TryGetValue(name, out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                            && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                            list.Add(m);
                byName[name] = found = list.ToArray();
            }
            return found;
        }

        static MethodInfo Pick(Type type, string name, object value, bool hasValue)
        {
            MethodInfo[] ms = Methods(type, name);
            if (hasValue)
            {
                foreach (MethodInfo m in ms)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            }
            foreach (MethodInfo m in ms) if (m.GetParameters().Length == 0) return m;
            if (hasValue) return ms.FirstOrDefault(m => m.GetParameters().Length == 1 && value != null && Convertible(value, m.GetParameters()[0].ParameterType));
            return ms.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].IsOptional);
        }

        static bool Convertible(object value, Type to)
        {
            return value is IConvertible && (to.IsPrimitive || to == typeof(string));
        }

        internal static object CallIfPresent(MonoBehaviour mb, string name)
        {
            MethodInfo m = Pick(mb.GetType(), name, null, false);
            return m == null ? null : Invoke(mb, m, null, false);
        }

        internal static object Call(MonoBehaviour mb, string name, object value, bool hasValue)
        {
            MethodInfo m = Pick(mb.GetType(), name, value, hasValue);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return null;
            }
            return Invoke(mb, m, value, hasValue);
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object value, bool hasValue)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                object v = hasValue ? value : ps[0].DefaultValue;
                if (v != null && !ps[0].ParameterType.IsInstanceOfType(v)) v = Convert.ChangeType(v, ps[0].ParameterType);
                args = new object[] { v };
            }
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Engine.ReportError(e);
                return null;
            }
        }

        // delivers to every MonoBehaviour of the object; true when one received it
        static bool Deliver(GameObject go, string name, object value, bool hasValue)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool received = false;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed) continue;
                MethodInfo m = Pick(mb.GetType(), name, value, hasValue);
                if (m == null) continue;
                received = true;
                Invoke(mb, m, value, hasValue);
            }
            return received;
        }

        static void Missing(GameObject go, string name, bool received, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver! (" + (go == null ? "null" : go.name) + ")");
        }

        internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            Missing(go, name, Deliver(go, name, value, hasValue), options);
        }

        internal static void SendUpwards(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = go.transform; t != null; t = t.parentInternal)
                received |= Deliver(t.gameObject, name, value, hasValue);
            Missing(go, name, received, options);
        }
    }
}

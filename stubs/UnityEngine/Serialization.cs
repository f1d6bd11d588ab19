// Stand-in for the Unity engine: serialized fields (their defaults on a new component) and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// Nesting stops at seven levels in this stub, where Unity's serializer allows ten. Past
        /// this depth, FillDefaults leaves fields null and CopyValue gives null.
        /// </summary>
        const int MaxDepth = 7;

        internal static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] found;
            if (cache.TryGetValue(type, out found)) return found;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType, true))
                        list.Add(f);
            return cache[type] = list.ToArray();
        }

        static bool Serializable(Type t, bool allowContainer)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowContainer && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowContainer && Serializable(t.GetGenericArguments()[0], false);
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
                   && t.Namespace != "System" && !(t.Namespace ?? "").StartsWith("System.") && !t.IsPrimitive;
        }

        // a new component's (or [Serializable] instance's) serialized lists, arrays, strings and classes are not null
        internal static void FillDefaults(object obj, int depth)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) f.SetValue(obj, "");
                    else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                    else if (!t.IsValueType && IsSerializableClass(t) && depth < MaxDepth)
                    {
                        object inst = New(t);
                        FillDefaults(inst, depth + 1);
                        f.SetValue(obj, inst);
                    }
                }
                else if (!t.IsValueType && IsSerializableClass(t) && depth < MaxDepth && !(v is Object)) FillDefaults(v, depth + 1);
            }
        }

        static object New(Type t)
        {
            ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return c != null ? c.Invoke(null) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
        }

        internal static void Copy(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            Object uo = v as Object;
            if (uo != null)
            {
                Object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : uo;
            }
            Type t = v.GetType();
            if (t.IsValueType || t == typeof(string)) return v;
            if (t.IsArray)
            {
                Array a = (Array)v, b = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) b.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return b;
            }
            if (v is IList && t.IsGenericType)
            {
                IList b = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) b.Add(CopyValue(e, map, depth));
                return b;
            }
            if (depth >= MaxDepth) return null;
            object inst = New(t);
            Copy(v, inst, map, depth + 1);
            return inst;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (src == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serialization.Copy(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(src, null, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs) Serialization.Copy(p.Key, p.Value, map, 0);
            root.name = src.name + "(Clone)";
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            foreach (Transform t in root.transform.SelfAndDescendants().ToList())
                foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                    Engine.Awaken(mb);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name, false);
            go.m_Active = src.m_Active;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, go.transform));
            if (parent != null)
            {
                go.transform.parentInternal = parent;
                parent.children.Add(go.transform);
            }
            foreach (Component c in src.components.ToList())
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = Engine.CreateComponent(go, c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.children.ToList())
                CopyTree(child.gameObject, go.transform, map, pairs);
            return go;
        }
    }
}

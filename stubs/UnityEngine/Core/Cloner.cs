// Stand-in for the engine's Instantiate: copies a hierarchy and the serialized fields of its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;
        static readonly Assembly StubAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Structs = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent, bool hasParent, (Vector3, Quaternion)? placement)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                return ClonePlainObject(original);

            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject clone = CloneTree(source, map, pairs);
            clone.name = source.name + "(Clone)";
            foreach ((Component from, Component to) in pairs)
                CopyFields(from, to, map, 0);

            if (hasParent)
            {
                clone.transform.AttachRaw(parent);
            }
            else if (source.transform.parent != null)
            {
                clone.transform.position = source.transform.position;
                clone.transform.rotation = source.transform.rotation;
            }
            if (placement.HasValue)
            {
                clone.transform.position = placement.Value.Item1;
                clone.transform.rotation = placement.Value.Item2;
            }
            EngineLoop.RefreshHierarchy(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, source.transform is RectTransform);
            go.SetActiveRaw(source.activeSelf);
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            foreach (Component c in source.Components)
            {
                Component copy = c is Transform ? go.transform : go.AddComponentRaw(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.m_Children)
                CloneTree(child.gameObject, map, pairs).transform.AttachRaw(go.transform);
            return go;
        }

        static Object ClonePlainObject(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, null, 0);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so)
                so.Awaken();
            return copy;
        }

        // Copies the serialized fields declared below Object/Component: game types keep public and
        // [SerializeField] fields, stand-in types all fields; [NonSerialized] ones never.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in SerializedFields(t))
                    if (TryCopy(f.GetValue(from), f.FieldType, map, depth, out object value))
                        f.SetValue(to, value);
            }
        }

        static FieldInfo[] SerializedFields(Type t)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(t, out FieldInfo[] fields))
                    return fields;
                var list = new List<FieldInfo>();
                bool stub = t.Assembly == StubAssembly;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializable(f.FieldType))
                        continue;
                    if (stub || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
                        list.Add(f);
                }
                fields = list.ToArray();
                s_Fields[t] = fields;
                return fields;
            }
        }

        static bool IsSerializable(Type t)
        {
            // Any struct counts as serializable here, while Unity serializes only structs marked
            // [Serializable] and its own value types such as Vector3, so a field of an unmarked
            // struct is copied into the clone here but not by Unity.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t))
                return true;
            // Element types are checked recursively, so nested collections such as List<List<int>>
            // or int[][] are copied here, while Unity does not serialize a list or array whose
            // element is itself a list or array.
            if (t.IsArray)
                return t.IsSZArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(t)
               && t.IsDefined(typeof(SerializableAttribute), false) && !IsFramework(t.Assembly);

        // A non-framework struct with a reference-typed field somewhere inside it.
        static bool HoldsReferences(Type t)
        {
            lock (s_Structs)
            {
                if (s_Structs.TryGetValue(t, out bool holds))
                    return holds;
                s_Structs[t] = false;
                if (!IsFramework(t.Assembly))
                    foreach (FieldInfo f in t.GetFields(Declared))
                        holds |= !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HoldsReferences(f.FieldType));
                s_Structs[t] = holds;
                return holds;
            }
        }

        static bool IsFramework(Assembly a)
        {
            string name = a.GetName().Name;
            return a == typeof(object).Assembly || name.StartsWith("System", StringComparison.Ordinal)
                   || name.StartsWith("Microsoft", StringComparison.Ordinal) || name == "netstandard";
        }

        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            // A null field stays null in the clone here, while Unity's serializer cannot keep null
            // for a serializable class, array or list field and gives the clone a new instance or
            // an empty collection.
            if (value == null || type.IsPrimitive || type.IsEnum || type == typeof(string))
                return true;
            if (value is Object obj)
            {
                if (map != null && map.TryGetValue(obj, out Object mapped))
                    result = mapped;
                return true;
            }
            if (depth >= MaxDepth)
                return false;
            if (type.IsValueType)
            {
                // GetValue returned a boxed copy; remap the references inside it in place.
                if (HoldsReferences(type))
                    CopyFields(value, value, map, depth + 1);
                return true;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                var source = (Array)value;
                Array copy = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                    if (TryCopy(source.GetValue(i), element, map, depth + 1, out object item))
                        copy.SetValue(item, i);
                result = copy;
                return true;
            }
            if (value is IList list && type.IsGenericType)
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                    copy.Add(TryCopy(item, element, map, depth + 1, out object c) ? c : null);
                result = copy;
                return true;
            }
            if (IsSerializableClass(type))
            {
                object copy = type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }
    }
}

// Stand-in for the Unity engine: which fields are serialized, their defaults on creation and their
// deep copy on Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Public and [SerializeField] fields over the class chain, as Unity's serializer sees them.
    /// </summary>
    internal static class SerializedFields
    {
        /// <summary>
        /// Nesting stops at depth 7 in this stub, unlike Unity, whose serializer stops at its depth
        /// limit of 10.
        /// </summary>
        private const int MaxDepth = 7;
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Of(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] fields))
                return fields;

            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)))
                        continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)))
                        continue;
                    if (IsSerializable(f.FieldType))
                        list.Add(f);
                }
            }

            fields = list.ToArray();
            s_fields[type] = fields;
            return fields;
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            if (type.IsArray)
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            // A List whose element is itself a List or an array passes here, as does an array of
            // arrays through the array case, unlike Unity, which does not serialize nested
            // containers.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(type.GetGenericArguments()[0]);
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
                return true;
            return IsSerializableClass(type);
        }

        private static bool IsSerializableClass(Type type)
        {
            return !type.IsAbstract && !type.IsInterface && !typeof(Object).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsPrimitive && type != typeof(string)
                && !type.IsEnum && (!type.IsValueType || type.Assembly != typeof(Object).Assembly);
        }

        /// <summary>Gives null serialized fields Unity's defaults.</summary>
        internal static void FillDefaults(object target)
        {
            FillDefaults(target, 0);
        }

        private static void FillDefaults(object target, int depth)
        {
            foreach (FieldInfo f in Of(target.GetType()))
            {
                Type type = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (type.IsArray)
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type == typeof(string))
                        value = "";
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        value = Activator.CreateInstance(type);
                    else if (IsSerializableClass(type) && depth < MaxDepth)
                        value = Activator.CreateInstance(type, true);
                    else
                        continue;
                    f.SetValue(target, value);
                }

                if (IsSerializableClass(type) && depth < MaxDepth)
                {
                    FillDefaults(value, depth + 1);
                    if (type.IsValueType)
                        f.SetValue(target, value);
                }
            }
        }

        /// <summary>Copies the serialized fields of source into target; references found in map point at their copies.</summary>
        internal static void Copy(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Of(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object copy) ? copy : obj;
                case string _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        newArray.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    IList newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        newList.Add(CopyValue(item, map, depth));
                    return newList;
                case UnityEventBase unityEvent:
                    UnityEventBase newEvent = (UnityEventBase)Activator.CreateInstance(value.GetType(), true);
                    newEvent.CopyPersistentCalls(unityEvent, map);
                    return newEvent;
            }

            Type type = value.GetType();
            if (!IsSerializableClass(type) || depth >= MaxDepth)
                return value;

            object result = Activator.CreateInstance(type, true);
            foreach (FieldInfo f in Of(type))
                f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
            return result;
        }
    }
}

// Part of the engine stand-in (the engine is not available here): Unity's serializer rules, used for
// a new component's defaults and for the deep copy that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Skipping names that contain '<' drops auto-property backing fields, which
                    // Unity serializes when they are marked [field: SerializeField].
                    if (f.IsInitOnly || f.IsNotSerialized || f.Name.Contains('<'))
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
               && (t.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEventBase).IsAssignableFrom(t))
               && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        /// <summary>Fills null fields as the serializer does: empty arrays, lists and strings, new events and [Serializable] objects.</summary>
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(obj);
                if (value == null)
                {
                    if (t == typeof(string))
                    {
                        value = "";
                    }
                    else if (t.IsArray)
                    {
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    }
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        value = Activator.CreateInstance(t);
                    }
                    else if (IsSerializableClass(t))
                    {
                        value = Activator.CreateInstance(t, true);
                    }
                    else
                    {
                        continue;
                    }
                    f.SetValue(obj, value);
                }
                if (IsSerializableClass(t) && !(value is UnityEventBase))
                {
                    ApplyDefaults(value, depth + 1);
                }
            }
        }

        /// <summary>Copies the serialized fields of one object into another, with references inside the copy remapped.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, Clone(f.GetValue(from), map, 0));
            }
        }

        private static object Clone(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case string _:
                    return value;
                case UnityEventBase _:
                    // Each copied event starts empty here, while Unity's Instantiate copies an
                    // event's persistent listeners into the clone.
                    return Activator.CreateInstance(value.GetType(), true);
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Clone(array.GetValue(i), map, depth + 1), i);
                    }
                    return newArray;
            }
            Type t = value.GetType();
            if (t.IsValueType)
            {
                return value;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    list.Add(Clone(item, map, depth + 1));
                }
                return list;
            }
            if (IsSerializableClass(t) && depth < 8)
            {
                object copy = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in SerializedFields(t))
                {
                    f.SetValue(copy, Clone(f.GetValue(value), map, depth + 1));
                }
                return copy;
            }
            // Any other class is returned as is, so the original and the copy share one object;
            // Unity does not serialize such a field, and its clone keeps whatever value its own
            // construction gives.
            return value;
        }
    }

    internal static class Instantiator
    {
        internal static Object Copy(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                // A memberwise copy is shallow, so the clone shares its arrays, lists and nested
                // objects with the original; Unity copies a ScriptableObject's serialized data, so
                // its lists and arrays are not shared.
                var clone = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                clone.name = original.name + "(Clone)";
                return clone;
            }
            var map = new Dictionary<Object, Object>();
            GameObject copyRoot;
            using (Host.Suspend())
            {
                copyRoot = CopyTree(sourceRoot, map);
                foreach (var pair in map.ToList())
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        Serializer.CopyFields(c, pair.Value, map);
                    }
                }
                copyRoot.name = sourceRoot.name + "(Clone)";
                if (parent != null)
                {
                    copyRoot.transform.SetParent(parent, worldPositionStays);
                }
                if (position.HasValue)
                {
                    copyRoot.transform.position = position.Value;
                }
                if (rotation.HasValue)
                {
                    copyRoot.transform.rotation = rotation.Value;
                }
            }
            Host.Activate(copyRoot);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (!source.activeSelf)
            {
                copy.SetActive(false);
            }
            var st = (RectTransform)source.transform;
            var ct = (RectTransform)copy.transform;
            map[st] = ct;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            ct.sizeDelta = st.sizeDelta;
            ct.anchorMin = st.anchorMin;
            ct.anchorMax = st.anchorMax;
            ct.pivot = st.pivot;
            foreach (Component c in source.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                if (c is Behaviour b)
                {
                    ((Behaviour)cc).enabled = b.enabled;
                }
                Host.ComponentAdded(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(ct, false);
            }
            return copy;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The host's part of a scene file: fills a component's unassigned serialized references, as the
    /// scene would hold them. A component type of the app that is already in the scene gives that
    /// instance, as does a component of the field's type on the same object; any other component or
    /// GameObject becomes a new child object named after the field;
    /// missing art becomes a blank placeholder.
    /// </summary>
    public static class Wire
    {
        private static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
        {
            { typeof(TMP_Text), typeof(TextMeshProUGUI) },
            { typeof(Graphic), typeof(Image) },
            { typeof(Selectable), typeof(Button) },
            { typeof(Renderer), typeof(MeshRenderer) },
            { typeof(Transform), typeof(RectTransform) },
        };

        private static readonly HashSet<(MonoBehaviour, string)> LeftEmpty = new HashSet<(MonoBehaviour, string)>();

        /// <summary>A reference that the scene leaves empty (the next Fill passes it by).</summary>
        public static void LeaveEmpty(MonoBehaviour component, string field) => LeftEmpty.Add((component, field));

        /// <summary>Fills the unassigned references of every app component below the given roots.</summary>
        public static void Fill(params GameObject[] roots)
        {
            var all = roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
            foreach (MonoBehaviour mb in all.Where(m => m.GetType().Assembly != typeof(MonoBehaviour).Assembly).ToList())
            {
                FillComponent(mb, all);
            }
            LeftEmpty.Clear();
        }

        private static void FillComponent(MonoBehaviour mb, List<MonoBehaviour> scene)
        {
            for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || LeftEmpty.Contains((mb, f.Name)))
                    {
                        continue;
                    }
                    object value = f.GetValue(mb);
                    if (value is UnityEngine.Object o ? o : value != null)
                    {
                        continue;
                    }
                    object filled = Make(f.FieldType, f.Name, mb, scene);
                    if (filled != null)
                    {
                        f.SetValue(mb, filled);
                    }
                }
            }
        }

        private static object Make(Type type, string fieldName, MonoBehaviour owner, List<MonoBehaviour> scene)
        {
            if (type == typeof(Sprite))
            {
                return Placeholders.Sprite(fieldName);
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return Placeholders.Texture(fieldName);
            }
            if (type == typeof(AudioClip))
            {
                return Placeholders.Clip(fieldName);
            }
            if (type == typeof(GameObject))
            {
                return Child(owner, fieldName).gameObject;
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            Component own = owner.GetComponent(type);
            if (own != null && own != owner && !(own is Transform))
            {
                return own;
            }
            if (type.Assembly != typeof(MonoBehaviour).Assembly)
            {
                MonoBehaviour existing = scene.FirstOrDefault(m => type.IsInstanceOfType(m));
                if (existing != null)
                {
                    return existing;
                }
            }
            Type concrete = Concrete.TryGetValue(type, out Type c) ? c : type;
            if (concrete.IsAbstract)
            {
                return null;
            }
            GameObject child = Child(owner, fieldName).gameObject;
            return concrete == typeof(RectTransform) ? child.transform : child.AddComponent(concrete);
        }

        private static Transform Child(MonoBehaviour owner, string fieldName)
        {
            string name = char.ToUpperInvariant(fieldName.TrimStart('_')[0]) + fieldName.TrimStart('_').Substring(1);
            Transform existing = owner.transform.Find(name);
            if (existing != null)
            {
                return existing;
            }
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go.transform;
        }
    }

    /// <summary>Blank placeholders for art that is not in the repository.</summary>
    public static class Placeholders
    {
        public static Texture2D Texture(string name) => new Texture2D(2, 2) { name = name };

        public static Sprite Sprite(string name)
        {
            Sprite s = UnityEngine.Sprite.Create(Texture(name), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        public static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);
    }
}

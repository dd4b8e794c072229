/*
 * Builds scene objects in code. Obj makes a named GameObject, optionally parents it and sets it
 * active or inactive. Add, Text, Tmp, Button and Canvas build on Obj and add their components. Set
 * assigns a serialized field by reflection, the way the inspector would.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>Small helpers that build scene objects in code, as a scene file would hold them.</summary>
    public static class Ui
    {
        public static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                // Passing false keeps the object's local position, rotation and scale instead of
                // its world values.
                go.transform.SetParent(parent, false);
            }
            // When active is false, components added afterwards get no Awake until the object is
            // activated.
            go.SetActive(active);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
            => Obj(name, parent, active).AddComponent<T>();

        /// <summary>Sets a serialized field, public or private, as the inspector would.</summary>
        public static T Set<T>(T component, string field, object value) where T : Component
        {
            // GetField on a derived type does not return its base types' private fields, so each
            // base type is searched in turn. The nearest declaration of the name wins.
            for (System.Type t = component.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (f != null)
                {
                    f.SetValue(component, value);
                    return component;
                }
            }
            // The exception is reached only when no type in the chain declares the field.
            throw new System.MissingFieldException(component.GetType().Name, field);
        }

        public static GameObject Canvas(string name)
        {
            GameObject go = Obj(name);
            go.AddComponent<Canvas>();
            go.AddComponent<CanvasScaler>();
            return go;
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            Text t = Add<Text>(name, parent);
            t.text = text;
            return t;
        }

        public static TextMeshProUGUI Tmp(string name, Transform parent, string text = "")
        {
            TextMeshProUGUI t = Add<TextMeshProUGUI>(name, parent);
            t.text = text;
            return t;
        }

        public static Button Button(string name, Transform parent, UnityAction onClick = null)
        {
            Button b = Add<Button>(name, parent);
            b.gameObject.AddComponent<Image>();
            if (onClick != null)
            {
                // With no callback, the button is left with no listener.
                b.onClick.AddListener(onClick);
            }
            return b;
        }
    }
}

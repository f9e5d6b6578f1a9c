// Blank placeholders for the prefab and scene references that no file of the project describes,
// made from each field's type, never laid out by hand. A GameObject or Transform field
// gets an empty child object named after the field (a prefab if the name says prefab), a
// component field a child with that component (a Button or Toggle with a Text label child), an
// engine asset field (Sprite, AudioClip...) a blank asset. A component field points instead at an
// ancestor that has that component, at the one of the project's components of that type already
// in the object being built, or at the scene's singleton of that type. The project's components
// get their fields filled the same way. As Unity's serialization gives them, strings start empty,
// arrays and lists empty and [Serializable] values made. Fields the code sets itself
// ([HideInInspector], _X behind a property X, the instance X made from a field XPrefab, the
// networking's objects, the project's data assets) stay empty.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Placeholders
    {
        static readonly Assembly Project = typeof(GlobalSettings).Assembly;

        /// <summary>A prefab (an asset to be instantiated) with these components, their fields filled.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var root = EngineLoop.CreatePrefab(name);
            Add(root, components);
            return root;
        }

        public static T Prefab<T>(string name) where T : Component { return Prefab(name, typeof(T)).GetComponent<T>(); }

        /// <summary>A scene object with these components, their fields filled; it wakes when activated.</summary>
        public static GameObject Inactive(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Add(go, components);
            return go;
        }

        /// <summary>A child object with these components, their fields filled.</summary>
        public static GameObject Child(Transform parent, string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            Add(go, components);
            return go;
        }

        static readonly Queue<Component> unfilled = new Queue<Component>();
        static bool filling;

        // Breadth first: an object's own fields are made before those of the objects made for them,
        // so a reference further down finds the one object of its type that the fields above made.
        static void Add(GameObject go, Type[] components)
        {
            var added = components.Select(t => go.GetComponent(t) ?? go.AddComponent(t)).ToList();
            if (added.Any(c => c is Selectable) && go.transform.childCount == 0)
                Child(go.transform, "Text", typeof(Text));
            foreach (var c in added.Where(c => c.GetType().Assembly == Project)) unfilled.Enqueue(c);
            if (filling) return;
            filling = true;
            try
            {
                while (unfilled.Count > 0)
                {
                    var c = unfilled.Dequeue();
                    Fill(c, c);
                }
            }
            finally { filling = false; }
        }

        /// <summary>A data asset as a new one in the inspector is: strings, arrays, lists and [Serializable] values made.</summary>
        public static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            Fill(null, asset);
            return asset;
        }

        /// <summary>Fills the empty serialized fields of a component (or a [Serializable] value inside
        /// it; without an owner, of a data asset, whose references stay empty).</summary>
        public static void Fill(Component owner, object target)
        {
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    var value = f.GetValue(target);
                    var type = f.FieldType;
                    if (typeof(Object).IsAssignableFrom(type))
                    {
                        if (owner != null && !(value as Object) && !f.IsDefined(typeof(HideInInspector), true) && !f.Name.StartsWith("_")
                            && t.GetField(f.Name + "Prefab", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase) == null)
                            f.SetValue(target, Make(owner, f.Name, type));
                    }
                    else if (value == null && type == typeof(string)) f.SetValue(target, "");
                    else if (value == null && type.IsArray) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    else if (value == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(type));
                    else if (type.IsClass && type.Assembly == Project && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract)
                    {
                        if (value == null) f.SetValue(target, value = Activator.CreateInstance(type, true));
                        Fill(owner, value);
                    }
                }
        }

        /// <summary>A field Unity serializes and the inspector shows: public or [SerializeField], not readonly or [NonSerialized].</summary>
        public static bool Serialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false);
        }

        static Object Make(Component owner, string name, Type type)
        {
            bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (type == typeof(GameObject)) return prefab ? Prefab(name) : Child(owner.transform, name);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(owner.transform, name, type == typeof(RectTransform) ? new[] { type } : new Type[0]).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || typeof(NetworkBehaviour).IsAssignableFrom(type)) return null;
                for (var t = owner.transform; t != null; t = t.parent)
                    if (t.GetComponent(type)) return t.GetComponent(type);
                var made = owner.transform.root.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType);
                if (made && type.Assembly == Project) return made;
                var single = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Any(s => s.FieldType == type);
                if (single && Object.FindObjectOfType(type)) return Object.FindObjectOfType(type);
                return (prefab ? Prefab(name, type) : Child(owner.transform, name, type)).GetComponent(type);
            }
            if (type.Assembly == typeof(Object).Assembly && !typeof(ScriptableObject).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var asset = (Object)Activator.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            return null;
        }

        /// <summary>Count children of the holder, each with these components (what the code reads by child index).</summary>
        public static void Children(Transform holder, int count, params Type[] components)
        {
            for (int i = 0; i < count; i++) Child(holder, holder.name + i, components);
        }
    }
}

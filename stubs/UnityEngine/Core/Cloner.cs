// Stand-in for what Object.Instantiate does in Unity: copies a GameObject hierarchy (or a
// ScriptableObject) with its serialized fields (public ones and [SerializeField] ones, lists,
// arrays and [Serializable] classes by value); references to objects inside the copied hierarchy
// are pointed at their copies. Awake/OnEnable run once the copy is in place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is ScriptableObject asset)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                copy.name = asset.name + "(Clone)";
                CopyFields(asset, copy, new Dictionary<object, object>());
                EngineLoop.RegisterAsset(copy);
                Messages.Call(copy, "Awake", null);
                Messages.Call(copy, "OnEnable", null);
                return copy;
            }
            var sourceObject = original is Component component ? component.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>();
            var root = CopyHierarchy(sourceObject, map);
            root.name = sourceObject.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, map);
            if (parent != null) root.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            EngineLoop.Activate(root);
            return (Object)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false);
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.isStatic = source.isStatic;
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            if (source.transform is RectTransform)
                copy.ReplaceTransform(new RectTransform());
            copy.transform.TakeOverValues(source.transform);
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var newComponent = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(newComponent);
                if (c is Behaviour b && !b.enabled) ((Behaviour)newComponent).enabled = false;
                map[c] = newComponent;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType))
                        yield return f;
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract && !typeof(Object).IsAssignableFrom(type)) return false;
            if (type.IsValueType) return true;
            return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericTypeDefinition;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
        }

        static object CopyValue(object value, Type type, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : value;
            }
            if (value is string || type.IsPrimitive || type.IsEnum) return value;
            if (value is Array array)
            {
                var element = type.GetElementType();
                var copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), element, map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, element, map));
                return copy;
            }
            if (type.IsValueType && type.Namespace == "UnityEngine") return value;
            var clone = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}

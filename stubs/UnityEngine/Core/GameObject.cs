// Stand-in for UnityEngine.GameObject: a named node that holds components, with a layer and an
// active flag. Activation runs Awake/OnEnable/OnDisable the way Unity does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool activeSelfFlag = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var type in components)
                AddComponent(type);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
            EngineLoop.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool CompareTag(string t) { return tag == t; }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset || !activeSelfFlag) return false;
                var parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfFlag) return;
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            EngineLoop.ActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in new[] { require.m_Type0, require.m_Type1 })
                    if (required != null && GetComponent(required) == null)
                        AddComponent(required);
            if (type == typeof(RectTransform) || type.IsSubclassOf(typeof(RectTransform)))
            {
                if (!(transform is RectTransform))
                    ReplaceTransform((RectTransform)Activator.CreateInstance(type, true));
                return transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal void ReplaceTransform(Transform replacement)
        {
            var old = transform;
            replacement.gameObject = this;
            replacement.TakeOver(old);
            components[0] = replacement;
            old.destroyed = true;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.ActiveForQueries) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var result = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.ActiveForQueries)
                    result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        /// <summary>Active for GetComponent(s)InChildren/InParent: in the scene, or inside a prefab.</summary>
        internal bool ActiveForQueries
        {
            get
            {
                if (!transform.root.gameObject.isAsset) return activeInHierarchy;
                return activeSelfFlag && (transform.parent == null || transform.parent.gameObject.ActiveForQueries);
            }
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !ActiveForQueries) yield break;
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return g;
        }

        internal void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToList())
                if (c is MonoBehaviour)
                    Messages.Call(c, methodName, value);
        }

        public static GameObject Find(string name)
        {
            return EngineLoop.FindObjects(typeof(GameObject), false).Cast<GameObject>().FirstOrDefault(g => g.name == name);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}

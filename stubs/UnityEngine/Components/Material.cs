// Stand-in for UnityEngine.Material: a material asset's colours and render queue, kept as state;
// nothing is drawn. A new material has the main colour "_Color" (white), as Unity's default
// shader has.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        int queue = -1;

        public Material() { colors["_Color"] = Color.white; }

        /// <summary>A copy of source, as Renderer.material makes for its renderer alone.</summary>
        public Material(Material source)
        {
            name = source.name;
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
            queue = source.queue;
        }

        public Color color
        {
            get { Color c; return colors.TryGetValue("_Color", out c) ? c : Color.black; }
            set { colors["_Color"] = value; }
        }

        public bool HasProperty(string propertyName) { return colors.ContainsKey(propertyName); }

        /// <summary>-1 stands for the shader's own queue, which is Geometry (2000) here.</summary>
        public int renderQueue
        {
            get { return queue < 0 ? 2000 : queue; }
            set { queue = value; }
        }
    }
}

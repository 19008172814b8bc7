// Stand-in for UnityEngine.Material: keeps its colour properties; copies with new Material(source).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        /// <summary>Stand-in extra: a material asset as the host would load it.</summary>
        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, Color> pair in source.m_Colors) m_Colors[pair.Key] = pair.Value;
        }

        /// <summary>The "_Color" property (white until set).</summary>
        public Color color
        {
            get { return m_Colors.TryGetValue("_Color", out Color value) ? value : Color.white; }
            set { m_Colors["_Color"] = value; }
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }
    }
}

// Stand-in for UnityEngine's asset types (no engine on this machine; art and sound are blank).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Font : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            content = text ?? "";
        }

        public string text { get { return content; } }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public Color GetColor(string name)
        {
            return colors.TryGetValue(name, out Color value) ? value : Color.white;
        }

        // The float properties the game has set, standing in for the shader's.
        public string[] GetPropertyNames(MaterialPropertyType type)
        {
            // The type argument is ignored; Unity lists the shader's properties of that type.
            return new List<string>(floats.Keys).ToArray();
        }
    }

    /// <summary>
    /// Only Float exists here; Unity's enum also has Int, Vector, Texture and other kinds.
    /// </summary>
    public enum MaterialPropertyType
    {
        Float
    }
}

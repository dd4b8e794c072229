// Stand-in for the engine's asset types Texture, Texture2D, Sprite, Shader and Material (the engine
// is not available here). Texture2D holds real pixels; Material keeps the values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, RGB24, ARGB32 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>Pixels, row by row from the bottom, as the engine keeps them.</summary>
        internal Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        /// <summary>
        /// The textureFormat and mipChain arguments are ignored in this stub: pixels are always
        /// kept as Color32 with no mipmaps, while Unity stores the given format and builds a mip
        /// chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        internal void SetPixelData(int w, int h, Color32[] data)
        {
            width = w;
            height = h;
            pixels = data;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    /// <summary>
    /// Find never gives null in this stub, unlike Unity, which returns null for a shader name it
    /// cannot find.
    /// </summary>
    public sealed class Shader : Object
    {
        /// <summary>Shaders are art that is not here: every name gives a plain shader.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => values.TryGetValue("_MainTex", out object v) ? (Texture)v : null;
            set => values["_MainTex"] = value;
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset("_MainTex");
            set => SetTextureOffset("_MainTex", value);
        }

        public void EnableKeyword(string keyword) => values["keyword:" + keyword] = true;

        public void SetFloat(string name, float value) => values[name] = value;

        public float GetFloat(string name) => values.TryGetValue(name, out object v) ? (float)v : 0f;

        public void SetColor(string name, Color value) => values[name] = value;

        public Color GetColor(string name) => values.TryGetValue(name, out object v) ? (Color)v : Color.white;

        public void SetTextureOffset(string name, Vector2 value) => values[name + "_ST_Offset"] = value;

        public Vector2 GetTextureOffset(string name) => values.TryGetValue(name + "_ST_Offset", out object v) ? (Vector2)v : default;
    }
}

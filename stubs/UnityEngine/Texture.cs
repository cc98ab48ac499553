// Stands in for the Unity engine (textures with real pixels, PNG through BigGustave, sprites, materials, shaders).
using System;
using System.Collections.Generic;
using BigGustave;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, PVRTC_RGB2 = 30, ETC_RGB4 = 34 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        public virtual int width => m_Width;
        public virtual int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    /// <summary>Pixels kept as RGBA bytes, row 0 at the bottom as in Unity.</summary>
    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        TextureFormat m_Format;
        bool m_Readable = true;
        static Texture2D s_White;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            m_Format = textureFormat;
            m_Pixels = new Color32[m_Width * m_Height];
        }

        public TextureFormat format => m_Format;

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White is null)
                {
                    s_White = new Texture2D(4, 4) { name = "UnityWhite" };
                    Array.Fill(s_White.m_Pixels, new Color32(255, 255, 255, 255));
                }
                return s_White;
            }
        }

        bool HasAlpha => m_Format == TextureFormat.RGBA32 || m_Format == TextureFormat.ARGB32 || m_Format == TextureFormat.ARGB4444 || m_Format == TextureFormat.Alpha8;

        Color32[] Pixels
        {
            get
            {
                if (!m_Readable) throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
                return m_Pixels;
            }
        }

        Color32 Store(Color32 c)
        {
            if (!HasAlpha) c.a = 255;
            return c;
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            else
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y) => Pixels[Index(x, y)];

        public void SetPixel(int x, int y, Color color)
        {
            Color32[] p = Pixels;
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) p[y * m_Width + x] = Store(color);
        }

        public Color[] GetPixels() => Array.ConvertAll(Pixels, c => (Color)c);
        /// <summary>
        /// Here, and in SetPixels32 below, a shorter array fills only its own length and leaves the
        /// other pixels unchanged; Unity rejects an array with fewer pixels than the texture holds.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
            Color32[] p = Pixels;
            for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = Store(colors[i]);
        }
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels32(Color32[] colors)
        {
            Color32[] p = Pixels;
            for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = Store(colors[i]);
        }

        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) m_Readable = false;
        }

        public bool Resize(int width, int height)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            m_Pixels = new Color32[m_Width * m_Height];
            return true;
        }
        /// <summary>Nothing is rendered here, so there is nothing to read back: the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { _ = Pixels; }

        internal bool Decode(byte[] data, bool markNonReadable)
        {
            Png png;
            try { png = Png.Open(data); }
            catch (Exception) { return false; }
            m_Format = png.HasAlphaChannel ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            m_Readable = true;
            Resize(png.Width, png.Height);
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Pixel p = png.GetPixel(x, m_Height - 1 - y);
                    m_Pixels[y * m_Width + x] = new Color32(p.R, p.G, p.B, png.HasAlphaChannel ? p.A : (byte)255);
                }
            m_Readable = !markNonReadable;
            return true;
        }

        internal byte[] Encode()
        {
            Color32[] px = Pixels;
            var b = PngBuilder.Create(m_Width, m_Height, true);
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = px[y * m_Width + x];
                    b.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, m_Height - 1 - y);
                }
            return b.Save();
        }

        internal override Object CloneAsset()
        {
            var t = new Texture2D(m_Width, m_Height, m_Format, false) { filterMode = filterMode, wrapMode = wrapMode, m_Readable = m_Readable };
            Array.Copy(m_Pixels, t.m_Pixels, m_Pixels.Length);
            return t;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes PNG bytes into the texture (resized to the image); false when the bytes are no PNG.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false) => tex.Decode(data, markNonReadable);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Encode();
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        /// <summary>
        /// Nothing is allocated here, so Release does nothing; in Unity it frees the texture's GPU
        /// memory and its contents are lost.
        /// </summary>
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public float pixelsPerUnit => m_PixelsPerUnit;
    }

    public sealed class Shader : Object
    {
    }

    /// <summary>Keeps the values set on it; nothing draws with them.</summary>
    public class Material : Object
    {
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string n, Color value) => m_Colors[n] = value;
        public Color GetColor(string n) => m_Colors.TryGetValue(n, out var c) ? c : default;
        public void SetFloat(string n, float value) => m_Floats[n] = value;
        public float GetFloat(string n) => m_Floats.TryGetValue(n, out var f) ? f : 0;
        public void SetTexture(string n, Texture value) => m_Textures[n] = value;
        public Texture GetTexture(string n) => m_Textures.TryGetValue(n, out var t) ? t : null;

        public void CopyPropertiesFromMaterial(Material m)
        {
            m_Colors = new Dictionary<string, Color>(m.m_Colors);
            m_Floats = new Dictionary<string, float>(m.m_Floats);
            m_Textures = new Dictionary<string, Texture>(m.m_Textures);
        }

        internal override Object CloneAsset() => new Material(this);
    }
}

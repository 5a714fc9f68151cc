// Stand-in for Unity's asset types (Texture, Texture2D, ImageConversion, Sprite, Material, Shader, RenderTexture, TextAsset, Font, ScriptableObject, Resources), for the .NET build.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width, m_Height;
        internal IntPtr m_NativePtr;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        // No GPU here: a texture's "native pointer" is its instance id, or the pointer it was created from.
        public IntPtr GetNativeTexturePtr() => m_NativePtr != IntPtr.Zero ? m_NativePtr : new IntPtr(GetInstanceID());
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain arguments are accepted but ignored. Unity uses them to choose
        /// the pixel format and whether mipmaps are allocated.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width; m_Height = height;
        }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex) =>
            new Texture2D(width, height, format, mipChain) { m_NativePtr = nativeTex };

        Color32[] Pixels => m_Pixels ??= new Color32[m_Width * m_Height];
        /// <summary>
        /// Apply has an empty body. In Unity it uploads pixel changes to the GPU, but with no GPU
        /// here there is nothing to upload.
        /// </summary>
        public void Apply() { }
        // Nothing is rendered here, so there is nothing to read back: the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }

        internal override Object CloneAsset()
        {
            var t = (Texture2D)base.CloneAsset();
            t.m_Pixels = (Color32[])m_Pixels?.Clone();
            return t;
        }

        // Reads the size from a PNG or JPEG header (the pixels themselves are not decoded).
        internal bool Load(byte[] data)
        {
            if (!ImageHeader.TryGetSize(data, out int w, out int h)) return false;
            m_Width = w; m_Height = h; m_Pixels = null;
            return true;
        }

        internal byte[] ToPng() => ImageHeader.EncodePng(m_Width, m_Height, Pixels);
        internal byte[] ToJpg() => ImageHeader.EncodeBlankJpeg(m_Width, m_Height);
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Unlike Unity's LoadImage, which decodes the PNG or JPEG into the texture's pixels, this
        /// stub only takes the width and height from the header and leaves the pixels blank; it
        /// still returns false when the data is not a readable PNG or JPEG.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.ToPng();
        /// <summary>
        /// Unity encodes the texture's own pixels. This stub ignores them and always gives a flat
        /// mid-grey JPEG of the texture's size.
        /// </summary>
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.ToJpg();
    }

    internal static class ImageHeader
    {
        internal static bool TryGetSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(16));
                height = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(20));
                return width > 0 && height > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                byte marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                int len = (d[i + 2] << 8) | d[i + 3];
                bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (sof)
                {
                    height = (d[i + 5] << 8) | d[i + 6];
                    width = (d[i + 7] << 8) | d[i + 8];
                    return width > 0 && height > 0;
                }
                i += 2 + len;
            }
            return false;
        }

        internal static byte[] EncodePng(int w, int h, Color32[] pixels)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = h - 1; y >= 0; y--) // Unity's rows go bottom-up, PNG's top-down
                {
                    z.WriteByte(0);
                    for (int x = 0; x < w; x++) { var p = pixels[y * w + x]; z.Write(new[] { p.r, p.g, p.b, p.a }); }
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8; ihdr[9] = 6; // 8-bit RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head); s.Write(data);
            var crc = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32(head.AsSpan(4), data));
            s.Write(crc);
        }

        static uint Crc32(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b)
        {
            uint c = 0xFFFFFFFF;
            foreach (var span in new[] { a.ToArray(), b.ToArray() })
                foreach (var x in span)
                {
                    c ^= x;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
            return ~c;
        }

        // A valid baseline greyscale JPEG of the given size, every 8x8 block flat mid-grey (no pixels are rendered here).
        internal static byte[] EncodeBlankJpeg(int w, int h)
        {
            var s = new MemoryStream();
            void Seg(byte marker, params byte[] body)
            {
                s.WriteByte(0xFF); s.WriteByte(marker);
                s.WriteByte((byte)((body.Length + 2) >> 8)); s.WriteByte((byte)(body.Length + 2));
                s.Write(body);
            }
            s.Write(new byte[] { 0xFF, 0xD8 });
            var dqt = new byte[65]; Array.Fill(dqt, (byte)1); dqt[0] = 0;
            Seg(0xDB, dqt);
            Seg(0xC0, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 1, 1, 0x11, 0);
            var huff = new byte[16]; huff[0] = 1; // a single code, of length 1
            Seg(0xC4, Concat(new byte[] { 0x00 }, huff, new byte[] { 0 }));  // DC: category 0
            Seg(0xC4, Concat(new byte[] { 0x10 }, huff, new byte[] { 0 }));  // AC: end of block
            Seg(0xDA, 1, 1, 0x00, 0, 63, 0);
            long bits = 2L * ((w + 7) / 8) * ((h + 7) / 8); // per block: DC "0", EOB "0"
            long bytes = (bits + 7) / 8;
            for (long i = 0; i < bytes - 1; i++) s.WriteByte(0);
            int pad = (int)(bytes * 8 - bits);
            byte last = (byte)((1 << pad) - 1);
            s.WriteByte(last);
            if (last == 0xFF) s.WriteByte(0);
            s.Write(new byte[] { 0xFF, 0xD9 });
            return s.ToArray();
        }

        static byte[] Concat(params byte[][] parts)
        {
            var list = new List<byte>();
            foreach (var p in parts) list.AddRange(p);
            return list.ToArray();
        }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored. In Unity it sets the bits of the render texture's depth
        /// buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
        public static RenderTexture active { get; set; }
    }

    /// <summary>
    /// Unity's Sprite carries a texture, rect, pivot and more. This stub has no members of its own,
    /// so it serves only as a type.
    /// </summary>
    public sealed class Sprite : Object { }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        /// <summary>
        /// Unity's Shader.Find returns null when no shader of that name exists. This stub always
        /// makes a new Shader with the given name, so a caller's null check never fires.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name)
        {
            lock (s_Ids) return s_Ids.TryGetValue(name, out var id) ? id : s_Ids[name] = s_Ids.Count + 1;
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        Texture GetTexture(string name) => m_Props.TryGetValue(name, out var t) ? t as Texture : null;
        void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST.offset"] = value;
        public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST.scale"] = value;
        public void SetMatrix(int nameID, Matrix4x4 matrix) => m_Props["#" + nameID] = matrix;
        internal override Object CloneAsset()
        {
            var m = (Material)base.CloneAsset();
            m.m_Props = new Dictionary<string, object>(m_Props);
            return m;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            StandIn.Runtime.Send(so, "Awake");
            StandIn.Runtime.Send(so, "OnEnable");
            return so;
        }
    }

    public static class Resources
    {
        // A TextAsset comes from the file Resources/<path>.{txt,json,bytes} beside the program when it exists. Other
        // assets (fonts) only matter to a renderer, so a new one of that type is made, named after the path's last part.
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (typeof(TextAsset).IsAssignableFrom(type))
            {
                foreach (var ext in new[] { ".txt", ".json", ".bytes", "" })
                {
                    var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
                return null;
            }
            // Unity's Resources.Load returns null for any path that holds no asset. Here, any
            // non-abstract type with a public parameterless constructor that is neither a
            // Component nor a GameObject gets a fresh instance, whatever the path.
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }
}

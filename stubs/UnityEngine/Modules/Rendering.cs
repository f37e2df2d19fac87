// Stand-in for UnityEngine's rendering types: renderers, materials, shaders, textures and meshes as plain property bags.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();
        static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();

        /// <summary>
        /// Unknown names here create and cache a new shader, so this never returns null. Unity
        /// returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!loaded.TryGetValue(name, out Shader s))
                loaded[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalVector(string name, Vector4 value) => globalVectors[name] = value;
        public static Vector4 GetGlobalVector(string name) => globalVectors.TryGetValue(name, out Vector4 v) ? v : default;
    }

    public class ComputeShader : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int? _renderQueue;

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
            _renderQueue = source._renderQueue;
        }

        /// <summary>
        /// Falls back to 2000 whatever the shader is. In Unity, an unset queue reports the shader's
        /// own render queue.
        /// </summary>
        public int renderQueue { get => _renderQueue ?? 2000; set => _renderQueue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetInt(string name, int value) => floats[name] = value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color v) ? v : new Color(1f, 1f, 1f, 1f);
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture v) ? v : null;
        void SetTextureOffset(string name, Vector2 value) { Vector4 st = ST(name); vectors[name + "_ST"] = new Vector4(st.x, st.y, value.x, value.y); }
        Vector2 GetTextureOffset(string name) { Vector4 st = ST(name); return new Vector2(st.z, st.w); }
        void SetTextureScale(string name, Vector2 value) { Vector4 st = ST(name); vectors[name + "_ST"] = new Vector4(value.x, value.y, st.z, st.w); }
        Vector2 GetTextureScale(string name) { Vector4 st = ST(name); return new Vector2(st.x, st.y); }
        Vector4 ST(string name) => vectors.TryGetValue(name + "_ST", out Vector4 v) ? v : new Vector4(1f, 1f, 0f, 0f);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public float mipMapBias { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) { Resize(width, height); }

        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }


        // PNG (8-bit, non-interlaced) is decoded; other data leaves the texture as it was, as Unity does on failure.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int w = BE(data, 16), h = BE(data, 20), depth = data[24], type = data[25];
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (depth != 8 || channels == 0 || data[28] != 0) return false;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = BE(data, p);
                string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                if (kind == "IDAT") idat.Write(data, p + 8, len);
                p += 12 + len;
            }
            idat.Position = 2;
            var raw = new MemoryStream();
            using (var z = new DeflateStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] src = raw.ToArray();
            int stride = w * channels;
            if (src.Length < (stride + 1) * h) return false;
            var prev = new byte[stride];
            var cur = new byte[stride];
            Resize(w, h);
            for (int row = 0; row < h; row++)
            {
                int f = src[row * (stride + 1)];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int x = src[row * (stride + 1) + 1 + i];
                    int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                    cur[i] = (byte)(f == 1 ? x + a : f == 2 ? x + b : f == 3 ? x + (a + b) / 2
                        : f == 4 ? x + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : x);
                }
                for (int px = 0; px < w; px++)
                {
                    int o = px * channels;
                    float g = cur[o] / 255f;
                    pixels[(h - 1 - row) * w + px] = channels >= 3
                        ? new Color(g, cur[o + 1] / 255f, cur[o + 2] / 255f, channels == 4 ? cur[o + 3] / 255f : 1f)
                        : new Color(g, g, g, channels == 2 ? cur[o + 1] / 255f : 1f);
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int row = height - 1; row >= 0; row--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[row * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Math.Max(0, Math.Min(255, (int)Math.Round(v * 255f))));
                }
            }
            byte[] rawBytes = raw.ToArray();
            var zs = new MemoryStream();
            zs.WriteByte(0x78); zs.WriteByte(0x01);
            using (var d = new DeflateStream(zs, CompressionMode.Compress, true)) d.Write(rawBytes, 0, rawBytes.Length);
            uint s1 = 1, s2 = 0;
            foreach (byte b in rawBytes) { s1 = (s1 + b) % 65521; s2 = (s2 + s1) % 65521; }
            WriteBE(zs, (int)((s2 << 16) | s1));
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream();
            WriteBE(ihdr, width); WriteBE(ihdr, height);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", zs.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static int BE(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        static void WriteBE(Stream s, int v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        static void Chunk(Stream s, string kind, byte[] body)
        {
            WriteBE(s, body.Length);
            byte[] k = System.Text.Encoding.ASCII.GetBytes(kind);
            s.Write(k, 0, 4); s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Concat(k, body))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBE(s, (int)~crc);
        }

        static IEnumerable<byte> Concat(byte[] a, byte[] b) { foreach (byte x in a) yield return x; foreach (byte x in b) yield return x; }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, depthBufferBits;
        public RenderTextureDescriptor(int width, int height) { this.width = width; this.height = height; depthBufferBits = 0; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public Color clearedTo { get; set; }

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits) { }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];

        public Bounds bounds { get; private set; }
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }

        void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material _material;
        bool instanced;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => _material; set { _material = value; instanced = false; } }

        // As in Unity: reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    _material = _material == null ? new Material(Shader.Find("Standard")) { name = "Default-Material" } : new Material(_material) { name = _material.name + " (Instance)" };
                    instanced = true;
                }
                return _material;
            }
            set => sharedMaterial = value;
        }

        protected virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;

        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = m.bounds;
                var b = new Bounds(transform.TransformPoint(lb.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { get; set; }
        /// <summary>
        /// Bounds come from the unskinned mesh placed by this transform, with bones and animation
        /// playing no part. Unity's skinned bounds follow the root bone and, when requested, the
        /// current pose.
        /// </summary>
        protected override Mesh BoundsMesh => sharedMesh;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public static class Graphics
    {
        public static readonly List<(Rect screenRect, Texture texture, Material mat)> drawnTextures = new List<(Rect, Texture, Material)>();

        /// <summary>
        /// Only records the call in drawnTextures for later inspection; nothing is drawn, unlike
        /// Unity, which renders the texture to the screen.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
            drawnTextures.Add((screenRect, texture, mat));
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            // Only remembers the colour on the active render texture; clearDepth is ignored and no
            // pixels change, whereas Unity clears the actual buffers.
            if (clearColor && RenderTexture.active != null) RenderTexture.active.clearedTo = backgroundColor;
        }
    }

    public static class QualitySettings
    {
        public static float lodBias { get; set; } = 1f;
        public static int streamingMipmapsMaxLevelReduction { get; set; } = 2;
        public static bool streamingMipmapsAddAllCameras { get; set; } = true;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum OpaqueSortMode { Default, FrontToBack, NoDistanceSort }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
}

// Stand-in for Unity's cameras, physics raycasts and rendering data. There is no renderer: cameras
// compute rays and viewport points from their pose and field of view, textures hold real pixels
// (EncodeToPNG writes a real PNG), materials keep the properties they are given and GL draws
// nothing. Only the members the scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Scripts reach these types through the engine's live-object list (Camera.main,
    /// Physics.Raycast) and through RenderTexture.active, which GL.Clear fills and
    /// Texture2D.ReadPixels reads back, so clearing a render texture and then reading it gives real
    /// colours.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public sealed class Camera : Behaviour
    {
        public static Camera current;
        public static Camera main
        {
            get { return Engine.LiveObjects(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera"); }
        }

        public float fieldOfView = 60f;
        /// <summary>
        /// Near and far clip planes are fixed constants in this stub, unlike Unity, where
        /// nearClipPlane and farClipPlane are settable camera properties.
        /// </summary>
        const float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        public DepthTextureMode depthTextureMode;
        float aspectValue;
        Matrix4x4? projection;

        public float aspect
        {
            get { return aspectValue != 0 ? aspectValue : (float)pixelWidth / Math.Max(1, pixelHeight); }
            set { aspectValue = value; }
        }
        public int pixelWidth { get { return (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width); } }
        public int pixelHeight { get { return (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height); } }

        public Matrix4x4 projectionMatrix
        {
            get { return projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            set { projection = value; }
        }

        /// <summary>World to camera space, OpenGL style: the camera looks down -z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture; rect = other.rect; depthTextureMode = other.depthTextureMode;
            aspectValue = other.aspectValue; projection = other.projection;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        float TanHalf { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float vx = position.x / Math.Max(1, pixelWidth) * 2 - 1, vy = position.y / Math.Max(1, pixelHeight) * 2 - 1;
            var local = new Vector3(vx * TanHalf * aspect, vy * TanHalf, 1);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>x and y run 0..1 across the view; z is the distance along the view direction.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Math.Abs(l.z) < 1e-6f) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3((l.x / (l.z * TanHalf * aspect) + 1) / 2, (l.y / (l.z * TanHalf) + 1) / 2, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        /// <summary>The distance along the ray to this collider, or null when it misses.</summary>
        internal virtual float? Intersect(Ray ray) { return null; }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override float? Intersect(Ray ray)
        {
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            var c = transform.TransformPoint(center);
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            if (disc < 0) return null;
            float sq = (float)Math.Sqrt(disc), t = -b - sq;
            // A ray that starts inside the sphere falls through to the far root and counts as a
            // hit, unlike Unity, where Physics.Raycast does not detect colliders that contain the
            // ray's origin.
            if (t < 0) t = -b + sq;
            return t < 0 ? (float?)null : t;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }
        /// <summary>The nearest enabled collider on an active object within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance;
            bool any = false;
            foreach (Collider c in Engine.LiveObjects(typeof(Collider)))
            {
                if (!c.enabled) continue;
                var t = c.Intersect(ray);
                if (t.HasValue && t.Value <= best)
                {
                    best = t.Value;
                    any = true;
                    hitInfo = new RaycastHit { collider = c, distance = t.Value, point = ray.GetPoint(t.Value) };
                }
            }
            return any;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader in this stub, unlike Unity, where Shader.Find returns null
        /// for a shader that does not exist.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        internal Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; properties = new Dictionary<string, object>(source.properties); }
        Material() { }
        internal override void AfterCloneObject() { properties = new Dictionary<string, object>(properties); }

        T Get<T>(string key) { return properties.TryGetValue(key, out var v) && v is T t ? t : default(T); }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// The pass count is fixed at 1 whatever the shader, so only pass 0 succeeds in SetPass,
        /// unlike Unity, where both depend on the shader's passes.
        /// </summary>
        public int passCount { get { return 1; } }
        public bool SetPass(int pass) { return pass == 0; }
        public void SetFloat(string key, float v) { properties[key] = v; }
        public float GetFloat(string key) { return Get<float>(key); }
        public void SetVector(string key, Vector4 v) { properties[key] = v; }
        public Vector4 GetVector(string key) { return Get<Vector4>(key); }
        public void SetColor(string key, Color v) { properties[key] = v; }
        public Color GetColor(string key) { return Get<Color>(key); }
        public void SetMatrix(string key, Matrix4x4 v) { properties[key] = v; }
        public void SetTexture(string key, Texture v) { properties[key] = v; }
        public Texture GetTexture(string key) { return Get<Texture>(key); }
        public void SetTextureScale(string key, Vector2 v) { properties[key + "_ST.scale"] = v; }
        public Vector2 GetTextureScale(string key) { return properties.TryGetValue(key + "_ST.scale", out var v) ? (Vector2)v : Vector2.one; }
        public void SetTextureOffset(string key, Vector2 v) { properties[key + "_ST.offset"] = v; }
        public Vector2 GetTextureOffset(string key) { return Get<Vector2>(key + "_ST.offset"); }
        /// <summary>The properties scripts have set, by name (the host's inspect shows them).</summary>
        public IEnumerable<KeyValuePair<string, object>> Properties() { return properties; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, R8 = 63 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, R8 = 16 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        byte[] data;
        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipChain argument is ignored and only one level of pixels is stored, unlike Unity,
        /// which allocates mip levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format;
            data = new byte[width * height * BytesPerPixel(format)];
        }
        internal override void AfterCloneObject() { data = (byte[])data.Clone(); }

        static int BytesPerPixel(TextureFormat f) { return f == TextureFormat.Alpha8 || f == TextureFormat.R8 ? 1 : f == TextureFormat.RGB24 ? 3 : 4; }

        public void LoadRawTextureData(byte[] raw)
        {
            if (raw.Length < data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Array.Copy(raw, data, data.Length);
        }
        public byte[] GetRawTextureData() { return (byte[])data.Clone(); }
        /// <summary>
        /// Apply does nothing here, since pixels live only in the managed array; in Unity it
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public Color32[] GetPixels32()
        {
            var px = new Color32[width * height];
            for (int i = 0; i < px.Length; i++) px[i] = GetPixel32(i);
            return px;
        }
        Color32 GetPixel32(int i)
        {
            switch (format)
            {
                case TextureFormat.Alpha8: return new Color32(255, 255, 255, data[i]);
                case TextureFormat.R8: return new Color32(data[i], 0, 0, 255);
                case TextureFormat.RGB24: return new Color32(data[i * 3], data[i * 3 + 1], data[i * 3 + 2], 255);
                case TextureFormat.ARGB32: return new Color32(data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3], data[i * 4]);
                default: return new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
            }
        }
        void SetPixel32(int i, Color32 c)
        {
            switch (format)
            {
                case TextureFormat.Alpha8: data[i] = c.a; break;
                case TextureFormat.R8: data[i] = c.r; break;
                case TextureFormat.RGB24: data[i * 3] = c.r; data[i * 3 + 1] = c.g; data[i * 3 + 2] = c.b; break;
                case TextureFormat.ARGB32: data[i * 4] = c.a; data[i * 4 + 1] = c.r; data[i * 4 + 2] = c.g; data[i * 4 + 3] = c.b; break;
                default: data[i * 4] = c.r; data[i * 4 + 1] = c.g; data[i * 4 + 2] = c.b; data[i * 4 + 3] = c.a; break;
            }
        }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length && i < width * height; i++) SetPixel32(i, colors[i]); }

        /// <summary>Reads from RenderTexture.active, or else from the screen, which holds Camera.main's background colour.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            Color32 screen = Camera.main != null ? (Color32)Camera.main.backgroundColor : new Color32(0, 0, 0, 255);
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx >= width || ty >= height) continue;
                    SetPixel32(ty * width + tx, rt != null ? rt.Pixel((int)source.x + x, (int)source.y + y) : screen);
                }
        }

        /// <summary>A real PNG: 8-bit RGBA, rows from the top.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    var c = GetPixel32(y * width + x);
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void WriteBE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static uint[] crcTable;
        static void Chunk(Stream s, string type, byte[] body)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            var head = new byte[8];
            WriteBE(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = 0xffffffff;
            for (int i = 4; i < 8; i++) crc = crcTable[(crc ^ head[i]) & 0xff] ^ (crc >> 8);
            foreach (var b in body) crc = crcTable[(crc ^ b) & 0xff] ^ (crc >> 8);
            var tail = new byte[4];
            WriteBE(tail, 0, crc ^ 0xffffffff);
            s.Write(tail, 0, 4);
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int depth;
        public RenderTextureFormat format;
        Color32[] pixels;
        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        internal void Fill(Color32 c) { pixels = Enumerable.Repeat(c, width * height).ToArray(); }
        internal Color32 Pixel(int x, int y)
        {
            return pixels != null && x >= 0 && y >= 0 && x < width && y < height && pixels.Length == width * height ? pixels[y * width + x] : new Color32(0, 0, 0, 0);
        }
    }

    /// <summary>Immediate-mode drawing; nothing is drawn here, but Clear fills RenderTexture.active.</summary>
    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color32[] colors32 = new Color32[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// The mesh property returns and sets the shared mesh itself, unlike Unity, where the first
        /// read of MeshFilter.mesh instantiates a copy for this filter.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !instanced) { sharedMaterial = Instantiate(sharedMaterial); instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
        bool instanced;
    }
    public class MeshRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public sealed class Animation : Behaviour
    {
        public void Rewind() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored and the sprite only remembers its texture, unlike Unity,
        /// where they define the sprite's area and origin.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, name = texture?.name ?? "" };
        }
    }

    /// <summary>Keeps the mesh, material, alpha and colour it is given.</summary>
    public sealed class CanvasRenderer : Component
    {
        public Mesh mesh { get; private set; }
        public int materialCount;
        public bool cull;
        public Material material { get; private set; }
        public float alpha { get; private set; } = 1;
        public Color color { get; private set; } = Color.white;
        public void Clear() { mesh = null; material = null; }
        public void SetMesh(Mesh m) { mesh = m; }
        /// <summary>
        /// The index is ignored and a single material is kept, so a later call overwrites an
        /// earlier one, unlike Unity, where each index holds its own material.
        /// </summary>
        public void SetMaterial(Material m, int index) { material = m; }
        public void SetAlpha(float a) { alpha = a; }
        public void SetColor(Color c) { color = c; }
        public void DisableRectClipping() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }
}

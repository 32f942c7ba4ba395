// Stand-in for UnityEngine's rendering types: Texture2D with real pixels, Camera with real projection math; materials, meshes,
// renderers, lights, particles, GL/Gizmos drawing are plain (they hold values, nothing is drawn); Graphics.DrawTexture from OnGUI is
// recorded with what the GUI drew.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps textures, meshes and materials as data that code can read back. Texture2D holds a
    /// Color32 buffer that SetPixels, PackTextures and LoadImage fill and that GetPixels and
    /// EncodeToPNG read. Mesh and Renderer copy their arrays in and out, and Renderer.material
    /// clones a shared material the first time the renderer asks for its own. Camera maps world
    /// points to screen pixels and back using its transform, its field of view and the size of its
    /// target texture or of the screen.
    /// </summary>
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipmap argument is ignored and no mip chain is kept, while Unity builds one when the
        /// argument is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.format = format; Init(width, height); }
        void Init(int width, int height) { w = width; h = height; pixels = new Color32[width * height]; }

        // Formats without alpha keep alpha at 1, as Unity's do; channels are held as bytes (Unity's 32-bit formats).
        Color32 Store(Color32 c) { if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565) c.a = 255; return c; }
        void CheckRect(int x, int y, int bw, int bh)
        {
            if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h) throw new ArgumentException("Texture rectangle is out of bounds");
        }

        public Color[] GetPixels() { return GetPixels(0, 0, w, h); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckRect(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return result;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckRect(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * w + x + i] = Store(colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }
        /// <summary>
        /// Apply does nothing here because the pixel array is the texture itself, while Unity sends
        /// changed pixels to the GPU only on Apply.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// The format and pixels are left as they are, while Unity compresses the texture to a
        /// compressed format.
        /// </summary>
        public void Compress(bool highQuality) { }
        /// <summary>Nothing is rendered here: the pixels are left as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        // Not a real PNG: "RGBA", width and height (little-endian int32), then the raw RGBA bytes, rows from the bottom.
        // LoadImage of this stand-in reads it back.
        static readonly byte[] Magic = { (byte)'R', (byte)'G', (byte)'B', (byte)'A' };
        public byte[] EncodeToPNG()
        {
            var data = new byte[12 + pixels.Length * 4];
            Magic.CopyTo(data, 0);
            BitConverter.GetBytes(w).CopyTo(data, 4);
            BitConverter.GetBytes(h).CopyTo(data, 8);
            for (int i = 0; i < pixels.Length; i++)
            {
                data[12 + i * 4] = pixels[i].r; data[13 + i * 4] = pixels[i].g; data[14 + i * 4] = pixels[i].b; data[15 + i * 4] = pixels[i].a;
            }
            return data;
        }
        /// <summary>Reads what EncodeToPNG wrote; anything else is not an image here: false, and a blank 8x8 texture.</summary>
        public bool LoadImage(byte[] data)
        {
            int width = data != null && data.Length >= 12 && data.Take(4).SequenceEqual(Magic) ? BitConverter.ToInt32(data, 4) : -1;
            int height = width >= 0 ? BitConverter.ToInt32(data, 8) : -1;
            if (width < 0 || height < 0 || data.Length != 12 + (long)width * height * 4) { format = TextureFormat.RGBA32; Init(8, 8); return false; }
            format = TextureFormat.RGBA32;
            Init(width, height);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(data[12 + i * 4], data[13 + i * 4], data[14 + i * 4], data[15 + i * 4]);
            return true;
        }

        /// <summary>Packs the textures on shelves into this texture (power-of-two sides) and returns their rects in UV space.
        /// Textures are not scaled down when the atlas would pass maximumAtlasSize.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048)
        {
            int side = 1, maxW = 0;
            long area = 0;
            foreach (Texture2D t in textures) { maxW = Math.Max(maxW, t.w); area += (long)(t.w + padding) * (t.h + padding); }
            while (side < maxW || (long)side * side < area) side *= 2;
            var at = new Vector2[textures.Length];
            int x = 0, y = 0, rowH = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                if (x > 0 && x + textures[i].w > side) { x = 0; y += rowH + padding; rowH = 0; }
                at[i] = new Vector2(x, y);
                x += textures[i].w + padding;
                rowH = Math.Max(rowH, textures[i].h);
            }
            int height = 1;
            while (height < y + rowH) height *= 2;
            Init(side, height);
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D t = textures[i];
                SetPixels((int)at[i].x, (int)at[i].y, t.w, t.h, t.GetPixels());
                rects[i] = new Rect(at[i].x / side, at[i].y / height, (float)t.w / side, (float)t.h / height);
            }
            return rects;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored, while Unity uses it for the bits of the depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }
        public static RenderTexture active;
    }

    public class WebCamTexture : Texture
    {
        /// <summary>
        /// Play starts no capture, so width and height stay 0, while Unity's Play starts the device
        /// camera feed.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>Every shader name is found here (there are no shader assets): the same Shader object for the same name.</summary>
        public static Shader Find(string name)
        {
            // Unity's Shader.Find gives null for a name it doesn't have.
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        internal Renderer owner;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color> { ["_Color"] = Color.white };
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>(), scales = new Dictionary<string, Vector2>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            colors = new Dictionary<string, Color>(source.colors); floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets); scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; } set { SetTextureOffset("_MainTex", value); } }
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : default(Color); }
        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out Texture t) ? t : null; }
        public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
        public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }
        public bool SetPass(int pass) { return true; }
    }

    public struct BoneWeight { public int boneIndex0, boneIndex1, boneIndex2, boneIndex3; }
    public struct CombineInstance { public Mesh mesh; public Matrix4x4 transform; }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0], uvs2 = new Vector2[0];
        Vector4[] tans = new Vector4[0];
        Color[] cols = new Color[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        readonly List<string> blendShapes = new List<string>();

        // The arrays are copied in and out, as Unity's are.
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])tans.Clone(); } set { tans = (Vector4[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
        public Vector2[] uv2 { get { return (Vector2[])uvs2.Clone(); } set { uvs2 = (Vector2[])value.Clone(); } }
        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = (Color[])value.Clone(); } }
        public BoneWeight[] boneWeights { get { return (BoneWeight[])weights.Clone(); } set { weights = (BoneWeight[])value.Clone(); } }
        public Matrix4x4[] bindposes { get { return (Matrix4x4[])poses.Clone(); } set { poses = (Matrix4x4[])value.Clone(); } }
        public int vertexCount { get { return verts.Length; } }
        public Bounds bounds;

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value >= 1 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }
        /// <summary>All sub-meshes' triangles; setting makes one sub-mesh and recalculates the bounds (as Unity does).</summary>
        public int[] triangles { get { return subMeshes.SelectMany(s => s).ToArray(); } set { subMeshes = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); } }
        public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
        public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); RecalculateBounds(); }

        public int blendShapeCount { get { return blendShapes.Count; } }
        public string GetBlendShapeName(int shapeIndex) { return blendShapes[shapeIndex]; }
        /// <summary>Unity's way to add a blend shape (the Player gives meshes their shapes with it); only the name is kept.</summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) { if (!blendShapes.Contains(shapeName)) blendShapes.Add(shapeName); }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0]; uvs = new Vector2[0]; uvs2 = new Vector2[0]; cols = new Color[0];
            weights = new BoneWeight[0]; subMeshes = new List<int[]> { new int[0] }; bounds = default(Bounds);
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (int[] t in subMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 face = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                    n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        /// <summary>
        /// Vertices and triangles keep their order, while Unity reorders them for the GPU.
        /// </summary>
        public void Optimize() { }

        /// <summary>Joins the meshes (vertices and normals moved by each instance's matrix when useMatrices; uvs and triangles kept),
        /// into one sub-mesh or one sub-mesh per instance.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var u = new List<Vector2>(); var tris = new List<int[]>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                int offset = v.Count;
                v.AddRange(m.verts.Select(p => useMatrices ? ci.transform.MultiplyPoint3x4(p) : p));
                n.AddRange(m.norms.Length == m.verts.Length ? m.norms.Select(d => useMatrices ? ci.transform.MultiplyVector(d).normalized : d) : new Vector3[m.verts.Length]);
                u.AddRange(m.uvs.Length == m.verts.Length ? m.uvs : new Vector2[m.verts.Length]);
                tris.Add(m.subMeshes.SelectMany(s => s).Select(i => i + offset).ToArray());
            }
            Clear();
            verts = v.ToArray(); norms = n.ToArray(); uvs = u.ToArray();
            subMeshes = mergeSubMeshes ? new List<int[]> { tris.SelectMany(t => t).ToArray() } : tris;
            if (subMeshes.Count == 0) subMeshes.Add(new int[0]);
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        Mesh instance;
        /// <summary>As in Unity, reading it gives the filter's own mesh, made empty if it had none.</summary>
        public Mesh mesh { get { return instance ?? (instance = new Mesh()); } set { instance = value; } }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled = true;
        public bool castShadows = true, receiveShadows = true;

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { Material[] m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1]; m[0] = value; mats = m; }
        }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); } }
        /// <summary>As in Unity: the renderer's own copy of its first material (made on first use, named "... (Instance)"); a new one if it has none.</summary>
        public Material material
        {
            get { if (mats.Length == 0) mats = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material", owner = this } }; return Own(0); }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); }
            set { sharedMaterials = value; }
        }
        Material Own(int i)
        {
            if (mats[i] == null || mats[i].owner == this) return mats[i];
            Material[] m = (Material[])mats.Clone();
            m[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
            mats = m;
            return m[i];
        }

        internal virtual Mesh BoundsMesh { get { return GetComponent<MeshFilter>()?.mesh; } }
        /// <summary>World bounds of the mesh's bounds (its eight corners through the transform); a unit box scaled by lossyScale
        /// at the position when there is no mesh or its bounds are empty.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh;
                if (m == null || m.bounds.size == Vector3.zero) return new Bounds(transform.position, transform.lossyScale);
                Matrix4x4 world = transform.localToWorldMatrix;
                Bounds local = m.bounds;
                var b = new Bounds(world.MultiplyPoint3x4(local.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(world.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        float[] blendWeights = new float[0];
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
        internal override Mesh BoundsMesh { get { return sharedMesh; } }
        public float GetBlendShapeWeight(int index) { return index < blendWeights.Length ? blendWeights[index] : 0f; }
        public void SetBlendShapeWeight(int index, float value)
        {
            if (index >= blendWeights.Length) Array.Resize(ref blendWeights, index + 1);
            blendWeights[index] = value;
        }
    }

    public class LineRenderer : Renderer { }
    public class ParticleRenderer : Renderer { }
    public class ParticleEmitter : Component { }
    public class ParticleSystem : Component { public int maxParticles = 1000; }
    public class Light : Behaviour { }

    public class GUIText : Behaviour
    {
        public string text = "";
        public TextAnchor anchor;
        public TextAlignment alignment;
        public Font font;
        public int fontSize;
    }

    public class TextMesh : Component { public string text = ""; }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera tagged "MainCamera"; else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] all = FindObjectsOfType<Camera>();
                // Unity gives null when no camera carries the MainCamera tag; falling back to an
                // untagged camera is this stub's own behaviour.
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }
        /// <summary>
        /// Draws nothing and leaves targetTexture as it is, while Unity renders the camera once
        /// when this is called.
        /// </summary>
        public void Render() { }

        float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        // Half sizes of the view at distance 1 (perspective, 60 degrees by default).
        float HalfHeight { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        float HalfWidth { get { return HalfHeight * PixelWidth / PixelHeight; } }

        /// <summary>Screen pixels (origin bottom left) and z = distance along the camera's forward.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float vx = (p.x / (p.z * HalfWidth) + 1f) * 0.5f, vy = (p.y / (p.z * HalfHeight) + 1f) * 0.5f;
            return new Vector3(vx * PixelWidth, vy * PixelHeight, p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float vx = position.x / PixelWidth * 2f - 1f, vy = position.y / PixelHeight * 2f - 1f;
            Vector3 p = new Vector3(vx * HalfWidth * position.z, vy * HalfHeight * position.z, position.z);
            return transform.position + transform.rotation * p;
        }
        /// <summary>The ray from the near plane through the screen point, away from the camera.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }

    public static class RenderSettings { public static Color ambientLight; }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    /// <summary>A texture drawn from OnGUI shows on the screen as GUI.DrawTexture's does, and is recorded the same way.</summary>
    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture) { GUI.DrawTexture(screenRect, texture); }
        /// <summary>
        /// In this and the next overloads, the borders, source rect and color are dropped, so the
        /// whole texture is recorded untinted. Unity draws only the source region, keeps the
        /// borders unscaled and tints by the color.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { GUI.DrawTexture(screenRect, texture); }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { GUI.DrawTexture(screenRect, texture); }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color) { GUI.DrawTexture(screenRect, texture); }
    }
}

// Stand-in for the Unity engine: shaders, materials, textures, sprites, meshes and renderers as plain data.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum LightType { Point = 2 }
    public enum LightShadows { None, Soft = 2 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>The shader of that name (one instance per name).</summary>
        public static Shader Find(string name)
        {
            // Any name gives a shader here, made on its first request and kept; Unity's
            // Shader.Find returns null for a shader it cannot find.
            if (!byName.TryGetValue(name, out Shader shader) || !shader)
                byName[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count;
            return id;
        }
    }

    /// <summary>Properties are kept by name; a material has a property once it was given a value.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<string> keywords = new List<string>();
        internal Renderer owner;   // the renderer whose own copy this is (Renderer.material)

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (var pair in source.values) values[pair.Key] = pair.Value;
            keywords.AddRange(source.keywords);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }

        public bool HasProperty(string name) => values.ContainsKey(name);

        T Get<T>(string name) => values.TryGetValue(name, out object v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => Get<Color>(name);
        public void SetTexture(string name, Texture value) => values[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) => values[nameID] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null) foreach (var pair in other.values) values[pair.Key] = pair.Value;
        }

    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        static Texture2D white;
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mip chain arguments are ignored here, and the pixels are kept only as a
        /// Color array, while Unity creates the texture in the requested format and with a mip
        /// chain when one is asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture => white ? white : white = Filled("white", Color.white);

        static Texture2D Filled(string name, Color color)
        {
            var texture = new Texture2D(4, 4) { name = name };
            for (int i = 0; i < texture.pixels.Length; i++) texture.pixels[i] = color;
            return texture;
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void SetPixels(Color[] colors) => System.Array.Copy(colors, pixels, pixels.Length);
        /// <summary>
        /// Does nothing here, since pixels exist only in the array; in Unity, Apply uploads the
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
    }

    public class Mesh : Object
    {
        readonly List<int[]> submeshes = new List<int[]> { new int[0] };

        /// <summary>
        /// The mesh arrays here are handed out and taken as they are, so editing a returned array
        /// changes the mesh; Unity's getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;

        public int subMeshCount
        {
            get => submeshes.Count;
            set
            {
                while (submeshes.Count < value) submeshes.Add(new int[0]);
                if (value < submeshes.Count) submeshes.RemoveRange(value, submeshes.Count - value);
            }
        }

        public int[] triangles
        {
            get { var all = new List<int>(); foreach (int[] s in submeshes) all.AddRange(s); return all.ToArray(); }
            // Bounds are left unchanged here, unlike Unity, which recalculates the bounding volume
            // when triangles are assigned.
            set { subMeshCount = 1; submeshes[0] = (int[])value.Clone(); }
        }

        public void SetTriangles(int[] triangles, int submesh) => submeshes[submesh] = (int[])triangles.Clone();
        public int[] GetTriangles(int submesh) => (int[])submeshes[submesh].Clone();
        public void MarkDynamic() { }

        public void Clear()
        {
            vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; boneWeights = new BoneWeight[0];
            submeshes.Clear();
            submeshes.Add(new int[0]);
            bounds = default;
        }

        internal Mesh Copy()
        {
            var copy = new Mesh
            {
                name = name, vertices = (Vector3[])vertices.Clone(), normals = (Vector3[])normals.Clone(), uv = (Vector2[])uv.Clone(),
                boneWeights = (BoneWeight[])boneWeights.Clone(), bounds = bounds, subMeshCount = subMeshCount,
            };
            for (int i = 0; i < submeshes.Count; i++) copy.submeshes[i] = (int[])submeshes[i].Clone();
            return copy;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        // Replaced, never changed in place, so a copied renderer (Instantiate) shares nothing it edits.
        Material[] shared = new Material[0];
        MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = (Material[])value.Clone(); }

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { var list = shared.Length == 0 ? new Material[1] : sharedMaterials; list[0] = value; shared = list; }
        }

        // Reading material(s) gives this renderer its own copies, made once.
        Material Own(int i)
        {
            Material m = shared[i];
            if (m && m.owner != this)
            {
                var list = sharedMaterials;
                list[i] = m = new Material(m) { name = m.name + " (Instance)", owner = this };
                shared = list;
            }
            return m;
        }

        public Material material
        {
            get => shared.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = new MaterialPropertyBlock(); block.CopyFrom(properties); }

        protected virtual Mesh BoundsMesh => GetComponent<MeshFilter>() ? GetComponent<MeshFilter>().sharedMesh : null;

        /// <summary>World box around the mesh (a point at the transform without one).</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (!mesh) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? local.max.x : local.min.x,
                        (i & 2) != 0 ? local.max.y : local.min.y, (i & 4) != 0 ? local.max.z : local.min.z)));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        protected override Mesh BoundsMesh => sharedMesh;

        /// <summary>A snapshot of the mesh (its rest data; no skinning is simulated).</summary>
        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (!sharedMesh) return;
            Mesh copy = sharedMesh.Copy();
            mesh.vertices = copy.vertices; mesh.normals = copy.normals; mesh.uv = copy.uv; mesh.bounds = copy.bounds;
            mesh.subMeshCount = copy.subMeshCount;
            for (int i = 0; i < copy.subMeshCount; i++) mesh.SetTriangles(copy.GetTriangles(i), i);
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float widthMultiplier { get; set; } = 1f;
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
    }
}

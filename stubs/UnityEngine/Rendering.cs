// Stand-in for UnityEngine's rendering objects (Unity engine): renderers, materials, meshes,
// textures, sprites, cameras, lights and gizmos. Nothing is drawn; each object keeps its values.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Rendering objects that only hold state: materials keep properties in dictionaries, meshes
    /// keep lists, renderers copy shared materials on first material access, and the camera builds
    /// rays from the screen size.
    /// </summary>
    public class Shader : Object { }

    /// <summary>Keeps property values by name; `color` is the "_Color" property.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out var t) ? t : null;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    }

    public class Texture : Object { }

    public class Sprite : Object
    {
        /// <summary>Pixel rect of the sprite in its texture.</summary>
        public Rect rect { get; set; }
    }

    public class Mesh : Object
    {
        private List<Vector3> _vertices = new List<Vector3>();
        private List<int> _triangles = new List<int>();
        private List<Vector2> _uv = new List<Vector2>();

        public void SetVertices(List<Vector3> inVertices) => _vertices = new List<Vector3>(inVertices);
        /// <summary>
        /// The submesh argument is ignored and a single triangle list is kept, unlike Unity, which
        /// stores triangles per submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh) => _triangles = new List<int>(inTriangles);
        /// <summary>
        /// UV channels other than 0 are dropped here, while Unity keeps each channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = new List<Vector2>(uvs); }

        /// <summary>Axis-aligned box around the vertices.</summary>
        public Bounds bounds
        {
            get
            {
                if (_vertices.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(_vertices[0], Vector3.zero);
                foreach (var v in _vertices) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// mesh and sharedMesh are the same object in this stub; in Unity, reading mesh gives the
        /// filter its own copy of the shared mesh.
        /// </summary>
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    /// <summary>`material`/`materials` hand out per-renderer copies of the shared materials on first use, as the engine does.</summary>
    public class Renderer : Component
    {
        private Material[] _shared = new Material[0];
        [System.NonSerialized] private bool _instanced;

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])_shared.Clone();
            set { _shared = value != null ? (Material[])value.Clone() : new Material[0]; _instanced = false; }
        }

        public Material sharedMaterial
        {
            get => _shared.Length > 0 ? _shared[0] : null;
            set { if (_shared.Length == 0) _shared = new Material[1]; _shared[0] = value; }
        }

        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    for (int i = 0; i < _shared.Length; i++)
                        if (_shared[i] != null) _shared[i] = new Material(_shared[i]);
                    _instanced = true;
                }
                return (Material[])_shared.Clone();
            }
            set { sharedMaterials = value; _instanced = true; }
        }

        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; _instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Light : Behaviour { }

    /// <summary>A perspective camera. `main` is the first enabled camera tagged "MainCamera" in an active object.</summary>
    public class Camera : Behaviour
    {
        private static readonly List<Camera> All = new List<Camera>();

        public Camera() { All.Add(this); }

        public static Camera main
        {
            get
            {
                All.RemoveAll(c => c == null);
                return All.Find(c => c.enabled && !c.gameObject.IsAsset && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        /// <summary>A ray from the camera through a screen pixel (y up), from fieldOfView and the screen's aspect.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (Screen.width > 0 ? 2f * position.x / Screen.width - 1f : 0f) * halfHeight * aspect;
            float y = (Screen.height > 0 ? 2f * position.y / Screen.height - 1f : 0f) * halfHeight;
            var t = transform;
            // The ray starts at the camera's position, while Unity starts it on the near clip
            // plane.
            return new Ray(t.position, t.forward + t.right * x + t.up * y);
        }
    }

    /// <summary>Editor-only drawing: calls are accepted and ignored.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

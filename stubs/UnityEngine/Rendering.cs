// Stand-in for the Unity engine (UnityEngine.dll): rendering, as plain data holders. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    /// A texture with a pixel array.
    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        int Index(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return y * width + x;
        }

        public Color GetPixel(int x, int y) => _pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c;
        }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] colors) => colors.CopyTo(_pixels, 0);
        /// <summary>
        /// Does nothing in this stub, while Unity uploads the changed pixels to the GPU; reads here
        /// see SetPixel writes at once.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Rect rect;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader in this stub, unlike Unity, which returns null when no shader
        /// of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        /// <summary>
        /// The shader argument is ignored in this stub, while Unity builds the material from it.
        /// </summary>
        public Material(Shader shader) { }
        public Material(Material source)
        {
            foreach (var p in source._properties) _properties[p.Key] = p.Value;
            name = source.name;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => Get("_MainTex_ST_Offset", Vector2.zero); set => _properties["_MainTex_ST_Offset"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST_Scale", Vector2.one); set => _properties["_MainTex_ST_Scale"] = value; }

        T Get<T>(string key, T def) => _properties.TryGetValue(key, out var v) ? (T)v : def;

        public Color GetColor(string n) => Get(n, Color.white);
        public void SetColor(string n, Color c) => _properties[n] = c;
        public void SetFloat(string n, float f) => _properties[n] = f;
        internal IEnumerable<KeyValuePair<string, object>> Floats => _properties.Where(p => p.Value is float);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void SetTexture(string n, Texture t) => _properties[n] = t;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];

        public void RecalculateBounds() { }

        public void RecalculateNormals()
        {
            normals = new Vector3[vertices.Length];
            // Sets every normal to Vector3.back whatever the triangles, unlike Unity, which
            // computes normals from the triangles.
            for (var i = 0; i < normals.Length; i++) normals[i] = Vector3.back;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] _materials = new Material[0];

        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public int sortingOrder;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        /// The renderer's own copy, made at the first access, as in Unity.
        public Material material
        {
            get
            {
                if (_materials.Length == 0 || _materials[0] == null) return null;
                if (!_instanced)
                {
                    _materials[0] = new Material(_materials[0]);
                    _instanced = true;
                }
                return _materials[0];
            }
            set { _materials = new[] { value }; _instanced = true; }
        }
        bool _instanced;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh
        {
            // Returns the shared mesh itself, unlike Unity, which gives the filter its own copy of
            // the shared mesh on first access.
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh();
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] _positions = new Vector3[2]; // two, as a new one has in Unity
        public bool useWorldSpace = true;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetVertexCount(int count) => positionCount = count;
        public void SetPosition(int index, Vector3 p) => _positions[index] = p;
        public Vector3 GetPosition(int index) => _positions[index];
        public void SetPositions(Vector3[] positions)
        {
            for (var i = 0; i < positions.Length && i < _positions.Length; i++) _positions[i] = positions[i];
        }
        /// <summary>
        /// These two setters ignore their arguments in this stub, while Unity applies the colors
        /// and widths to the line.
        /// </summary>
        public void SetColors(Color start, Color end) { }
        public void SetWidth(float start, float end) { }
    }

    public class TrailRenderer : Renderer { }

    /// The legacy particle system: emission is recorded, nothing is simulated.
    public class ParticleEmitter : Component
    {
        public bool emit;
        public float minEmission = 10f, maxEmission = 10f;
        public Vector3 localVelocity;
        public void ClearParticles() { }
    }

    public class ParticleRenderer : Renderer { }


    /// An orthographic camera on the 1280x720 screen.
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        /// The viewport, in normalized screen coordinates.
        public Rect rect = new Rect(0, 0, 1, 1);

        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public float aspect => pixelRect.height == 0 ? 1f : pixelRect.width / pixelRect.height;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            var halfH = orthographicSize;
            var halfW = halfH * aspect;
            return new Vector3(local.x / (2 * halfW) + 0.5f, local.y / (2 * halfH) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var halfH = orthographicSize;
            var halfW = halfH * aspect;
            return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2 * halfW, (v.y - 0.5f) * 2 * halfH, v.z));
        }

        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            var r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            var r = pixelRect;
            return new Vector3(v.x * r.width + r.x, v.y * r.height + r.y, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
    }

    /// Gizmos are drawn only in the editor: nothing is drawn here.
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

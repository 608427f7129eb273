// Stand-in for UnityEngine (Unity 4.6 API): cameras, renderers, materials, shaders, textures and lights. Nothing is drawn;
// values set are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds rendering state in plain properties and dictionaries and draws nothing. Camera rays
    /// and screen points come from fieldOfView or orthographicSize and the viewport rect, never
    /// from projectionMatrix, whereas in Unity a custom projection matrix changes them.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Starts as the identity, and ResetProjectionMatrix returns it to the identity, unlike
        /// Unity, where the matrix follows fieldOfView, aspect and the clip planes until it is set
        /// by hand.
        /// </summary>
        Matrix4x4 projection = Matrix4x4.identity;

        /// <summary>The enabled cameras on active scene objects, by depth.</summary>
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> result = new List<Camera>();
                foreach (GameObject go in Engine.SceneObjects())
                {
                    foreach (Camera camera in go.GetComponents<Camera>())
                    {
                        if (camera.enabled && go.activeInHierarchy)
                            result.Add(camera);
                    }
                }
                result.Sort((a, b) => a.depth.CompareTo(b.depth));
                return result.ToArray();
            }
        }

        public int cullingMask { get; set; } = -1;

        public float depth { get; set; }

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        /// <summary>The viewport, normalized to the screen.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public RenderTexture targetTexture { get; set; }

        public Matrix4x4 projectionMatrix
        {
            get { return projection; }
            set { projection = value; }
        }

        public float pixelWidth
        {
            get { return rect.width * Screen.width; }
        }

        public float pixelHeight
        {
            get { return rect.height * Screen.height; }
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render()
        {
        }

        public void ResetProjectionMatrix()
        {
            projection = Matrix4x4.identity;
        }

        // Half extents of the view at distance 1 (perspective) or of the box (orthographic).
        Vector2 HalfView()
        {
            float aspect = pixelHeight > 0f ? pixelWidth / pixelHeight : 1f;
            float halfHeight = orthographic ? orthographicSize : (float) Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        /// <summary>A ray from the near plane through a screen point (pixels; z ignored).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector2 half = HalfView();
            float nx = pixelWidth > 0f ? (position.x - rect.x * Screen.width) / pixelWidth * 2f - 1f : 0f;
            float ny = pixelHeight > 0f ? (position.y - rect.y * Screen.height) / pixelHeight * 2f - 1f : 0f;
            Quaternion rotation = transform.rotation;
            Vector3 origin;
            Vector3 direction;
            if (orthographic)
            {
                origin = transform.position + rotation * new Vector3(nx * half.x, ny * half.y, nearClipPlane);
                direction = rotation * Vector3.forward;
            }
            else
            {
                Vector3 local = new Vector3(nx * half.x, ny * half.y, 1f);
                origin = transform.position + rotation * (local * nearClipPlane);
                direction = rotation * local;
                direction.Normalize();
            }
            return new Ray(origin, direction);
        }

        /// <summary>Screen pixels of a world point; z is its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            Vector2 half = HalfView();
            float scale = orthographic || local.z == 0f ? 1f : local.z;
            float nx = local.x / (half.x * scale);
            float ny = local.y / (half.y * scale);
            return new Vector3(rect.x * Screen.width + (nx + 1f) * 0.5f * pixelWidth, rect.y * Screen.height + (ny + 1f) * 0.5f * pixelHeight, local.z);
        }
    }

    public class Renderer : Component
    {
        Material shared;

        public bool enabled { get; set; } = true;

        public bool castShadows { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        /// <summary>Never null: a plain material is made on demand.</summary>
        public Material sharedMaterial
        {
            // Unity returns null for a renderer with no material; this getter makes and keeps a
            // Diffuse one instead.
            get
            {
                if (shared == null)
                    shared = new Material(Shader.Find("Diffuse"));
                return shared;
            }
            set { shared = value; }
        }

        /// <summary>This renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (shared == null || shared.owner != this)
                {
                    // The copy keeps the source's name, unlike Unity, which appends " (Instance)"
                    // to the name of a material made this way.
                    shared = shared == null ? new Material(Shader.Find("Diffuse")) : new Material(shared);
                    shared.owner = this;
                }
                return shared;
            }
            set
            {
                shared = value;
                if (value != null)
                    value.owner = this;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> positions = new List<Vector3>();
        float startWidth = 1f;
        float endWidth = 1f;

        public void SetPosition(int index, Vector3 position)
        {
            while (positions.Count <= index)
                positions.Add(Vector3.zero);
            positions[index] = position;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        internal Renderer owner;

        Material()
            : this(Shader.Find("Diffuse"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<int, object> property in source.properties)
                properties[property.Key] = property.Value;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Vector2 mainTextureOffset { get; set; }

        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

        T Get<T>(int id, T unset)
        {
            object value;
            return properties.TryGetValue(id, out value) && value is T ? (T) value : unset;
        }

        /// <summary>An unset colour reads white, the usual default of a shader's colour property.</summary>
        public Color GetColor(int nameID)
        {
            return Get(nameID, Color.white);
        }

        public Color GetColor(string propertyName)
        {
            return GetColor(Shader.PropertyToID(propertyName));
        }

        public void SetColor(int nameID, Color color)
        {
            properties[nameID] = color;
        }

        public void SetColor(string propertyName, Color color)
        {
            SetColor(Shader.PropertyToID(propertyName), color);
        }

        public float GetFloat(int nameID)
        {
            return Get(nameID, 0f);
        }

        public float GetFloat(string propertyName)
        {
            return GetFloat(Shader.PropertyToID(propertyName));
        }

        public void SetFloat(int nameID, float value)
        {
            properties[nameID] = value;
        }

        public void SetFloat(string propertyName, float value)
        {
            SetFloat(Shader.PropertyToID(propertyName), value);
        }

        public Texture GetTexture(int nameID)
        {
            return Get<Texture>(nameID, null);
        }

        public void SetTexture(int nameID, Texture texture)
        {
            properties[nameID] = texture;
        }

        public void SetVector(int nameID, Vector4 vector)
        {
            properties[nameID] = vector;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        Shader()
        {
        }

        /// <summary>A plain shader for any name, the same object each time.</summary>
        public static Shader Find(string name)
        {
            // Unknown names get a new shader rather than the null that Unity returns.
            Shader shader;
            if (!shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>A stable id per property name.</summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }

        /// <summary>
        /// Both keyword methods have empty bodies, unlike Unity, which switches the global shader
        /// keyword.
        /// </summary>
        public static void EnableKeyword(string keyword)
        {
        }

        public static void DisableKeyword(string keyword)
        {
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        protected Texture()
        {
        }

        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        Texture2D()
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// format and mipmap are ignored; only the size is kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixels(Color[] colors)
        {
            pixels = colors;
        }

        /// <summary>
        /// Leaves the stored pixels untouched, unlike Unity, which copies them from the active
        /// render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public sealed class RenderTexture : Texture
    {
        bool created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create()
        {
            created = true;
            return true;
        }

        public bool IsCreated()
        {
            return created;
        }

        public void Release()
        {
            created = false;
        }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public LightShadows shadows { get; set; }

        public float shadowStrength { get; set; } = 1f;

        public float shadowBias { get; set; } = 0.05f;

        public int cullingMask { get; set; } = -1;
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}

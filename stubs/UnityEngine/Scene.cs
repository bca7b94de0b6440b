// Stands in for the engine's scene, camera and texture API (UnityEngine, UnityEngine.SceneManagement,
// UnityEngine.Rendering). Objects keep the values set on them; nothing is rendered, so a texture
// read back from a camera keeps the image it was loaded with.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Scene objects here only keep the values set on them. Camera.Render draws nothing: it records
    /// the camera and takes the Texture2D found on a renderer's material in its scene. Unlike the
    /// engine's ReadPixels, this one copies that image's whole PNG and does not read the given
    /// rectangle.
    /// </summary>
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum TextureFormat { ARGB32 = 5 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Texture2D : Texture
    {
        byte[] m_Png = Array.Empty<byte>();

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Takes a PNG image; its size comes from the IHDR header.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is accepted, unlike the engine, which also loads JPG. Width and height
            // are read as the big-endian IHDR fields, and the pixels are never decoded.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            m_Png = data;
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var camera = Camera.LastRendered;
            if (camera?.targetTexture == RenderTexture.active && camera?.Shown != null)
                m_Png = camera.Shown.m_Png;
        }

        public void Apply() { }
        public byte[] EncodeToPNG() => m_Png;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never null here, unlike the engine, which gives null for a shader name it does not know.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { }
        public Texture mainTexture { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; }
        public Vector3 forward => new Vector3(0, 0, 1);
        public void LookAt(Transform target) { }
        public void Rotate(float x, float y, float z) { }
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
        public float characterSize { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public class Camera : Component
    {
        internal static Camera LastRendered;
        internal Texture2D Shown;

        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public RenderingPath renderingPath { get; set; }
        public SceneManagement.Scene scene { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;

        /// <summary>Shows the texture of the first plane in the camera's scene.</summary>
        public void Render()
        {
            LastRendered = this;
            foreach (var go in scene?.Objects ?? new List<GameObject>())
                if (go.GetComponent<Renderer>()?.material?.mainTexture is Texture2D t)
                    Shown = t;
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> m_Components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Add<Transform>(typeof(Transform));
            foreach (var type in components)
                Add<Component>(type);
        }

        T Add<T>(Type type) where T : Component
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            m_Components.Add(c);
            return (T)c;
        }

        public Transform transform { get; }
        public T GetComponent<T>() where T : Component => (T)m_Components.Find(c => c is T);

        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString(), typeof(Renderer));
    }
}

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        internal readonly List<GameObject> Objects = new List<GameObject>();
    }

    public static class SceneManager
    {
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => scene.Objects.Add(go);
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Vulkan = 21 }
}

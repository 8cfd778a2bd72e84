// Stands in for the engine's cameras, renderers, materials, textures, particles, audio and gizmos.
// Nothing is drawn or heard: a camera projects points and gives its frustum planes; a renderer has
// bounds from its object's place, turn and scale; Texture2D keeps 8-bit pixels and encodes a real PNG
// (StbImageWriteSharp); a particle system plays for its duration; an AudioSource plays for its clip's
// length of game time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class UnassignedReferenceException : Exception { public UnassignedReferenceException(string message) : base(message) { } }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, orthographicSize = 5f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public bool orthographic;
        /// <summary>The screen the camera renders to; the host may set it.</summary>
        public int pixelWidth = 1280, pixelHeight = 720;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        float HalfHeight(float depth) => orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hy = HalfHeight(l.z), hx = hy * aspect;
            return new Vector3((l.x / hx + 1f) * 0.5f * pixelWidth, (l.y / hy + 1f) * 0.5f * pixelHeight, l.z);
        }

        internal Plane[] FrustumPlanes()
        {
            Vector3 c = transform.position, f = transform.forward, r = transform.right, u = transform.up;
            Plane[] sides;
            if (orthographic)
            {
                float hy = orthographicSize, hx = hy * aspect;
                sides = new[] { new Plane(r, c - r * hx), new Plane(-r, c + r * hx), new Plane(u, c - u * hy), new Plane(-u, c + u * hy) };
            }
            else
            {
                float ty = HalfHeight(1f), tx = ty * aspect;
                sides = new[] { new Plane(r + f * tx, c), new Plane(-r + f * tx, c), new Plane(u + f * ty, c), new Plane(-u + f * ty, c) };
            }
            return sides.Concat(new[] { new Plane(f, c + f * nearClipPlane), new Plane(-f, c + f * farClipPlane) }).ToArray();
        }
    }

    public class Light : Behaviour { }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly List<string> properties;
        /// <summary>A material whose shader has these properties ("_Color" when none are named).</summary>
        public Material(params string[] propertyNames) { properties = propertyNames.Length > 0 ? propertyNames.ToList() : new List<string> { "_Color" }; }
        public Material(Material source) { properties = source.properties.ToList(); color = source.color; name = source.name; }
        public bool HasProperty(string propertyName) => properties.Contains(propertyName);
    }

    public class Renderer : Behaviour
    {
        /// <summary>The box of the mesh or sprite in the object's own space (a unit cube unless the scene sets it).</summary>
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
        public Material sharedMaterial;
        [NonSerialized] Material instance;
        public Bounds bounds => Bounds.Of(transform, localBounds.center, localBounds.size);
        /// <summary>This renderer's own copy of its shared material, made when first asked for.</summary>
        public Material material
        {
            get => instance ?? (instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material());
            set { instance = value; sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Sprite : Object { }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            pixels = new Color[width * height];
        }
        static float Byte(float v) => Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;
        int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;
        /// <summary>Coordinates outside the texture repeat it, as the default wrap mode does.</summary>
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        /// <summary>Channels are kept in 8 bits, as the formats here do; RGB24 keeps no alpha.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = new Color(Byte(color.r), Byte(color.g), Byte(color.b), format == TextureFormat.RGB24 ? 1f : Byte(color.a));
        }
        /// <summary>The PNG stores the top row first; the texture's row 0 is its bottom.</summary>
        public byte[] EncodeToPNG()
        {
            int n = format == TextureFormat.RGB24 ? 3 : 4;
            var data = new byte[width * height * n];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * n;
                    data[i] = (byte)Mathf.RoundToInt(c.r * 255); data[i + 1] = (byte)Mathf.RoundToInt(c.g * 255); data[i + 2] = (byte)Mathf.RoundToInt(c.b * 255);
                    if (n == 4) data[i + 3] = (byte)Mathf.RoundToInt(c.a * 255);
                }
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(data, width, height,
                n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    /// <summary>Particles as state: playing from when it is enabled (playOnAwake) for its duration, unless it loops.</summary>
    public class ParticleSystem : Behaviour
    {
        public float duration = 5f;
        public bool loop = true, playOnAwake = true;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;
        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() => Stop();
        public void Play() { playing = true; startedAt = Time.time; }
        public void Stop() => playing = false;
        public bool isStopped => !(playing && (loop || Time.time - startedAt < duration));
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Sound as state: a clip counts as playing for its length of game time (a looping clip until Stop).</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute, loop;
        [NonSerialized] float until;
        [NonSerialized] bool looping;
        public bool isPlaying => looping || Time.time < until;
        public void Play()
        {
            Stop();
            if (clip == null) return;
            if (loop) looping = true; else until = Time.time + clip.length;
        }
        public void PlayOneShot(AudioClip oneShot) { if (oneShot != null) until = Mathf.Max(until, Time.time + oneShot.length); }
        public void Stop() { looping = false; until = 0; }
        void OnDisable() => Stop();
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

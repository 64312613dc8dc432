// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio, UnityEngine.Networking): only the
// types and members Megafon calls. The Engine class runs them in place of the engine's player loop,
// audio device and screen. It is not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Runs the behaviours as the engine's player loop would, and keeps what a player hears and sees.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Object> objects = new List<Object>();
        /// <summary>Every sound started, in order: the source, the clip and the volume.</summary>
        public static readonly List<(AudioSource source, AudioClip clip, float volume)> Heard = new List<(AudioSource, AudioClip, float)>();
        /// <summary>The tint of each texture the last frame drew over the screen.</summary>
        public static readonly List<Color> Drawn = new List<Color>();

        /// <summary>Forgets every object, sound and drawing, as a new game does.</summary>
        public static void Reset() { objects.Clear(); Heard.Clear(); Drawn.Clear(); Time.time = 0f; }

        /// <summary>
        /// Advances time by dt, calls Update, LateUpdate and OnGUI of the active behaviours, and ends
        /// the non-looping sounds whose clip has played.
        /// </summary>
        public static void Frame(float dt)
        {
            Time.deltaTime = Time.unscaledDeltaTime = dt;
            Time.time += dt;
            Send(null, "Update");
            Send(null, "LateUpdate");
            Drawn.Clear();
            Send(null, "OnGUI");
            foreach (var s in objects.OfType<AudioSource>()) s.remaining -= dt * Math.Abs(s.pitch);
        }

        /// <summary>Calls OnCollisionEnter of the active behaviours on go, for a hit at that relative velocity.</summary>
        public static void Collide(GameObject go, Vector3 relativeVelocity) =>
            Send(go, "OnCollisionEnter", new Collision { relativeVelocity = relativeVelocity });

        /// <summary>Starts a sound on the audio device: records it and prints a line with its clip, volume and mixer group.</summary>
        internal static void Hear(AudioSource source, AudioClip clip, float volume)
        {
            Heard.Add((source, clip, volume));
            Console.WriteLine($"  звук: {clip.name}, громкость {volume:0.00}, группа {source.outputAudioMixerGroup?.name ?? "нет"}");
        }

        /// <summary>Calls Awake once on each behaviour whose object has become active.</summary>
        internal static void Wake()
        {
            foreach (var b in objects.OfType<MonoBehaviour>().ToList())
                if (!b.awake && b.gameObject.activeInHierarchy) { b.awake = true; Call(b, "Awake"); }
        }

        static void Send(GameObject only, string message, params object[] args)
        {
            foreach (var b in objects.OfType<MonoBehaviour>().ToList())
                if (b.gameObject.activeInHierarchy && (only == null || b.gameObject == only)) Call(b, message, args);
        }

        static void Call(MonoBehaviour b, string message, params object[] args) =>
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);
    }

    /// <summary>The frame's clock, set by Engine.Frame.</summary>
    public static class Time { public static float time, deltaTime, unscaledDeltaTime; }

    /// <summary>Every engine object: a name and an id; each is kept for Resources and the player loop.</summary>
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        public string name;
        public Object() { Engine.objects.Add(this); }
        public int GetInstanceID() => id;
        /// <summary>No scene is ever unloaded here, so every object already survives.</summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool activeSelf = true;
        public readonly Transform transform;
        public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { activeSelf = value; Engine.Wake(); }
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            Engine.Wake();
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>The first T on this object or, failing that, on its nearest parent that has one.</summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class MonoBehaviour : Component { internal bool awake; }

    public enum Space { World, Self }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition, localEulerAngles;
        /// <summary>Turns by angle degrees about axis, added to the Euler angles: exact while a part turns about one axis.</summary>
        public void Rotate(Vector3 axis, float angle, Space relativeTo) => localEulerAngles = localEulerAngles + axis * (angle / axis.magnitude);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
        /// <summary>Smooth noise from 0 to 1: values hashed at whole coordinates, blended by smoothstep between them.</summary>
        public static float PerlinNoise(float x, float y)
        {
            int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
            float fx = x - ix, fy = y - iy;
            fx = fx * fx * (3f - 2f * fx);
            fy = fy * fy * (3f - 2f * fy);
            return Lerp(Lerp(Hash(ix, iy), Hash(ix + 1, iy), fx), Lerp(Hash(ix, iy + 1), Hash(ix + 1, iy + 1), fx), fy);
        }
        static float Hash(int x, int y)
        {
            uint h = (uint)(x * 374761393 + y * 668265263);
            h = (h ^ (h >> 13)) * 1274126177u;
            return (h ^ (h >> 16)) / (float)uint.MaxValue;
        }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices, normals;
        public Vector2[] uv;
        public int[] triangles;
        /// <summary>Nothing here renders or culls, so no bounds are kept.</summary>
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component { public Mesh mesh; }
    public class Renderer : Component { public Material material; }
    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public enum MaterialGlobalIlluminationFlags { None, RealtimeEmissive }

    /// <summary>A shader's settings: its colors by property name and its keywords.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;
        public Material(Shader shader) { this.shader = shader; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string name) => colors.ContainsKey(name);
        public Color GetColor(string name) => colors[name];
        public void SetColor(string name, Color value) => colors[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Light : Component
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    /// <summary>Sample data: samples is the frame count, and the data interleaves the channels.</summary>
    public class AudioClip : Object
    {
        float[] data;
        public int samples, channels, frequency;
        public float length => (float)samples / frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] source, int offsetSamples)
        {
            Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
            return true;
        }
        public bool GetData(float[] target, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, target, 0, Math.Min(target.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>Plays clips on the Engine's audio device; a clip started by Play counts as playing until it has played through.</summary>
    public class AudioSource : Component
    {
        internal float remaining;
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public AudioRolloffMode rolloffMode;
        public bool loop, playOnAwake = true;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
        public bool isPlaying => remaining > 0f;
        public void Play()
        {
            if (clip == null) return;
            remaining = loop ? float.PositiveInfinity : clip.length;
            Engine.Hear(this, clip, volume);
        }
        public void Stop() => remaining = 0f;
        public void PlayOneShot(AudioClip clip, float volumeScale) => Engine.Hear(this, clip, volume * volumeScale);
    }

    public class Collision { public Vector3 relativeVelocity; }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.objects.OfType<T>().ToArray();
    }

    public class Texture2D : Object { public static readonly Texture2D whiteTexture = new Texture2D(); }

    public static class Screen { public static int width = 1920, height = 1080; }

    /// <summary>Immediate-mode drawing: each texture drawn is kept in Engine.Drawn with its tint.</summary>
    public static class GUI
    {
        public static int depth;
        public static Color color = Color.white;
        public static void DrawTexture(Rect position, Texture2D image) => Engine.Drawn.Add(color);
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A bus of the game's audio mixer; the host creates the game's groups.</summary>
    public class AudioMixerGroup : Object { public AudioMixerGroup(string name) { this.name = name; } }
}

namespace UnityEngine.Networking
{
    /// <summary>Declares the namespace that Megafon's usings name; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}

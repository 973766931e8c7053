// Stand-in for the Unity engine, written from the project's calls: what draws, plays sound or
// animates (textures, sprites, materials, renderers, cameras, lights, particles, audio, animators,
// screen and quality settings). Nothing is drawn or played: these hold their values.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int widthValue = 1;
        internal int heightValue = 1;

        public virtual int width
        {
            get => widthValue;
            set => widthValue = value;
        }

        public virtual int height
        {
            get => heightValue;
            set => heightValue = value;
        }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D white;
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            widthValue = Math.Max(1, width);
            heightValue = Math.Max(1, height);
        }

        public static Texture2D whiteTexture => white ??= Filled(Color.white, "UnityWhite");

        static Texture2D Filled(Color c, string name)
        {
            var t = new Texture2D(4, 4) { name = name };
            t.pixels = new Color[16];
            for (int i = 0; i < 16; i++)
            {
                t.pixels[i] = c;
            }
            return t;
        }

        Color[] Pixels => pixels ??= new Color[widthValue * heightValue];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < widthValue && y < heightValue)
            {
                Pixels[y * widthValue + x] = color;
            }
        }

        /// <summary>
        /// Apply does nothing here, since there is no GPU texture; in Unity it uploads the pixels
        /// set by SetPixel to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        // The image is not decoded: the size is read from a PNG or JPEG header when there is one.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            (int w, int h) = ImageSize(data);
            widthValue = w;
            heightValue = h;
            pixels = null;
            return true;
        }

        internal static (int, int) ImageSize(byte[] d)
        {
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
            {
                int w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                int h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return (Math.Max(1, w), Math.Max(1, h));
            }
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF)
                    {
                        break;
                    }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        int h = (d[i + 5] << 8) | d[i + 6];
                        int w = (d[i + 7] << 8) | d[i + 8];
                        return (Math.Max(1, w), Math.Max(1, h));
                    }
                    i += 2 + len;
                }
            }
            return (1, 1);
        }

        internal static Texture2D FromFile(string file)
        {
            var t = new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(file) };
            try
            {
                using (FileStream s = File.OpenRead(file))
                {
                    var head = new byte[Math.Min(65536, (int)s.Length)];
                    int n = s.Read(head, 0, head.Length);
                    Array.Resize(ref head, n);
                    (t.widthValue, t.heightValue) = ImageSize(head);
                }
            }
            catch (IOException)
            {
            }
            return t;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void SetColor(string name, Color value) => properties[name] = value;

        public Color GetColor(string name) => properties.TryGetValue(name, out object v) && v is Color c ? c : Color.white;

        public void SetTexture(string name, Texture value) => properties[name] = value;

        public Texture GetTexture(string name) => properties.TryGetValue(name, out object v) ? v as Texture : null;

        public void EnableKeyword(string keyword) => properties["keyword:" + keyword] = true;

        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_ST_offset"] = value;

        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST_scale"] = value;

        internal override Object CloneAsset()
        {
            var copy = new Material(this);
            return copy;
        }
    }

    public class Renderer : Component
    {
        Material sharedMaterialValue;
        Material instanceMaterial;

        public bool enabled { get; set; } = true;

        // Reading material gives this renderer its own copy, as the engine does.
        public Material material
        {
            get
            {
                if (instanceMaterial == null)
                {
                    sharedMaterialValue ??= new Material { name = "Default-Material" };
                    instanceMaterial = new Material(sharedMaterialValue) { name = sharedMaterialValue.name + " (Instance)" };
                }
                return instanceMaterial;
            }
            set
            {
                instanceMaterial = value;
                sharedMaterialValue = value;
            }
        }

        /// <summary>
        /// Only one material slot exists here. Reading gives a one-element array of the instanced
        /// material, and setting keeps only the first entry, or null for an empty array. A Unity
        /// renderer holds one material per submesh.
        /// </summary>
        public Material[] materials
        {
            get => new[] { material };
            set => material = value.Length > 0 ? value[0] : null;
        }

        // Nothing has a mesh here: the bounds are a point at the object's position.
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => sharedMaterialValue;
            set
            {
                sharedMaterialValue = value;
                instanceMaterial = null;
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Object o in EngineLoop.FindObjects(typeof(Camera)))
                {
                    var c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;

        public float aspect { get; set; } = 16f / 9f;
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;

        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, where Unity reports the actual window or screen size.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class Font : Object
    {
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get => system.startColor;
                set => system.startColor = value.color;
            }

            public float startSizeMultiplier
            {
                get => system.startSize;
                set => system.startSize = value;
            }

            public float startSpeedMultiplier
            {
                get => system.startSpeed;
                set => system.startSpeed = value;
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float radius
            {
                get => system.shapeRadius;
                set => system.shapeRadius = value;
            }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float xMultiplier
            {
                get => system.velocityMultiplier.x;
                set => system.velocityMultiplier.x = value;
            }

            public float yMultiplier
            {
                get => system.velocityMultiplier.y;
                set => system.velocityMultiplier.y = value;
            }

            public float zMultiplier
            {
                get => system.velocityMultiplier.z;
                set => system.velocityMultiplier.z = value;
            }
        }

        float shapeRadius = 1f;
        Vector3 velocityMultiplier = Vector3.one;

        public MainModule main => new MainModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public Color startColor { get; set; } = Color.white;

        public float startSize { get; set; } = 1f;

        public float startSpeed { get; set; } = 5f;

        public float emissionRate { get; set; } = 10f;

        public bool enableEmission { get; set; } = true;

        public int maxParticles { get; set; } = 1000;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        bool paused;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        // Nothing is heard: a clip "plays" until stopped.
        public bool isPlaying => playing && !paused;

        public void Play()
        {
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause() => paused = true;

        public void UnPause() => paused = false;

        /// <summary>
        /// The body is empty, so nothing is created. Unity makes a temporary GameObject with an
        /// AudioSource that plays the clip and is destroyed when it ends.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        /// <summary>
        /// Only an exact match with the stored state name counts. Unity also accepts the name
        /// prefixed with its layer, such as "Base Layer.Run".
        /// </summary>
        public bool IsName(string name) => name != null && name == this.name;
    }

    // An animation clip: its name and length in seconds.
    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    // The animator's controller asset, here only its clips: the state of a clip's name plays it.
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    // Holds what it is told; no state machine runs: the current state is the one last given to
    // Play, left for no state once the controller's clip of that name has played its length.
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state;
        float stateStart;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name) => parameters[name] = true;

        public void SetBool(string name, bool value) => parameters[name] = value;

        public void SetInteger(string name, int value) => parameters[name] = value;

        public void SetFloat(string name, float value) => parameters[name] = value;

        public void Play(string stateName)
        {
            state = stateName;
            stateStart = Time.time;
        }

        /// <summary>
        /// layerIndex is ignored, so every layer reports the same single state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = runtimeAnimatorController == null ? null : Array.Find(runtimeAnimatorController.animationClips, c => c.name == state);
            // speed is not applied. With a clip length of 2, the state clears once Time.time is 2
            // seconds past Play, even at speed 0.5, whereas Unity scales playback by speed.
            if (clip != null && Time.time - stateStart >= clip.length)
            {
                state = null;
            }
            return new AnimatorStateInfo { name = state };
        }
    }
}

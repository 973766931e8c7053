// Stand-in for the Unity engine, written from the project's calls: what draws, plays sound or
// animates (textures, sprites, materials, renderers, cameras, lights, particles, audio, animators,
// screen and quality settings). Nothing is drawn or played: these hold their values.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10,
        DXT5 = 12
    }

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

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D white;
        static Texture2D black;
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            widthValue = Math.Max(1, width);
            heightValue = Math.Max(1, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        public static Texture2D whiteTexture => white ??= Filled(Color.white, "UnityWhite");

        public static Texture2D blackTexture => black ??= Filled(Color.black, "UnityBlack");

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

        public Color GetPixel(int x, int y) =>
            Pixels[Mathf.Clamp(y, 0, heightValue - 1) * widthValue + Mathf.Clamp(x, 0, widthValue - 1)];

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));
        }

        public Color[] GetPixels() => (Color[])Pixels.Clone();

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public bool Resize(int width, int height)
        {
            widthValue = Math.Max(1, width);
            heightValue = Math.Max(1, height);
            pixels = null;
            return true;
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

        public byte[] EncodeToPNG() => new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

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

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            widthValue = width;
            heightValue = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        public Vector4 border { get; private set; }

        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            Sprite s = Create(texture, rect, pivot, pixelsPerUnit);
            s.border = border;
            return s;
        }
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Shader shader { get; set; }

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

        public Vector2 mainTextureOffset { get; set; }

        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public int renderQueue { get; set; } = 2000;

        public void SetColor(string name, Color value) => properties[name] = value;

        public Color GetColor(string name) => properties.TryGetValue(name, out object v) && v is Color c ? c : Color.white;

        public void SetFloat(string name, float value) => properties[name] = value;

        public float GetFloat(string name) => properties.TryGetValue(name, out object v) && v is float f ? f : 0f;

        public void SetInt(string name, int value) => properties[name] = value;

        public int GetInt(string name) => properties.TryGetValue(name, out object v) && v is int i ? i : 0;

        public void SetVector(string name, Vector4 value) => properties[name] = value;

        public Vector4 GetVector(string name) => properties.TryGetValue(name, out object v) && v is Vector4 f ? f : Vector4.zero;

        public void SetTexture(string name, Texture value) => properties[name] = value;

        public Texture GetTexture(string name) => properties.TryGetValue(name, out object v) ? v as Texture : null;

        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_ST_offset"] = value;

        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST_scale"] = value;

        public bool HasProperty(string name) => true;

        public void EnableKeyword(string keyword)
        {
        }

        public void DisableKeyword(string keyword)
        {
        }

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

        public bool isVisible => enabled && gameObject.activeInHierarchy;

        // Reading material gives this renderer its own copy, as the engine does.
        public Material material
        {
            get
            {
                if (instanceMaterial == null && sharedMaterialValue != null)
                {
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

        public Material sharedMaterial
        {
            get => sharedMaterialValue;
            set
            {
                sharedMaterialValue = value;
                instanceMaterial = null;
            }
        }

        public Material[] materials
        {
            get => material == null ? new Material[0] : new[] { material };
            set => material = value.Length > 0 ? value[0] : null;
        }

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, value);
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;

        public Vector3 GetPosition(int index) => points[index];

        public void SetPositions(Vector3[] positions) => points = (Vector3[])positions.Clone();
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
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

        public float orthographicSize { get; set; } = 5f;

        public bool orthographic { get; set; }

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public int cullingMask { get; set; } = -1;

        public RenderTexture targetTexture { get; set; }

        public float aspect { get; set; } = 16f / 9f;

        public int pixelWidth => Screen.width;

        public int pixelHeight => Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 position) => position;

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;

        public Vector3 WorldToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

        public Vector3 ViewportToWorldPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public LightType type { get; set; } = LightType.Point;
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;

        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static bool fog { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;

        public static int antiAliasing { get; set; }

        public static void SetQualityLevel(int index)
        {
        }

        public static int GetQualityLevel() => 0;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static float dpi => 96f;

        public static bool fullScreen { get; set; }

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static Rect safeArea => new Rect(0f, 0f, width, height);

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public sealed class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public int fontSize { get; set; } = 16;
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
                constantMin = constant;
                constantMax = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public Color colorMin { get; set; }

            public Color colorMax { get; set; }

            public MinMaxGradient(Color color)
            {
                this.color = color;
                colorMin = color;
                colorMax = color;
            }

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
                get => system.startColorValue;
                set => system.startColorValue = value;
            }

            public MinMaxCurve startSize
            {
                get => system.startSizeValue;
                set => system.startSizeValue = value.constant;
            }

            public float startSizeMultiplier
            {
                get => system.startSizeValue;
                set => system.startSizeValue = value;
            }

            public MinMaxCurve startSpeed
            {
                get => system.startSpeedValue;
                set => system.startSpeedValue = value.constant;
            }

            public float startSpeedMultiplier
            {
                get => system.startSpeedValue;
                set => system.startSpeedValue = value;
            }

            public MinMaxCurve startLifetime
            {
                get => system.startLifetimeValue;
                set => system.startLifetimeValue = value.constant;
            }

            public int maxParticles
            {
                get => system.maxParticles;
                set => system.maxParticles = value;
            }

            public bool loop
            {
                get => system.loopValue;
                set => system.loopValue = value;
            }

            public float duration => system.durationValue;

            public float simulationSpeed
            {
                get => system.simulationSpeedValue;
                set => system.simulationSpeedValue = value;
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

            public bool enabled
            {
                get => system.shapeEnabled;
                set => system.shapeEnabled = value;
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.emissionEnabled;
                set => system.emissionEnabled = value;
            }

            public MinMaxCurve rateOverTime
            {
                get => system.emissionRateValue;
                set => system.emissionRateValue = value.constant;
            }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.velocityEnabled;
                set => system.velocityEnabled = value;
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

        MinMaxGradient startColorValue = Color.white;
        float startSizeValue = 1f;
        float startSpeedValue = 5f;
        float startLifetimeValue = 5f;
        float emissionRateValue = 10f;
        bool emissionEnabled = true;
        bool loopValue = true;
        float durationValue = 5f;
        float simulationSpeedValue = 1f;
        float shapeRadius = 1f;
        bool shapeEnabled = true;
        bool velocityEnabled;
        Vector3 velocityMultiplier = Vector3.one;
        bool playing = true;

        public MainModule main => new MainModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public Color startColor
        {
            get => startColorValue.color;
            set => startColorValue = value;
        }

        public float startSize
        {
            get => startSizeValue;
            set => startSizeValue = value;
        }

        public float startSpeed
        {
            get => startSpeedValue;
            set => startSpeedValue = value;
        }

        public float startLifetime
        {
            get => startLifetimeValue;
            set => startLifetimeValue = value;
        }

        public float emissionRate
        {
            get => emissionRateValue;
            set => emissionRateValue = value;
        }

        public bool enableEmission
        {
            get => emissionEnabled;
            set => emissionEnabled = value;
        }

        public int maxParticles { get; set; } = 1000;

        public bool isPlaying => playing;

        public bool isStopped => !playing;

        public int particleCount => 0;

        public void Play() => playing = true;

        public void Play(bool withChildren) => playing = true;

        public void Stop() => playing = false;

        public void Stop(bool withChildren) => playing = false;

        public void Pause() => playing = false;

        public void Clear()
        {
        }

        public void Emit(int count)
        {
        }

        public void Simulate(float t)
        {
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }

        public int samples { get; internal set; }

        public int frequency { get; internal set; } = 44100;

        public int channels { get; internal set; } = 2;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        bool paused;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float time { get; set; }

        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Nothing is heard: a clip "plays" until stopped.
        public bool isPlaying => playing && !paused;

        public void Play()
        {
            playing = true;
            paused = false;
        }

        public void Play(ulong delay) => Play();

        public void PlayDelayed(float delay) => Play();

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause() => paused = true;

        public void UnPause() => paused = false;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        public static bool pause { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash;

        public bool IsName(string name) => Animator.StringToHash(name) == nameHash && nameHash != 0;

        public int shortNameHash => nameHash;

        public int fullPathHash => nameHash;

        public float normalizedTime { get; internal set; }

        public float length => 1f;

        public float speed => 1f;

        public bool loop => false;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name) => name == null ? 0 : StableHash(name);

        static int StableHash(string s)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in s)
                {
                    h = (h ^ c) * 16777619;
                }
                return h;
            }
        }

        public void SetTrigger(string name) => triggers.Add(name);

        public void ResetTrigger(string name) => triggers.Remove(name);

        public void SetBool(string name, bool value) => parameters[name] = value;

        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;

        public void SetInteger(string name, int value) => parameters[name] = value;

        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;

        public void SetFloat(string name, float value) => parameters[name] = value;

        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;

        public void Play(string stateName) => state = stateName;

        public void Play(string stateName, int layer) => state = stateName;

        public void Play(string stateName, int layer, float normalizedTime) => state = stateName;

        public void Rebind()
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { nameHash = StringToHash(state) };
    }

    public sealed class Animation : Behaviour
    {
        public bool isPlaying => false;

        public bool Play() => false;

        public bool Play(string animation) => false;

        public void Stop()
        {
        }
    }
}

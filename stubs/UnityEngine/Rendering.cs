// Stands in for the Unity engine: textures, shaders, materials, renderers, cameras, lights,
// particle emitters and animation curves. They keep their fields; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Materials keep named floats and colours in dictionaries, which the copy constructor
    /// duplicates when a Renderer first hands out its materials; AnimationCurve interpolates
    /// between its keys, and the other types only hold their fields.
    /// </summary>
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, where Unity gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    // Keeps the floats and colours set on it by name.
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Shader shader;

        public Material(string shaderSource) { shader = new Shader { name = shaderSource }; name = ""; }
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out float v) ? v : 0;
        public void SetColor(string propertyName, Color value) => colors[propertyName] = value;
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color c) ? c : Color.clear;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public int passCount => 1;
        public bool SetPass(int pass) => true;
    }

    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool own; // mats already holds this renderer's own copies
        public bool enabled = true;

        // Like Unity, the first read gives the renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                if (!own) mats = mats.Select(m => m == null ? null : new Material(m)).ToArray();
                own = true;
                return mats;
            }
            set { mats = value; own = true; }
        }
        public Material material
        {
            get => materials.FirstOrDefault();
            set => materials = new[] { value };
        }

        // Centred on the object, as big as its world scale.
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float[] layerCullDistances = new float[32];
        public float depth;
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

    public class Flare : Object { }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1, range = 10, spotAngle = 30;
        public Flare flare;
        public LightRenderMode renderMode;
        public int cullingMask = -1;
    }

    // Counts what it emitted and keeps the last emit position.
    public class ParticleEmitter : Component
    {
        public bool enabled = true, emit = true;
        public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3, maxEnergy = 3, minEmission = 50, maxEmission = 50;
        public Vector3 localVelocity, worldVelocity;
        public int EmittedCount { get; private set; }

        public void Emit() => Emit(Mathf.RoundToInt(Random.Range(minEmission, maxEmission)));
        public void Emit(int count)
        {
            EmittedCount += count;
        }
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
        {
            EmittedCount++;
        }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Linear between the keys, held at the ends.
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>
        /// Unity would follow each key's tangents rather than a straight line.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].value;
        }
    }
}

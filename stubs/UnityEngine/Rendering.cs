// A stand-in for the Unity engine, written for this project: rendering kept as plain data. Meshes,
// materials, lights and cameras hold what src/ sets; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Trilight }
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum LightType { Directional }
    public enum LightShadows { None, Soft }
    public enum CameraClearFlags { Skybox, SolidColor }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        Shader(string name) { this.name = name; }

        /// <summary>The shader of that name.</summary>
        public static Shader Find(string name)
        {
            if (!known.TryGetValue(name, out var shader)) known[name] = shader = new Shader(name);
            return shader;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Loads a shader whose file lies in the Resources folder shipped beside the build; any
        /// other asset, or a missing file, gives null.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (typeof(T) != typeof(Shader) || !Directory.Exists(folder) || Directory.GetFiles(folder, path + ".shader").Length == 0)
                return null;
            return (T)(Object)Shader.Find(path);
        }
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; }
        public bool enableInstancing { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader), "Material needs a shader");
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetFloat(string property, float value) => floats[property] = value;
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out var value) ? value : Color.white;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public sealed class Mesh : Object
    {
        Vector3[] points = new Vector3[0], directions = new Vector3[0];
        int[] indices = new int[0];
        public IndexFormat indexFormat { get; set; }
        public Vector3[] vertices => (Vector3[])points.Clone();
        public int[] triangles => (int[])indices.Clone();
        public int vertexCount => points.Length;

        public void SetVertices(List<Vector3> list) => points = list.ToArray();
        public void SetNormals(List<Vector3> list) => directions = list.ToArray();

        /// <summary>As in Unity, 16-bit indices cannot reach past vertex 65535.</summary>
        public void SetTriangles(List<int> list, int submesh)
        {
            if (indexFormat == IndexFormat.UInt16 && points.Length > 65536)
                throw new ArgumentException("16-bit indices cannot address " + points.Length + " vertices");
            indices = list.ToArray();
        }

        /// <summary>Each vertex takes the sum of the face normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            directions = new Vector3[points.Length];
            for (int i = 0; i + 2 < indices.Length; i += 3)
            {
                Vector3 a = points[indices[i]], face = Vector3.Cross(points[indices[i + 1]] - a, points[indices[i + 2]] - a);
                for (int k = 0; k < 3; k++) directions[indices[i + k]] += face;
            }
            for (int i = 0; i < directions.Length; i++) directions[i] = directions[i].normalized;
        }

        /// <summary>Nothing here reads bounds, so there is nothing to keep.</summary>
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Light sun { get; set; }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = .3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool allowMSAA { get; set; }
        public float aspect => Screen.height > 0 ? Screen.width / (float)Screen.height : 0f;

        /// <summary>
        /// For an orthographic camera: pixels from the bottom left of the screen, and z the
        /// distance in front of the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            return new Vector3((view.x / halfWidth + 1f) * .5f * Screen.width, (view.y / halfHeight + 1f) * .5f * Screen.height, view.z);
        }
    }

    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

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

    /// <summary>
    /// Plays nothing aloud. A clip started in a frame is reported to the host at the end of that
    /// frame, when the audio would be mixed, unless the source is muted by then.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }

        public void Play()
        {
            if (clip != null) StandIn.started.Add((this, clip));
        }

        /// <summary>Nothing is playing aloud, so there is nothing to stop.</summary>
        public void Stop() { }
    }
}

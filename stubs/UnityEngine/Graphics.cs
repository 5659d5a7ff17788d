// Stand-in for Unity's rendering, animation, audio and physics components. Nothing is drawn or heard:
// they keep the state the scripts set (materials, textures, animator parameters, clips), Animator
// fires the animation events the host attaches, and Physics.Raycast hits boxes on the screen plane.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public static class Shader
    {
        internal static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();

        /// <summary>A stable FNV-1a hash of the name, as Unity gives each property name one id.</summary>
        public static int PropertyToID(string name) => Animator.StringToHash(name);
        public static void SetGlobalFloat(int nameID, float value) => globalFloats[nameID] = value;
        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
    }

    public class Material : Object
    {
        public Texture mainTexture;
        [NonSerialized] readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        [NonSerialized] readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
        }

        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : Color.white;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetFloat(string name, float value) => floats[Shader.PropertyToID(name)] = value;
        public float GetFloat(string name) => floats.TryGetValue(Shader.PropertyToID(name), out float v) ? v : 0f;
        public void SetTexture(string name, Texture value) => textures[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(Shader.PropertyToID(name), out Texture t) ? t : null;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public enum TextureFormat { RGB24, ETC2_RGBA1 }

    public class Texture2D : Texture
    {
        /// <summary>The image bytes LoadImage took, or null.</summary>
        public byte[] imageBytes;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipChain arguments are ignored here, while Unity creates the texture in
        /// the requested format and with mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Keeps a PNG's bytes and takes its size; anything else is refused.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Unity's LoadImage also accepts JPG data, but this stub refuses anything that lacks
            // the PNG signature and reads only the width and height from the header.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            imageBytes = data;
            return true;
        }

        static int ReadInt(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

        /// <summary>
        /// Both do nothing in this stub. In Unity, ReadPixels copies pixels from the active render
        /// target into the texture and Apply uploads the changes, so EncodeToPNG below never
        /// reflects either call.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>The loaded image, or a blank PNG of the texture's size (nothing is rendered here).</summary>
        public byte[] EncodeToPNG()
        {
            // Unity encodes the texture's current pixels, but here a texture without loaded bytes
            // gives an image of all-zero RGB rows, which is black.
            if (imageBytes != null) return imageBytes;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int row = 0; row < height; row++) z.Write(new byte[1 + width * 3]);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteInt(head, 0, data.Length);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            Array.Copy(typeBytes, 0, head, 4, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeBytes.Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            WriteInt(tail, 0, (int)~crc);
            s.Write(head);
            s.Write(data);
            s.Write(tail);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        /// <summary>
        /// The depth argument is ignored and nothing is allocated, so Release has nothing to free.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] Material instance;

        /// <summary>This renderer's own copy of its shared material, made at first use, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (instance == null)
                {
                    instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                    instance.name = (sharedMaterial != null ? sharedMaterial.name : "Default") + " (Instance)";
                }
                return instance;
            }
            set => instance = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] newPositions) => Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public bool isPaused;
        public int plays;
        public Color startColor = Color.white;

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
            plays++;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }

        public void Stop() => isPlaying = isPaused = false;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public float orthographicSize = 5f;
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>
        /// Renders nothing, whereas in Unity this draws the camera's view into its target.
        /// </summary>
        public void Render() { }

        /// <summary>A ray from the screen point straight into the screen plane.</summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, transform.position.z), new Vector3(0, 0, 1));
    }

    /// <summary>A box on the screen plane: centred on its transform's position, size in screen units.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public Vector3 size = Vector3.one;
    }

    public class BoxCollider : Collider { }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            // Unlike Unity, this ignores the ray's direction. A collider is hit when the origin's
            // x and y fall inside its box and its centre lies from 0 to maxDistance ahead in z,
            // and the nearest such centre wins.
            var hits = Engine.Objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled && Holds(c, ray.origin))
                .Select(c => (collider: c, distance: c.transform.position.z - ray.origin.z))
                .Where(h => h.distance >= 0 && h.distance <= maxDistance).OrderBy(h => h.distance).ToList();
            if (hits.Count == 0) return false;
            // Unity's hit point is where the ray meets the collider's surface, but here it is the
            // collider's centre, and distance is the z gap to that centre.
            hitInfo = new RaycastHit { collider = hits[0].collider, distance = hits[0].distance, point = hits[0].collider.transform.position };
            return true;
        }

        static bool Holds(Collider c, Vector3 point)
        {
            Vector3 centre = c.transform.position;
            Vector3 size = Vector3.Scale(c.size, c.transform.lossyScale);
            return Math.Abs(point.x - centre.x) <= Math.Abs(size.x) / 2 && Math.Abs(point.y - centre.y) <= Math.Abs(size.y) / 2;
        }
    }

    public class RuntimeAnimatorController : Object { }

    /// <summary>An animation event the host attaches: setting the parameter calls method by SendMessage after delay seconds.</summary>
    [Serializable]
    public class AnimationEventBinding
    {
        public string parameter;
        public float delay;
        public string method;
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public List<AnimationEventBinding> events = new List<AnimationEventBinding>();
        /// <summary>Every trigger set, in order.</summary>
        [NonSerialized] public readonly List<string> triggers = new List<string>();
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>The state last played with Play, as its hash.</summary>
        public int playedState;

        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char ch in name) hash = (hash ^ ch) * 16777619;
            lock (names) names[(int)hash] = name;
            return (int)hash;
        }

        static string NameOf(int id)
        {
            lock (names) return names.TryGetValue(id, out string n) ? n : id.ToString();
        }

        void Set(string name, object value)
        {
            parameters[name] = value;
            foreach (AnimationEventBinding e in events.Where(e => e.parameter == name))
            {
                GameObject target = gameObject;
                Engine.After(e.delay, target, () => target.SendMessage(e.method));
            }
        }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            Set(name, true);
        }

        public void SetTrigger(int id) => SetTrigger(NameOf(id));
        public void ResetTrigger(string name) => parameters[name] = false;
        public void ResetTrigger(int id) => ResetTrigger(NameOf(id));
        public void SetFloat(string name, float value) => Set(name, value);
        public void SetFloat(int id, float value) => Set(NameOf(id), value);
        public void SetInteger(string name, int value) => Set(name, value);
        public void SetInteger(int id, int value) => Set(NameOf(id), value);
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        /// <summary>
        /// layer and normalizedTime are ignored and only the state hash is kept, and a Play call
        /// runs no attached animation events.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) => playedState = stateNameHash;
        public void Play(string stateName) => playedState = StringToHash(stateName);
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public float time;
        /// <summary>The names of the clips started on this source, in order.</summary>
        [NonSerialized] public readonly List<string> playedClips = new List<string>();
        [NonSerialized] bool playing;
        [NonSerialized] double playStart, oneShotEnd;

        public bool isPlaying =>
            (playing && clip != null && (loop || Time.unscaledTimeD < playStart + clip.length)) || Time.unscaledTimeD < oneShotEnd;

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            playStart = Time.unscaledTimeD;
            playedClips.Add(clip.name);
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            oneShotEnd = Math.Max(oneShotEnd, Time.unscaledTimeD + oneShot.length);
            playedClips.Add(oneShot.name);
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = 0;
        }
    }
}

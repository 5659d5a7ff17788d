// Stand-in for Unity's asset loading: Resources (files under the build's Resources folder and the
// prefabs the host registers), TextAsset, AssetBundle (a file that lists Resources paths), WWW (files
// and http through HttpClient), Caching, and JsonUtility with Unity's field rules on Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>The Resources folder copied beside the build.</summary>
        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Makes an asset loadable under a path, as a prefab in a Resources folder is.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) Engine.MakeAsset(go);
            asset.name = path.Split('/').Last();
            registered[path] = asset;
        }

        internal static void Reset()
        {
            registered.Clear();
            loaded.Clear();
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.TryGetValue(path, out Object asset) || (loaded.TryGetValue(path, out asset) && asset))
                return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
            // Only files ending in .xml, .txt, .png or .wav in the Resources folder beside the
            // build are found, unlike Unity, which loads any asset type built into the player; any
            // other path gives null.
            string file = new[] { ".xml", ".txt", ".png", ".wav" }.Select(e => Path.Combine(Folder, path + e)).FirstOrDefault(File.Exists);
            if (file == null) return null;
            byte[] data = File.ReadAllBytes(file);
            switch (Path.GetExtension(file))
            {
                case ".png":
                    var texture = new Texture2D(1, 1);
                    if (!texture.LoadImage(data)) return null;
                    asset = texture;
                    break;
                case ".wav":
                    asset = new AudioClip { length = WavLength(data) };
                    break;
                default:
                    asset = new TextAsset { text = System.Text.Encoding.UTF8.GetString(data) };
                    break;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[path] = asset;
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>Seconds of sound in a PCM WAV file, from its fmt and data chunks.</summary>
        static float WavLength(byte[] data)
        {
            int channels = 1, rate = 44100, bits = 16, dataSize = 0;
            for (int at = 12; at + 8 <= data.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(data, at, 4);
                int size = BitConverter.ToInt32(data, at + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(data, at + 10);
                    rate = BitConverter.ToInt32(data, at + 12);
                    bits = BitConverter.ToInt16(data, at + 22);
                }
                else if (id == "data") dataSize = size;
                at += 8 + size + (size & 1);
            }
            return (float)dataSize / (rate * channels * bits / 8);
        }

        /// <summary>
        /// Returns an operation with nothing done, and UnloadAsset below returns at once; neither
        /// frees anything in this stub, unlike Unity.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public class AssetBundle : Object
    {
        /// <summary>The Resources paths the bundle holds.</summary>
        public List<string> paths = new List<string>();

        public T LoadAsset<T>(string name) where T : Object
        {
            string path = paths.FirstOrDefault(p => string.Equals(p.Split('/').Last(), name, StringComparison.OrdinalIgnoreCase));
            return path == null || !this ? null : Resources.Load<T>(path);
        }

        /// <summary>
        /// The argument is ignored and only the bundle is marked destroyed, so the assets it loaded
        /// stay alive, unlike Unity, where passing true destroys them too.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle;
    }

    public static class Caching
    {
        public static bool ready => true;
        /// <summary>
        /// Clears nothing and always reports success in this stub.
        /// </summary>
        public static bool ClearCache() => true;
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public readonly string url;
        public string error;
        public byte[] bytes = new byte[0];
        AssetBundle bundle;

        /// <summary>Fetches at once: file:// URLs and paths from disk, http and https through HttpClient.</summary>
        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    using HttpResponseMessage response = http.GetAsync(url).GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode) bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    else error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    return;
                }
                string path = ResolvePath(url.StartsWith("file://") ? url.Substring("file://".Length) : url);
                if (path == null) error = "Couldn't open file " + url;
                else bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        /// <summary>
        /// The version is ignored and nothing is cached, so each call fetches again, unlike Unity.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        /// <summary>The path, with each folder and file found whatever its case.</summary>
        static string ResolvePath(string path)
        {
            if (File.Exists(path)) return path;
            string current = Path.IsPathRooted(path) ? Path.GetPathRoot(path) : ".";
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(current)) return null;
                current = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (current == null) return null;
            }
            return File.Exists(current) ? current : null;
        }

        /// <summary>
        /// The whole fetch happens in the constructor and blocks the caller, unlike Unity's WWW,
        /// which downloads in the background; so a coroutine yielding on it never waits, and
        /// progress is always 1.
        /// </summary>
        public override bool keepWaiting => false;
        public float progress => 1f;
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        /// <summary>The downloaded file read as a bundle: one Resources path a line.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && string.IsNullOrEmpty(error))
                {
                    bundle = new AssetBundle { name = url.Split('/').Last() };
                    bundle.paths.AddRange(text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
                }
                return bundle;
            }
        }

        public void Dispose() { }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnityFields() };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        /// <summary>Unity's rules: the serialized fields in declaration order, no properties; null strings and lists are written empty.</summary>
        class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                FieldRules.SerializedFields(objectType, null).OrderBy(f => Depth(f.DeclaringType)).ThenBy(f => f.MetadataToken)
                    .Cast<MemberInfo>().ToList();

            static int Depth(Type t) => t.BaseType == null ? 0 : 1 + Depth(t.BaseType);

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                property.ValueProvider = new EmptyForNull(property.ValueProvider, property.PropertyType);
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (objectType.GetConstructor(Type.EmptyTypes) == null && !objectType.IsValueType)
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }
        }

        class EmptyForNull : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public EmptyForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);

            public object GetValue(object target)
            {
                object value = inner.GetValue(target);
                if (value != null) return value;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                return typeof(System.Collections.IList).IsAssignableFrom(type) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}

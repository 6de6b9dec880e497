// Stand-in for the Unity engine (Resources, AssetBundle, WWW, WWWForm), written from the game's callers.
// Resources/ and StreamingAssets/ are folders beside the built game; asset bundles and prefabs use the plain
// asset format (PlainAsset.cs). There is no network: WWW reads file:// URLs and local paths only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes" };

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            string basePath = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(basePath);
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(basePath);
            foreach (string file in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem).OrderBy(f => f, StringComparer.Ordinal))
            {
                Object asset = AssetFiles.Read(file, systemTypeInstance, stem);
                if (asset != null) return asset;
            }
            return null;
        }

        /// <summary>
        /// Loads at once and returns a request that is already done, unlike Unity, where LoadAsync
        /// finishes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { loaded = Load(path, type) };
            request.Complete();
            return request;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        /// <summary>
        /// Frees nothing here and returns an operation that is already done; Unity unloads assets
        /// that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset => loaded;
    }

    // Reads one asset file as the asked type: text from .json/.txt/.bytes, images from .png/.jpg, clips from .wav,
    // and GameObjects (prefabs) or ScriptableObjects from the plain asset format in .json.
    internal static class AssetFiles
    {
        internal static Object Read(string file, Type type, string name)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset = null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (ext != ".json") return null;
                asset = PlainAsset.LoadPrefab(File.ReadAllText(file), type, name);
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)) && (ext == ".json" || ext == ".txt" || ext == ".bytes"))
                asset = new TextAsset(File.ReadAllBytes(file));
            else if ((type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)) && (ext == ".png" || ext == ".jpg"))
            {
                var texture = new Texture2D(2, 2);
                if (!texture.LoadImage(File.ReadAllBytes(file))) return null;
                asset = type == typeof(Sprite)
                    ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f))
                    : (Object)texture;
            }
            else if (type.IsAssignableFrom(typeof(AudioClip)) && ext == ".wav")
                asset = WavFile.Decode(File.ReadAllBytes(file), name);
            if (asset != null && !(asset is Component)) asset.name = name;
            return asset;
        }
    }

    public sealed class AssetBundle : Object
    {
        internal readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            if (assets.TryGetValue(name, out Object asset) && type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        /// <summary>
        /// The request is done on return, unlike Unity, where it finishes on a later frame.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest { loaded = LoadAsset<T>(name) };
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in assets.Values) Destroy(asset);
            assets.Clear();
        }

        internal static AssetBundle FromText(string json)
        {
            var bundle = new AssetBundle();
            foreach (Object asset in PlainAsset.LoadBundle(json)) bundle.assets[asset.name] = asset;
            return bundle;
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset => loaded;
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) =>
            fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? "")));

        /// <summary>
        /// The file name is dropped here; Unity sends it with the part in a multipart form.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) =>
            fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents));

        /// <summary>
        /// Only the field values run together here, with no names, separators or encoding; Unity
        /// gives a URL-encoded or multipart body.
        /// </summary>
        public byte[] data => fields.SelectMany(f => f.Value).ToArray();
    }

    // Reads at once: a local file is done on creation, any network URL fails with an error.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] content;
        readonly string failure;
        AssetBundle bundle;
        Texture2D image;

        public WWW(string url) : this(url, null, null) { }

        /// <summary>
        /// postData and headers are ignored here, so nothing is sent; Unity makes a POST request
        /// with them.
        /// </summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            string path = LocalPath(url);
            if (path == null) failure = "Cannot resolve destination host";
            else if (!File.Exists(path)) failure = "Cannot connect to destination host: file not found: " + path;
            else content = File.ReadAllBytes(path);
        }

        /// <summary>
        /// The version is ignored and nothing is cached, unlike Unity.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");

        static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string rest = Uri.UnescapeDataString(url.Substring(7));
                return rest.StartsWith("/") || Path.IsPathRooted(rest) ? rest : "/" + rest;
            }
            if (url.Contains("://")) return null;
            return url;
        }

        public string url { get; }
        /// <summary>
        /// Always true here because reading ends in the constructor; in Unity it stays false until
        /// the download ends.
        /// </summary>
        public bool isDone => true;
        public float progress => 1f;
        public string error => failure;
        public override bool keepWaiting => !isDone;
        public byte[] bytes => content ?? new byte[0];
        public string text => content == null ? "" : TextAsset.Utf8(content);

        public Texture2D texture
        {
            get
            {
                if (image != null) return image;
                image = new Texture2D(2, 2);
                if (content == null || !image.LoadImage(content))
                {
                    // Unity's "could not load" picture is an 8x8 texture; here a blank one of that size.
                    image = new Texture2D(8, 8);
                }
                return image;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle != null || content == null) return bundle;
                try
                {
                    bundle = AssetBundle.FromText(TextAsset.Utf8(content));
                }
                catch (Exception e)
                {
                    Debug.LogError("The AssetBundle '" + url + "' can't be loaded: " + e.Message);
                }
                return bundle;
            }
        }

        /// <summary>
        /// All three arguments are ignored and the data is read only as WAV, unlike Unity, which
        /// decodes by the given audioType.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) =>
            content == null ? null : WavFile.Decode(content, Path.GetFileNameWithoutExtension(url)) ?? WavFile.Silent(content, Path.GetFileNameWithoutExtension(url));

        public void Dispose() { }
    }
}

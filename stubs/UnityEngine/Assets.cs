// Stand-in for the Unity engine's assets and downloads (UnityEngine is not available here). AssetBundle
// loads a blank placeholder chosen by the file's extension; WWW does the real HTTP transfer.
// Shader, Material, Texture2D, AudioClip and Font keep the state the scripts set and read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];
        public byte[] bytes { get { return data; } }
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class AudioClip : Object { }
    public class AnimationClip : Object
    {
        public float length; // seconds
    }

    public class Material : Object
    {
        public int renderQueue = 2000;
    }

    public class Font : Object
    {
        public delegate void FontTextureRebuildCallback();

        readonly HashSet<char> characters = new HashSet<char>();

        public FontTextureRebuildCallback textureRebuildCallback { get; set; }

        /// <summary>Characters new to the font's texture make it rebuild, which calls textureRebuildCallback.</summary>
        public void RequestCharactersInTexture(string text)
        {
            bool added = false;
            foreach (char c in text)
                added |= characters.Add(c);
            if (added && textureRebuildCallback != null)
                textureRebuildCallback();
        }
    }

    public static class Shader
    {
        static readonly HashSet<string> keywords = new HashSet<string>();
        static readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public static void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        public static void SetGlobalFloat(string propertyName, float value) { floats[propertyName] = value; }

        public static float GetGlobalFloat(string propertyName)
        {
            float v;
            return floats.TryGetValue(propertyName, out v) ? v : 0f;
        }

        /// <summary>
        /// An empty body: Unity compiles the shaders here.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    public class AssetBundle : Object
    {
        Object main;

        public Object mainAsset { get { return main; } }

        /// <summary>A bundle whose main asset is a blank placeholder picked by the file's extension.</summary>
        public static AssetBundle CreateFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileNameWithoutExtension(path);
            bundle.main = Placeholder(path);
            return bundle;
        }

        internal static Object Placeholder(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            Object asset;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".prefab":
                    GameObject go = new GameObject(name);
                    go.isAsset = true;
                    return go;
                case ".ogg":
                case ".wav":
                case ".mp3":
                    asset = new AudioClip();
                    break;
                case ".png":
                case ".jpg":
                case ".tga":
                case ".exr":
                    asset = new Texture2D();
                    break;
                case ".mat":
                    asset = new Material();
                    break;
                case ".fontsettings":
                case ".ttf":
                    asset = new Font();
                    break;
                default:
                    TextAsset text = new TextAsset();
                    text.data = File.ReadAllBytes(path);
                    asset = text;
                    break;
            }
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// Returns the main asset only, and only when its name matches. Unity's Load finds any
        /// asset of that name in the bundle.
        /// </summary>
        public Object Load(string name) { return main != null && main.name == name ? main : null; }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && main != null)
                PlayerLoop.DestroyNow(main);
            main = null;
            destroyed = true;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Frees nothing and returns an operation that is already done, unlike Unity, which unloads
        /// the assets nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    /// <summary>An HTTP GET, or a POST when a body is given, run in the background.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });

        readonly Task task;
        byte[] data = new byte[0];
        string err;
        bool done;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
                foreach (KeyValuePair<string, string> h in headers)
                    request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            task = Run(request);
        }

        async Task Run(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                        err = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            done = true;
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        /// <summary>
        /// Jumps from 0 to 1 when the transfer ends, unlike Unity's WWW, which reports the fraction
        /// downloaded so far.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public string error { get { return done ? err : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        /// <summary>
        /// Does nothing, so an unfinished request keeps running, unlike Unity, where Dispose aborts
        /// the download.
        /// </summary>
        public void Dispose() { }
    }
}

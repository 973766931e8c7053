// Stand-in for the Unity engine, written from the project's calls: Resources, read from files under
// Resources.RootPath (text assets, placeholder images) and from assets the host registers (prefabs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes, string name)
        {
            data = bytes;
            this.name = name;
        }

        public string text
        {
            get
            {
                // A UTF-8 byte order mark is not part of the text.
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public byte[] bytes => data;

        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        /// <summary>
        /// Only PNG and JPEG files are found as images, where Unity also imports formats such as
        /// TGA, PSD, BMP and GIF.
        /// </summary>
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static string rootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Stand-in only: the folder that plays the part of the project's Resources folders.
        public static string RootPath
        {
            get => rootPath;
            set
            {
                rootPath = value;
                lock (loaded)
                {
                    loaded.Clear();
                }
            }
        }

        // Stand-in only: an asset (a prefab GameObject, a ScriptableObject, a sprite...) that Load finds at path.
        // A GameObject registered here leaves its scene and becomes a prefab: no lifecycle, found by no search.
        public static void RegisterAsset(string path, Object asset)
        {
            if (asset is GameObject go && go.sceneData != null)
            {
                go.transform.SetParentInternal(null, false);
                EngineLoop.MoveTreeToScene(go, null);
            }
            lock (registered)
            {
                registered[Normalize(path)] = asset;
            }
        }

        // Stand-in only: a new prefab GameObject, outside every scene; children parented to it are prefab parts too.
        public static GameObject NewPrefab(string name) => new GameObject(name, true);

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            string key = Normalize(path);
            lock (registered)
            {
                if (registered.TryGetValue(key, out Object asset) && systemTypeInstance.IsInstanceOfType(asset))
                {
                    return asset;
                }
                if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(systemTypeInstance))
                {
                    return prefab.GetComponent(systemTypeInstance);
                }
            }
            string cacheKey = key + "|" + systemTypeInstance.FullName;
            lock (loaded)
            {
                if (loaded.TryGetValue(cacheKey, out Object cached))
                {
                    return cached;
                }
                Object result = LoadFile(key, systemTypeInstance);
                if (result != null)
                {
                    loaded[cacheKey] = result;
                }
                return result;
            }
        }

        static Object LoadFile(string key, Type type)
        {
            bool wantsText = type.IsAssignableFrom(typeof(TextAsset));
            bool wantsImage = type.IsAssignableFrom(typeof(Sprite)) || type.IsAssignableFrom(typeof(Texture2D));
            if (wantsText)
            {
                foreach (string ext in textExtensions)
                {
                    string file = FindFile(key + ext);
                    if (file != null)
                    {
                        return new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
                    }
                }
            }
            if (wantsImage)
            {
                foreach (string ext in imageExtensions)
                {
                    string file = FindFile(key + ext);
                    if (file != null)
                    {
                        return ImageAsset(file, type);
                    }
                }
            }
            return null;
        }

        static Object ImageAsset(string file, Type type)
        {
            Texture2D tex = Texture2D.FromFile(file);
            if (type.IsAssignableFrom(typeof(Texture2D)) && type != typeof(Object))
            {
                return tex;
            }
            // Any image loads as a Sprite covering the whole texture with a centred pivot. In
            // Unity, a texture yields a Sprite only when it is imported as one.
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            sprite.name = tex.name;
            return type == typeof(Object) ? tex : (Object)sprite;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            var result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Normalize(path);
            var result = new List<Object>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string dir = FindDirectory(folder);
            if (dir != null)
            {
                var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (Array.IndexOf(textExtensions, ext) < 0 && Array.IndexOf(imageExtensions, ext) < 0)
                    {
                        continue;
                    }
                    string rel = Path.GetRelativePath(RootPath, file).Replace('\\', '/');
                    string assetPath = rel.Substring(0, rel.Length - ext.Length);
                    if (!seen.Add(assetPath + "|" + (Array.IndexOf(textExtensions, ext) >= 0 ? "t" : "i")))
                    {
                        continue;
                    }
                    Object asset = Load(assetPath, systemTypeInstance);
                    if (asset != null && !result.Contains(asset))
                    {
                        result.Add(asset);
                    }
                }
            }
            lock (registered)
            {
                foreach (KeyValuePair<string, Object> kv in registered)
                {
                    bool inside = folder.Length == 0 || kv.Key.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase) ||
                                  string.Equals(kv.Key, folder, StringComparison.OrdinalIgnoreCase);
                    if (inside && systemTypeInstance.IsInstanceOfType(kv.Value) && !result.Contains(kv.Value))
                    {
                        result.Add(kv.Value);
                    }
                }
            }
            return result.ToArray();
        }

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        // The engine's asset paths do not depend on letter case; the file system here does.
        static string FindFile(string relative)
        {
            string exact = Path.Combine(RootPath, relative);
            if (File.Exists(exact))
            {
                return exact;
            }
            string dir = FindDirectory(Path.GetDirectoryName(relative)?.Replace('\\', '/') ?? "");
            if (dir == null)
            {
                return null;
            }
            string name = Path.GetFileName(relative);
            foreach (string f in Directory.GetFiles(dir))
            {
                if (string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
                {
                    return f;
                }
            }
            return null;
        }

        static string FindDirectory(string relative)
        {
            string current = RootPath;
            if (!Directory.Exists(current))
            {
                return null;
            }
            foreach (string part in relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(current, part);
                if (!Directory.Exists(next))
                {
                    next = null;
                    foreach (string d in Directory.GetDirectories(current))
                    {
                        if (string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase))
                        {
                            next = d;
                            break;
                        }
                    }
                    if (next == null)
                    {
                        return null;
                    }
                }
                current = next;
            }
            return current;
        }
    }
}

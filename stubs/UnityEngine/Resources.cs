// Stand-in for Unity's Resources (UnityEngine): assets read from the Resources folder beside the program.
// TextAsset from a text file, a ScriptableObject from `path.json`, Sprite/Texture2D a blank placeholder when any file
// is there, a prefab that the host built for that path (Prefabs); each asset is loaded once and then shared, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".ink" };

        /// The prefabs the project keeps under Resources, by path; the host builds them.
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject)) return Prefabs.TryGetValue(path, out var prefab) ? prefab : null;
            if (loaded.TryGetValue((path, type), out var asset) && asset) return asset;
            asset = ReadAsset(Path.Combine(AppContext.BaseDirectory, "Resources"), path, type, false);
            if (asset != null) loaded[(path, type)] = asset;
            return asset;
        }
        internal static void Clear() { loaded.Clear(); Prefabs.Clear(); }
        /// <summary>
        /// The returned operation completes on the next frame, but nothing is freed: assets already
        /// in `loaded` stay cached, while Unity releases assets nothing refers to.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => UnityHost.NextFrame(new AsyncOperation());

        // Reads the asset `path` (without extension) below `folder`; with placeholders, missing art is a blank placeholder.
        internal static Object ReadAsset(string folder, string path, Type type, bool placeholders)
        {
            var full = Path.Combine(folder, path);
            var dir = Path.GetDirectoryName(full);
            var files = Directory.Exists(dir)
                ? Directory.GetFiles(dir).Where(f => Path.GetFileName(f) == Path.GetFileName(full) || Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)).ToArray()
                : new string[0];
            var name = Path.GetFileNameWithoutExtension(full);
            if (type == typeof(Sprite)) return files.Length > 0 || placeholders ? Sprite.Blank(name) : null;
            if (type == typeof(Texture2D) || type == typeof(Texture)) return files.Length > 0 || placeholders ? new Texture2D(1, 1) { name = name } : null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var file = files.FirstOrDefault(f => f.EndsWith(".json"));
                if (file == null && !placeholders) return null;
                return ScriptableObject.Create(type, so =>
                {
                    so.name = name;
                    if (file != null) JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                    else foreach (var f in SerializedData.Fields(type).Where(f => f.GetValue(so) == null))
                        if (f.FieldType == typeof(Sprite)) f.SetValue(so, Sprite.Blank(name));
                        else if (f.FieldType == typeof(Texture2D)) f.SetValue(so, new Texture2D(1, 1) { name = name });
                });
            }
            if (type == typeof(TextAsset))
            {
                var file = textExtensions.Select(e => files.FirstOrDefault(f => f.EndsWith(e))).FirstOrDefault(f => f != null);
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = name };
            }
            // Any type not handled above, such as Object or AudioClip, gives null here, where
            // Unity would load the asset of that type.
            return null;
        }
    }

    // Asset bundles are folders under StreamingAssets, read like Resources; a missing asset or bundle gives blank art.
    public partial class AssetBundle : Object
    {
        readonly string folder;
        readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();
        AssetBundle(string folder) { this.folder = folder; name = Path.GetFileName(folder); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) =>
            UnityHost.NextFrame(new AssetBundleCreateRequest { assetBundle = new AssetBundle(path) });
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue((name, typeof(T)), out var asset) || !asset) assets[(name, typeof(T))] = asset = Resources.ReadAsset(folder, name, typeof(T), true);
            return (T)asset;
        }
        /// <summary>
        /// Returns only the main asset in a one-element array; Unity also includes the asset's
        /// sub-assets.
        /// </summary>
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object => new[] { LoadAsset<T>(name) };
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => UnityHost.NextFrame(new AssetBundleRequest { asset = LoadAsset<T>(name) });
        public string[] GetAllAssetNames() =>
            Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => "assets/bundles/" + name + "/" + Path.GetRelativePath(folder, f).Replace('\\', '/')).ToArray() : new string[0];
        /// <summary>
        /// Only marks the bundle destroyed: the argument is ignored and assets already loaded from
        /// it stay alive, while Unity, given true, destroys them.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        AssetBundle bundle;
        public AssetBundle assetBundle { get => isDone ? bundle : null; internal set => bundle = value; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        Object result;
        public Object asset { get => isDone ? result : null; internal set => result = value; }
    }
}

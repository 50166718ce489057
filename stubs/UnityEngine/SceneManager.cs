// Stand-in for Unity's SceneManager and Scene (UnityEngine.SceneManagement): a record of the scenes loaded and
// unloaded; scenes hold no objects here (run/ builds them).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        internal static readonly List<string> loaded = new List<string>();
        /// Every scene load and unload in order, e.g. "load Main", "unload Intro" (a record for run/ and the tests).
        public static readonly List<string> history = new List<string>();

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => Make(loaded[index]);
        public static Scene GetSceneByName(string name) => loaded.Contains(name) ? Make(name) : new Scene();
        static Scene Make(string name) => new Scene { name = name };

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) foreach (var s in loaded.ToList()) Unload(s);
            if (!loaded.Contains(sceneName)) loaded.Add(sceneName);
            history.Add("load " + sceneName);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return UnityHost.NextFrame(new AsyncOperation());
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Unload(sceneName);
            return UnityHost.NextFrame(new AsyncOperation());
        }
        static void Unload(string name) { if (loaded.Remove(name)) history.Add("unload " + name); }
        internal static void Clear() { loaded.Clear(); history.Clear(); }
    }
}

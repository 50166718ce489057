// Stand-in for Unity's SceneManager and Scene (UnityEngine.SceneManagement): a record of the scenes loaded, in
// order; scenes hold no objects here (run/ builds them).
using System.Collections.Generic;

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

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => Make(loaded[index]);
        public static Scene GetSceneByName(string name) => loaded.Contains(name) ? Make(name) : new Scene();
        static Scene Make(string name) => new Scene { name = name };

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) loaded.Clear();
            // Loading a scene that is already in the list adds no second entry, whereas Unity's
            // additive load opens another copy of it.
            if (!loaded.Contains(sceneName)) loaded.Add(sceneName);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return UnityHost.NextFrame(new AsyncOperation());
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            loaded.Remove(sceneName);
            return UnityHost.NextFrame(new AsyncOperation());
        }
        internal static void Clear() => loaded.Clear();
    }
}

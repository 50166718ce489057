// Stand-in for Unity's Application and RuntimePlatform (UnityEngine): paths, platform, Quit (ends the host),
// OpenURL (logs the address) and the log event.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static string persistentDataPath
        {
            get
            {
                // The path comes from PERSISTENT_DATA_PATH, or else from a userdata folder under
                // the working directory, and it is created if absent; Unity instead picks a folder
                // per platform.
                var path = Path.GetFullPath(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is { Length: > 0 } p ? p : "userdata");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Always 1.0 here, where Unity gives the version set in the project's player settings.
        /// </summary>
        public static string version => "1.0";
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;

        public static void Quit() => UnityHost.quitRequested = true;
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}

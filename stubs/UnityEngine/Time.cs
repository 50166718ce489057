// Stand-in for Unity's Time (UnityEngine): game time advanced by UnityHost in fixed steps of UnityHost.FrameTime.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        // Real time is the host's unscaled game time, so waits are the same on every machine.
        public static float realtimeSinceStartup => unscaledTime;
    }
}

// Stand-in for Unity's Analytics (UnityEngine.Analytics) and Social (UnityEngine, UnityEngine.SocialPlatforms):
// analytics events are logged and go nowhere; no user is ever signed in, so Social reports fail.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, AnalyticsDisabled = 2 }

    public static class Analytics
    {
        public static bool initializeOnStartup { get; set; } = true;
        public static bool enabled { get; set; } = true;
        public static void ResumeInitialization() { }
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null)
        {
            Debug.Log("[analytics] " + eventName + (eventData == null ? "" : " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value))));
            return Analytics.enabled ? AnalyticsResult.Ok : AnalyticsResult.AnalyticsDisabled;
        }
        public static AnalyticsResult AchievementUnlocked(string achievementId) => Custom("achievement_unlocked", new Dictionary<string, object> { ["achievement_id"] = achievementId });
    }
}

namespace UnityEngine.SocialPlatforms
{
    // Only imported by the game (`using`); Social itself is in UnityEngine.
    public interface ILocalUser { }
}

namespace UnityEngine
{
    public static class Social
    {
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
    }
}

// Stand-in for Firebase (namespaces Firebase and Firebase.Analytics): its dependencies are always
// available, and an analytics event is written to the log with its parameters while collection is
// enabled. Nothing is sent anywhere.
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string name, value;

        public Parameter(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }

    public static class FirebaseAnalytics
    {
        public const string EventAppOpen = "app_open";
        public const string EventUnlockAchievement = "unlock_achievement";
        public const string ParameterAchievementId = "achievement_id";

        static bool collectionEnabled;
        static TimeSpan sessionTimeout;

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            collectionEnabled = enabled;
        }

        public static void SetSessionTimeoutDuration(TimeSpan timeout)
        {
            sessionTimeout = timeout;
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            if (!collectionEnabled) return;
            Debug.Log("[Firebase] event " + name + string.Concat(parameters.Select(p => " " + p.name + "=" + p.value)));
        }
    }
}

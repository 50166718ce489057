// Stand-in for the Kochava tracker (namespace Kochava): an event sent is written to the log with
// its custom values unless the tracker sleeps. Nothing is sent anywhere.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kochava
{
    public enum EventType { Achievement }

    public class Event
    {
        public string name;
        internal readonly Dictionary<string, string> customValues = new Dictionary<string, string>();

        public Event(string name)
        {
            this.name = name;
        }

        public Event(EventType type)
        {
            name = type.ToString();
        }

        public void SetCustomValue(string key, string value)
        {
            customValues[key] = value;
        }
    }

    public static class Tracker
    {
        public static class Config
        {
            internal static bool sleep;

            public static void SetSleep(bool sleep)
            {
                Config.sleep = sleep;
            }
        }

        public static void SendEvent(Event ev)
        {
            if (Config.sleep) return;
            Debug.Log("[Kochava] event " + ev.name + string.Concat(ev.customValues.Select(kv => " " + kv.Key + "=" + kv.Value)));
        }
    }
}

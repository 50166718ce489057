/*
 * Adapts the Kochava tracker to the shared analytics interface. Consent toggles the tracker's
 * sleep mode, and each call builds one event and sends it at once.
 */
using UnityEngine;

public class KochavaWrapper : IAnalyticsServiceWrapper
{
  public void Initialize(bool enable)
  {
    Kochava.Tracker.Config.SetSleep(!enable);
  }

  public void ActivateApp()
  {
    var ev = new Kochava.Event("app_open");
    Kochava.Tracker.SendEvent(ev);
  }

  public void SendEvent(string eventName, float? valueToSum, string param1name, string param1value)
  {
    var ev = new Kochava.Event(eventName);
    ev.SetCustomValue(param1name, param1value);
    Kochava.Tracker.SendEvent(ev);
  }

  //Updating achievement progress.
  //https://docs.kochava.com/unity-sdk/unity-sdk-event-tracking/#achievements-events
  public void SendUnlockAchievementEvent(string achievementId)
  {
    // Achievements use the dedicated event type, with the id as the event name rather than as a
    // parameter.
    var kochavaEvent = new Kochava.Event(Kochava.EventType.Achievement) { name = achievementId };

    Kochava.Tracker.SendEvent(kochavaEvent);
  }
}

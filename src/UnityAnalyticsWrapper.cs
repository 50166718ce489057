/*
 * Adapts Unity Analytics to the shared analytics interface, sending app opens, custom events and
 * achievements through the AnalyticsEvent helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class UnityAnalyticsWrapper : IAnalyticsServiceWrapper
{
  public UnityAnalyticsWrapper()
  {
    // Turning off automatic start when the wrapper is built holds collection back until
    // Initialize(true) resumes it, after consent is known.
    UnityEngine.Analytics.Analytics.initializeOnStartup = false;
  }

  public void Initialize(bool enable)
  {
    if (enable)
    {
      UnityEngine.Analytics.Analytics.enabled = true;
      UnityEngine.Analytics.Analytics.ResumeInitialization();
    }
    else
    {
      UnityEngine.Analytics.Analytics.enabled = false;
    }
  }

  public void ActivateApp()
  {
    AnalyticsEvent.Custom("app_open");
  }

  /// <summary>
  /// The dictionary carries the single name and value pair.
  /// </summary>
  public void SendEvent(string eventName, float? valueToSum, string param1name, string param1value)
  {
    AnalyticsEvent.Custom(eventName,
                          new Dictionary<string, object>
                          {
              { param1name, param1value },
                          });
  }

  public void SendUnlockAchievementEvent(string achievementId)
  {
    AnalyticsEvent.AchievementUnlocked(achievementId);
  }
}

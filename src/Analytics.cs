/*
 * Forwards game analytics to several back ends through one singleton, and only while the stored
 * analytics consent is Granted. Init builds the service list, and Activate must run after it:
 * Activate copies consent from Settings and switches each service on or off. Every send method
 * checks that cached consent first, then calls each service in list order. The privacy policy link
 * is picked by the current platform.
 */
using System;
using UnityEngine;
using EasyMobile;

public class Analytics : MonoSingleton<Analytics>
{
  [Multiline]
  public string            ConsentText;
  public string            defaultPrivacyPolicy;
  [Serializable]
  public struct PrivacyPolicy
  {
    public Platform        platform;
    public string          hyperlink;
  }
  [SerializeField]
  public PrivacyPolicy[]   privacyPolicies;
  /// <summary>
  /// Keeps the default enum value until Activate copies the setting, so every send method is gated
  /// by whatever that default is until then.
  /// </summary>
  public ConsentStatus     consent { get; private set; }
  private IAnalyticsServiceWrapper[] analyticsServices;

  public override void Init()
  {
    base.Init();

    // The order here is the order in which every call below reaches the services.
    analyticsServices = new IAnalyticsServiceWrapper[]
    {
      new FirebaseWrapper(),
      new UnityAnalyticsWrapper()
    };
  }

  public static void Activate()
  {
    // Settings is read again on each call, so calling Activate later applies a changed consent.
    // The same flag either initializes or disables every service.
    Instance.consent = Settings.Instance.consentGiven_Analytics;

    var enabling = Instance.consent == ConsentStatus.Granted;
    var action = enabling ? "enabling" : "disabling";

    Debug.Log("[Analytics] Analytics services " + action);
    foreach (var analyticsService in Instance.analyticsServices)
    {
      Debug.LogFormat("[analytics] {0} {1}", action, analyticsService.GetType().ToString().Replace("Wrapper", ""));
      analyticsService.Initialize(Instance.consent == ConsentStatus.Granted);
    }
    Debug.Log("[Analytics] Analytics services " + (Instance.consent == ConsentStatus.Granted ? "enabled" : "disabled"));
  }

  /// <summary>
  /// Unity passes false when the app returns to the foreground, so each return sends one app-open
  /// to every service. Pausing sends nothing.
  /// </summary>
  void OnApplicationPause(bool pauseStatus)
  {
    if (consent != ConsentStatus.Granted)
      return;

    if(!pauseStatus)
    {
      foreach (var analyticsService in analyticsServices)
        analyticsService.ActivateApp();
      Debug.Log("[analytics] app open sent");
    }
  }

  public static void UnlockStamp(string stampId)
  {
    if (Instance.consent != ConsentStatus.Granted)
      return;
    
    Instance.LogEvent("received_stamp",
                      1,
                      "id",
                      stampId);
  }

  public static void StartStory(string storyId)
  {
    if (Instance.consent != ConsentStatus.Granted)
      return;

    Instance.LogEvent("started_story",
                      1,
                      "id",
                      storyId);
  }

  public static void FinishStory(string storyId)
  {
    if (Instance.consent != ConsentStatus.Granted)
      return;

    Instance.LogEvent("finished_story",
                      1,
                      "id",
                      storyId);
  }  

  /// <summary>
  /// The consent check repeats the callers' check, so this method is gated on its own as well.
  /// </summary>
  void LogEvent(string eventName, float? valueToSum, string param1name, string param1value)
  {
    if (Instance.consent != ConsentStatus.Granted)
      return;

    foreach (var analyticsService in analyticsServices)
    {
      analyticsService.SendEvent(eventName, valueToSum, param1name, param1value);
    }
    Debug.LogFormat("[Analytics] event sent: {0} ({1}={2})", eventName, param1name, param1value);
  }

  public static void LogAchievement(string achievementId)
  {
    if (Instance.consent != ConsentStatus.Granted)
      return;

    foreach (var analyticsService in Instance.analyticsServices)
    {
      analyticsService.SendUnlockAchievementEvent(achievementId);
    }
    Debug.LogFormat("[Analytics] achievement event sent: {0}", achievementId);
  }

  /// <summary>
  /// Returns the hyperlink of the first entry whose platform matches, so of two entries for one
  /// platform the earlier wins. With no match or an empty array, the default link is returned.
  /// </summary>
  public static string GetPrivacyPolicy()
  {
    var platform = WanderlustPlatform.currentPlatform;
    foreach (var p in Instance.privacyPolicies)
      if (p.platform == platform)
        return p.hyperlink;

    return Instance.defaultPrivacyPolicy;
  }
}

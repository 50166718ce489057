using System;
using Firebase;
using Firebase.Analytics;
using UnityEngine;

public class FirebaseWrapper : IAnalyticsServiceWrapper
{
  private bool firebaseInitialized = false;

  public void Initialize(bool enable)
  {
    try
    {
      if (enable)
      {
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
          var dependencyStatus = task.Result;
          if (dependencyStatus == DependencyStatus.Available)
          {
            // This will enable Analytics collection. Note that, typically, your app's setting 
            // `shouldEnableAnalyticsCollection` is stored in your UserSettings and represents 
            // consent to analytics collection.  

            // With this set to `true`, Analytics collection is immediately enabled.
            FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);

            // Set application session timeout to match our app's desire for sessions to end after 
            // 30 minutes of inactivity, instead of the default 30 seconds. This procedure is 
            // optional; if not called, the session lifecycle will end 30 seconds after the app is 
            // backgrounded.
            FirebaseAnalytics.SetSessionTimeoutDuration(new System.TimeSpan(0, 30, 0));

            firebaseInitialized = true;
          }
          else
          {
            UnityEngine.Debug.LogError(System.String.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            // Firebase Unity SDK is not safe to use here.
          }
        });
      }
      else if (firebaseInitialized)
      {
        // With this set to `false`, Analytics collection is immediately disabled. Note that, typically, your app's setting 
        // `shouldEnableAnalyticsCollection` is stored in your UserSettings and represents consent to analytics collection.  
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(false);

        firebaseInitialized = false;
      }
    }
    catch (Exception ex)
    {
      Debug.LogError("Exception while calling Firebase: " + ex.ToString());
    }
  }

  public void ActivateApp()
  {
    try
    {
      if (firebaseInitialized == true)
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventAppOpen);
    }
    catch (Exception ex)
    {
      Debug.LogError("Exception while calling Firebase: " + ex.ToString());
    }
  }

  public void SendEvent(string eventName, float? valueToSum, string param1name, string param1value)
  {
    try
    {
      if (firebaseInitialized)
        FirebaseAnalytics.LogEvent(eventName,
                                   new Parameter(param1name, param1value)
                                   );
    }
    catch (Exception ex)
    {
      Debug.LogError("Exception while calling Firebase: " + ex.ToString());
    }
  }

  //Updating achievement progress.
  //https://firebase.google.com/docs/analytics/achievements
  public void SendUnlockAchievementEvent(string achievementId)
  {
    if (firebaseInitialized == true)
      SendEvent(FirebaseAnalytics.EventUnlockAchievement, null, FirebaseAnalytics.ParameterAchievementId, achievementId);
  }
}

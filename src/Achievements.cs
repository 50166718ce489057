/*
 * Routes achievement unlocks and the achievements screen to the backend chosen by
 * WanderlustPlatform.achievementsLib. That backend is either EasyMobile game services or GameKit
 * through Game Center, and any other value does nothing. Each call first checks that the backend
 * is initialized or the player is authenticated, so calls made before sign-in are dropped rather
 * than queued. CheckAchievementVariables derives unlocks from Ink story variables during play.
 * FixAchievements re-sends unlocks from the saved list of completed stories and the settings tags.
 */
using System.Linq;
using EasyMobile;
using Ink.Runtime;
using Prime31;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SocialPlatforms;

public static class Achievements
{
    #region Achievements

    /// <summary>
    /// True only when the selected backend can take requests right now; UnlockAchievement and
    /// ShowUI repeat the same check themselves.
    /// </summary>
    public static bool AchievementsUISupported
    {
        get
        {
            if (WanderlustPlatform.achievementsLib == SupportLib.EasyMobile)
            {
                return GameServices.IsInitialized();
            }
            if (WanderlustPlatform.achievementsLib == SupportLib.GameKit)
            {
                return GameCenterBinding.isPlayerAuthenticated();
            }
            return false;
        }
    }

    public static void UnlockAchievement(string id)
    {
        Debug.Log("[achievement] trying to unlock " + id);

        if (WanderlustPlatform.achievementsLib == SupportLib.EasyMobile)
        {
            if (GameServices.IsInitialized())
            {
                GameServices.UnlockAchievement(id, (unlocked) =>
                {
                    if (unlocked)
                    {
                        Debug.Log("[achievement][easymobile] unlocked achievement " + id);
                        // Analytics are recorded only on a confirmed unlock, not on every attempt.
                        Analytics.LogAchievement(id);
                    }
                    else
                    {
						Debug.Log("[achievement][easymobile] unlock achievement failed: " + id);
                    }
                });
            }
        }
        else if (WanderlustPlatform.achievementsLib == SupportLib.GameKit)
        {
			if(GameCenterBinding.isPlayerAuthenticated())
            {
                // The events are cleared before subscribing so that handlers from earlier calls do
                // not pile up and fire again for this report.
                GameCenterManager.clear_reportAchievementFailedEvent();
                GameCenterManager.clear_reportAchievementFinishedEvent();
                GameCenterManager.reportAchievementFailedEvent += (error) =>
				{
					Debug.LogFormat("[achievement][gamekit] unlock achievement {0} failed: {1}", id, error);
				};
                GameCenterManager.reportAchievementFinishedEvent += (reported) =>
				{
					Debug.LogFormat("[achievement][gamekit] unlock achievement {0} finished", reported);
                    // The reported id carries the "grp." prefix added below, so it is stripped
                    // before logging; for example "grp.first_story" becomes "first_story".
                    Analytics.LogAchievement(reported.Substring("grp.".Length));
				};
                // GameKit ids are the game's id with a "grp." prefix, and 100 means fully
                // complete; the same progress also goes through Unity's Social API, whose callback
                // only logs.
                GameCenterBinding.reportAchievement("grp." + id, 100);
                Social.ReportProgress("grp." + id, 100, (unlocked) =>
                {
                    if (unlocked)
                    {
                        Debug.Log("[achievement][gamekit] unlocked achievement " + id);
                    }
                    else
                    {
						Debug.Log("[achievement][gamekit] unlock achievement failed: " + id);
                    }
				});
			}
        }
    }

    public static void ShowUI()
    {
        if (WanderlustPlatform.achievementsLib == SupportLib.EasyMobile)
        {
            if (GameServices.IsInitialized())
                GameServices.ShowAchievementsUI();
        }
        else if (WanderlustPlatform.achievementsLib == SupportLib.GameKit)
        {
            if (GameCenterBinding.isPlayerAuthenticated())
            {
                Debug.Log("Showing achievements UI");
                GameCenterBinding.showAchievements();
            }
        }
    }

    public static void CheckAchievementVariables(Story story)
    {
        // Assumes the story declares memoriesThailand as an Ink list variable.
        var ml = (InkList)(story.variablesState["memoriesThailand"]);

        if (ml.Any())
        {
            foreach (var item in ml)
            {
                var it = item.ToString();
                // Items are matched by a substring of their string form, so any item whose name
                // contains either marker counts; one match is enough, hence the break.
                if (it.Contains("m_wentNorth") || it.Contains("m_wentSouth"))
                {
                    UnlockAchievement("left_bangkok");
                    break;
                }
            }
        }

        // The unboxing cast requires chapterNumber to hold an integer in the story.
        var chapterNumber = (int) (story.variablesState["chapterNumber"]);
        if (chapterNumber >= 1)
        {
            UnlockAchievement("first_story");
        }
    }

    public static void FixAchievements()
    {
        foreach (var storyId in MonoSingleton<InitializerData>.Instance.completedStories)
        {
            // Blank ids and "meeting" are skipped here; "meeting" is granted below only when the
            // game-completed tag is present.
            if (string.IsNullOrWhiteSpace(storyId) || storyId == "meeting")
                continue;

            UnlockAchievement(storyId);

            // Finishing se_asia implies the player left Bangkok, so that achievement is sent as
            // well.
            if (storyId == "se_asia")
            {
                UnlockAchievement("left_bangkok");
            }
        }

        if (MonoSingleton<Settings>.Instance.specialTags.Contains("game-completed"))
        {
            UnlockAchievement("meeting");
        }
    }
    #endregion
}

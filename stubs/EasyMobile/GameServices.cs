// Stand-in for EasyMobile's game services (namespace EasyMobile): no player ever signs in, so
// achievements are not reported and cloud saves are unavailable; every request answers at once
// with an error.
using System;
using UnityEngine;

namespace EasyMobile
{
    public static class RuntimeManager
    {
        static bool initialized;

        public static void Init()
        {
            initialized = true;
        }

        public static bool IsInitialized()
        {
            return initialized;
        }
    }

    public static class GameServices
    {
        const string NotSignedIn = "No player is signed in to game services.";

        public static event Action UserLoginSucceeded;
        public static event Action UserLoginFailed;

        public static SavedGamesClient SavedGames { get; } = new SavedGamesClient();

        /// Tries to sign the player in; that never succeeds here.
        public static void ManagedInit()
        {
            Debug.Log("[EasyMobile] " + NotSignedIn);
            UserLoginFailed?.Invoke();
        }

        public static bool IsInitialized()
        {
            return false;
        }

        public static void UnlockAchievement(string achievementName, Action<bool> callback = null)
        {
            callback?.Invoke(false);
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("[EasyMobile] " + NotSignedIn);
        }

        public class SavedGamesClient
        {
            public void OpenWithAutomaticConflictResolution(string name, Action<SavedGame, string> callback)
            {
                callback(null, NotSignedIn);
            }

            public void ReadSavedGameData(SavedGame savedGame, Action<SavedGame, byte[], string> callback)
            {
                callback(savedGame, new byte[0], NotSignedIn);
            }

            public void WriteSavedGameData(SavedGame savedGame, byte[] data, Action<SavedGame, string> callback)
            {
                callback(savedGame, NotSignedIn);
            }

            public void DeleteSavedGame(SavedGame savedGame, Action<string> callback)
            {
                callback(NotSignedIn);
            }
        }
    }

    /// A cloud save of the signed-in player.
    public class SavedGame
    {
        public DateTime ModificationDate;
    }

    public static class EM_Settings
    {
        public static GameServicesSettings GameServices { get; } = new GameServicesSettings();
    }

    public class GameServicesSettings
    {
        public bool IsSavedGamesEnabled => false;
    }

    /// The player's answer to a consent request; Settings stores it as an int.
    public enum ConsentStatus { Unknown, Granted, Revoked, Denied }
}

// Stand-in for Prime31's Game Center plugin (namespace Prime31): Game Center is not available here,
// so signing in fails at once, achievements are not reported and every saved-game request fails
// through its event.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class P31Error
    {
        public string message;

        public override string ToString()
        {
            return message;
        }
    }

    public static class GameCenterManager
    {
        public static event Action playerAuthenticatedEvent;
        public static event Action<string> playerFailedToAuthenticateEvent;
        public static event Action gameCenterDisabledEvent;
        public static event Action<P31Error> reportAchievementFailedEvent;
        public static event Action<string> reportAchievementFinishedEvent;
        public static event Action<P31Error> fetchSavedGamesFailedEvent;
        public static event Action<List<GKSavedGame>> fetchSavedGamesSucceededEvent;
        public static event Action<P31Error> deleteSavedGameFailedEvent;
        public static event Action deleteSavedGameSucceededEvent;
        public static event Action<P31Error> saveGameFailedEvent;
        public static event Action saveGameSucceededEvent;
        public static event Action<P31Error> loadSavedGameDataFailedEvent;
        public static event Action<byte[]> loadSavedGameDataSucceededEvent;

        public static void clear_playerAuthenticatedEvent() { playerAuthenticatedEvent = null; }
        public static void clear_playerFailedToAuthenticateEvent() { playerFailedToAuthenticateEvent = null; }
        public static void clear_gameCenterDisabledEvent() { gameCenterDisabledEvent = null; }
        public static void clear_reportAchievementFailedEvent() { reportAchievementFailedEvent = null; }
        public static void clear_reportAchievementFinishedEvent() { reportAchievementFinishedEvent = null; }

        internal const string Unavailable = "Game Center is not available.";

        internal static void PlayerFailedToAuthenticate() => playerFailedToAuthenticateEvent?.Invoke(Unavailable);
        internal static void Fail(Action<P31Error> failed) => failed?.Invoke(new P31Error { message = Unavailable });
        internal static void FetchSavedGamesFailed() => Fail(fetchSavedGamesFailedEvent);
        internal static void DeleteSavedGameFailed() => Fail(deleteSavedGameFailedEvent);
        internal static void SaveGameFailed() => Fail(saveGameFailedEvent);
        internal static void LoadSavedGameDataFailed() => Fail(loadSavedGameDataFailedEvent);
    }

    public static class GameCenterBinding
    {
        /// <summary>
        /// Always false here, whereas Prime31's binding reports whether the local player is signed
        /// in to Game Center.
        /// </summary>
        public static bool isPlayerAuthenticated()
        {
            return false;
        }

        /// <summary>
        /// Never signs in: it logs and raises playerFailedToAuthenticateEvent at once, inside this
        /// call, instead of waiting for Game Center to answer.
        /// </summary>
        public static void authenticateLocalPlayer()
        {
            Debug.Log("[GameCenter] " + GameCenterManager.Unavailable);
            GameCenterManager.PlayerFailedToAuthenticate();
        }

        /// <summary>
        /// Does nothing, so neither reportAchievementFinishedEvent nor reportAchievementFailedEvent
        /// is ever raised for a report.
        /// </summary>
        public static void reportAchievement(string identifier, float percentComplete) { }

        public static void showAchievements() { }
    }

    /// A Game Center cloud save.
    public class GKSavedGame
    {
        public string name;
        public string deviceName;
        public DateTime modificationDate;

        /// <summary>
        /// Every saved-game call raises its failure event at once with the Unavailable message, and
        /// no success event is ever raised.
        /// </summary>
        public static void fetchSavedGames() => GameCenterManager.FetchSavedGamesFailed();
        public static void deleteSavedGame(string name) => GameCenterManager.DeleteSavedGameFailed();
        public static void saveGame(string name, byte[] data) => GameCenterManager.SaveGameFailed();
        public static void resolveConflictingSavedGamesWithName(string name, byte[] data) => GameCenterManager.SaveGameFailed();
        public void loadSavedGameData() => GameCenterManager.LoadSavedGameDataFailed();
    }
}

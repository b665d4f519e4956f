/*
 * Connects IPlayService to Google Play Games through the plugin's GooglePlayConnection and
 * GooglePlayManager singletons. Start attaches one private handler to each plugin event and then
 * asks to connect. OnDestroy detaches the same handlers. Commands go straight to the plugin
 * instance and return before it answers. Each answer comes back through a handler that splits it
 * by IsSucceeded into this service's success or failure event, or passes it on unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCenter
{
    /// <summary>
    /// Google Play Games through the Android Native plugin. It connects on Start; achievements,
    /// scores and gifts go to the plugin, and its answers come back as this service's events.
    /// Challenges, banners and player photos are Game Center only and do nothing here.
    /// </summary>
    internal class GooglePlayStrategy_ANP : MonoBehaviour, IPlayService
    {
        /// <summary>
        /// The events raised by the handlers below are invoked with ?., so a plugin answer that
        /// arrives with no subscriber is dropped.
        /// </summary>
        public event Action<List<GCPlayer>> OnPlayerDataLoaded;
        public event Action<string> OnProfilePhotoLoaded;
        public event Action OnPlayerAuthenticated;
        public event Action<string> OnReportScoreFailed;
        public event Action<string> OnReportScoreFinished;
        public event Action<string> OnRetrieveScoresFailed;
        public event Action<List<Prime31.GameCenterScore>> OnScoresForPlayerIdLoaded;
        public event Action<bool> OnGiftResult;
        public event Action<List<GPGameRequest>> OnGameRequestAccepted;
        public event Action<List<GPGameRequest>> OnPendingGiftsDetected;
        public event Action<string> OnAchievmentUpdated;
        public event Action<string> OnAchievmentUpdateFailed;
        public event Action<GooglePlayConnectionResult> OnConnectionResultReceived;
        public event Action<GPConnectionState> OnConnectionStateChanged;
        public event Action<GCChallenge> OnPlayerDidSelectChallenge;

        void Start()
        {
            // The handlers are attached before Connect, so the connection result and state changes
            // that follow the call reach them.
            GooglePlayConnection.ActionConnectionResultReceived += ConnectionResultReceived;
            GooglePlayConnection.ActionConnectionStateChanged += ConnectionStateChanged;
            GooglePlayConnection.ActionPlayerConnected += PlayerConnected;
            GooglePlayManager.ActionAchievementUpdated += AchievementUpdated;
            GooglePlayManager.ActionScoreSubmited += ScoreSubmited;
            GooglePlayManager.ActionLeaderboardsLoaded += LeaderboardsLoaded;
            GooglePlayManager.ActionSendGiftResultReceived += SendGiftResultReceived;
            GooglePlayManager.ActionPendingGameRequestsDetected += PendingGameRequestsDetected;
            GooglePlayManager.ActionGameRequestsAccepted += GameRequestsAccepted;

            // Returns at once; the outcome arrives through ConnectionResultReceived,
            // ConnectionStateChanged and PlayerConnected.
            GooglePlayConnection.instance.Connect();
        }

        void OnDestroy()
        {
            // Detaches exactly the handlers Start attached. The plugin events are static and would
            // otherwise keep calling into this destroyed component.
            GooglePlayConnection.ActionConnectionResultReceived -= ConnectionResultReceived;
            GooglePlayConnection.ActionConnectionStateChanged -= ConnectionStateChanged;
            GooglePlayConnection.ActionPlayerConnected -= PlayerConnected;
            GooglePlayManager.ActionAchievementUpdated -= AchievementUpdated;
            GooglePlayManager.ActionScoreSubmited -= ScoreSubmited;
            GooglePlayManager.ActionLeaderboardsLoaded -= LeaderboardsLoaded;
            GooglePlayManager.ActionSendGiftResultReceived -= SendGiftResultReceived;
            GooglePlayManager.ActionPendingGameRequestsDetected -= PendingGameRequestsDetected;
            GooglePlayManager.ActionGameRequestsAccepted -= GameRequestsAccepted;
        }

        public bool IsPlayerAuthenticated()
        {
            // Only the connected state counts; every other connection state answers false.
            return GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED;
        }

        public string PlayerAlias()
        {
            // An empty string, not null, while the plugin has no player object.
            GooglePlayerTemplate player = GooglePlayManager.instance.player;
            return player != null ? player.name : string.Empty;
        }

        public string PlayerIdentifier()
        {
            // Like PlayerAlias, this gives an empty string while the plugin has no player object.
            GooglePlayerTemplate player = GooglePlayManager.instance.player;
            return player != null ? player.playerId : string.Empty;
        }

        public void UnlockAchievement(string id)
        {
            // The id goes to the plugin unchanged; success or failure comes back through
            // AchievementUpdated.
            GooglePlayManager.instance.UnlockAchievementById(id);
        }

        /// <summary>
        /// Play Games keeps its own total, so only the current steps are sent.
        /// </summary>
        public void SetAchievementSteps(string id, int currentSteps, int totalSteps)
        {
            // The outcome returns through AchievementUpdated, the same as an unlock.
            GooglePlayManager.instance.SetStepsImmediate(id, currentSteps);
        }

        public bool RetrieveLeaderboards()
        {
            // true is returned without waiting; the load's outcome arrives through
            // LeaderboardsLoaded.
            GooglePlayManager.instance.LoadLeaderBoards();
            return true;
        }

        public void ReportScore(long score, string leaderboardId)
        {
            // The plugin takes the leaderboard id first, which is the reverse of this method's
            // parameters. The outcome arrives through ScoreSubmited.
            GooglePlayManager.instance.SubmitScoreById(leaderboardId, score);
        }

        /// <summary>
        /// Game Center scores; Play Games has none to give.
        /// </summary>
        public GCScore GetScoresForPlayerId(string playerId, string leaderboardId)
        {
            return null;
        }

        public void ShowGameCenterViewController(GameCenterScreenType viewState, GameCenterTimeScope timeScope, string leaderboardId)
        {
            // Every screen type other than Achievements opens the leaderboard named by
            // leaderboardId. timeScope is not passed to the plugin.
            if (viewState == GameCenterScreenType.Achievements)
            {
                GooglePlayManager.instance.ShowAchievementsUI();
            }
            else
            {
                GooglePlayManager.instance.ShowLeaderBoardById(leaderboardId);
            }
        }

        public void ConfigureChallengeBanners(bool showBannerForLocallyCompletedChallenge, bool showBannerForLocallyReceivedChallenge, bool showBannerForRemotelyCompletedChallenge)
        {
        }

        public void LoadPlayerData(string[] playerIdArray, bool loadProfileImages)
        {
        }

        public void LoadProfilePhotoForLocalPlayer()
        {
        }

        public void RetrieveFriends()
        {
            // The plugin loads the friends; none of this service's events reports them.
            GooglePlayManager.instance.LoadFriends();
        }

        public void SendGiftRequest(GPGameRequestType type, int requestLifetimeDays, Texture2D icon, string description, string playload)
        {
            // All arguments go on unchanged; the outcome returns as OnGiftResult through
            // SendGiftResultReceived.
            GooglePlayManager.instance.SendGiftRequest(type, requestLifetimeDays, icon, description, playload);
        }

        public void ShowGameGifts()
        {
            // Requests the player accepts in this dialog come back through GameRequestsAccepted.
            GooglePlayManager.instance.ShowRequestsAccepDialog();
        }

        private void ConnectionResultReceived(GooglePlayConnectionResult result)
        {
            // The plugin's result object goes on unchanged.
            OnConnectionResultReceived?.Invoke(result);
        }

        private void ConnectionStateChanged(GPConnectionState state)
        {
            OnConnectionStateChanged?.Invoke(state);
        }

        private void PlayerConnected()
        {
            OnPlayerAuthenticated?.Invoke();
        }

        private void AchievementUpdated(GP_AchievementResult result)
        {
            // Both branches pass the achievement id, so a listener can tell which achievement
            // succeeded or failed.
            if (result.IsSucceeded)
            {
                OnAchievmentUpdated?.Invoke(result.achievementId);
            }
            else
            {
                OnAchievmentUpdateFailed?.Invoke(result.achievementId);
            }
        }

        private void ScoreSubmited(GP_LeaderboardResult result)
        {
            // Both branches pass only the plugin's message text, not the score or leaderboard.
            if (result.IsSucceeded)
            {
                OnReportScoreFinished?.Invoke(result.Message);
            }
            else
            {
                OnReportScoreFailed?.Invoke(result.Message);
            }
        }

        private void LeaderboardsLoaded(GooglePlayResult result)
        {
            if (result.IsSucceeded)
            {
                // A successful load raises OnScoresForPlayerIdLoaded with a new, empty list;
                // nothing from the plugin's result is copied into it.
                OnScoresForPlayerIdLoaded?.Invoke(new List<Prime31.GameCenterScore>());
            }
            else
            {
                OnRetrieveScoresFailed?.Invoke(result.Message);
            }
        }

        private void SendGiftResultReceived(GooglePlayGiftRequestResult result)
        {
            // Only the success flag goes on; the rest of the plugin's result is dropped.
            OnGiftResult?.Invoke(result.IsSucceeded);
        }

        private void PendingGameRequestsDetected(List<GPGameRequest> requests)
        {
            // The plugin's list goes on as it is.
            OnPendingGiftsDetected?.Invoke(requests);
        }

        private void GameRequestsAccepted(List<GPGameRequest> requests)
        {
            OnGameRequestAccepted?.Invoke(requests);
        }
    }
}

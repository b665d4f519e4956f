/*
 * Declares the play-services calls that PlayContext makes. Methods that start work return at once,
 * and their outcome arrives later through the events. A caller must subscribe before issuing a
 * command to see its answer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCenter
{
    /// <summary>
    /// A play-services backend as PlayContext drives it: sign-in, achievements, leaderboards and
    /// gifts, with the results coming back through the events.
    /// </summary>
    internal interface IPlayService
    {
        event Action<List<GCPlayer>> OnPlayerDataLoaded;
        event Action<string> OnProfilePhotoLoaded;
        event Action OnPlayerAuthenticated;
        event Action<string> OnReportScoreFailed;
        event Action<string> OnReportScoreFinished;
        event Action<string> OnRetrieveScoresFailed;
        event Action<List<Prime31.GameCenterScore>> OnScoresForPlayerIdLoaded;
        event Action<bool> OnGiftResult;
        event Action<List<GPGameRequest>> OnGameRequestAccepted;
        event Action<List<GPGameRequest>> OnPendingGiftsDetected;
        event Action<string> OnAchievmentUpdated;
        event Action<string> OnAchievmentUpdateFailed;
        event Action<GooglePlayConnectionResult> OnConnectionResultReceived;
        event Action<GPConnectionState> OnConnectionStateChanged;
        event Action<GCChallenge> OnPlayerDidSelectChallenge;

        bool IsPlayerAuthenticated();
        string PlayerAlias();
        string PlayerIdentifier();

        void UnlockAchievement(string id);
        /// <summary>
        /// Both current and total steps are passed; an implementation may use either or both.
        /// </summary>
        void SetAchievementSteps(string id, int currentSteps, int totalSteps);

        /// <summary>
        /// The bool answers at once. Loaded scores or a failure arrive later through
        /// OnScoresForPlayerIdLoaded or OnRetrieveScoresFailed.
        /// </summary>
        bool RetrieveLeaderboards();
        void ReportScore(long score, string leaderboardId);
        /// <summary>
        /// Answers synchronously, unlike the other score calls. null stands for no score, which is
        /// what the Play Games backend always returns.
        /// </summary>
        GCScore GetScoresForPlayerId(string playerId, string leaderboardId);
        void ShowGameCenterViewController(GameCenterScreenType viewState, GameCenterTimeScope timeScope, string leaderboardId);
        void ConfigureChallengeBanners(bool showBannerForLocallyCompletedChallenge, bool showBannerForLocallyReceivedChallenge, bool showBannerForRemotelyCompletedChallenge);

        void LoadPlayerData(string[] playerIdArray, bool loadProfileImages);
        void LoadProfilePhotoForLocalPlayer();
        void RetrieveFriends();

        void SendGiftRequest(GPGameRequestType type, int requestLifetimeDays, Texture2D icon, string description, string playload);
        void ShowGameGifts();
    }
}

/*
 * Wraps a Google Play game-services strategy component behind a singleton that forwards calls to
 * it and re-raises its events to the rest of the game. OnCreate adds the component and subscribes
 * to each of its events, and OnDisable removes those same subscriptions. Binary achievements are
 * kept in a comma-separated PlayerPrefs list until the service confirms them. A confirmed id is
 * then taken off the list and marked with a per-id PlayerPrefs flag, so it is not unlocked again.
 * After authentication the leaderboards are retrieved once and the pending achievements are sent
 * again, and methods that open service UI raise IsPopupOpen for about one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GameCenter;

public class PlayContext : MonoSingleton<PlayContext>
{
	#region Data

	/// <summary>
	/// Assigned only in OnCreate, so every forwarding method depends on OnCreate having run first.
	/// </summary>
	private GameCenter.IPlayService _strategy;
	[SerializeField] private Texture2D googleIcon;
	private bool isPopupOpen;

	/// <summary>
	/// PlayerPrefs key for the comma-separated ids of binary achievements that were recorded but
	/// not yet confirmed by the service.
	/// </summary>
	const string GC_UNPROCESSED_ACHIEVMENTS = "GC_UNPROCESSED_ACHIEVMENTS";

	#endregion

	#region properties

	/// <summary>
	/// Set by the methods that open service UI and cleared by ResetPopupTrigger after one second,
	/// not when the popup actually closes.
	/// </summary>
	public bool IsPopupOpen
	{
		get
		{
			return isPopupOpen;
		}

		private set
		{
			isPopupOpen = value;
		}
	} 

	/// <summary>
	/// Reads and writes through the app configuration held by FormManager rather than a local
	/// field.
	/// </summary>
	bool IsGamecenterAutoSignIn
	{
		get
		{
			return FormManager.Instance.AppConfig.Settings.IsGamecenterAutoSignIn;
		}

		set
		{
			FormManager.Instance.AppConfig.Settings.IsGamecenterAutoSignIn = value;
		}
	}

	/// <summary>
	/// Lets UpdateLeaderboards run only once per instance, even if authentication fires more than
	/// once.
	/// </summary>
	private bool didUpdateLeaderboards;

	#endregion

	#region event handlers

	// The callback triggered when the player data has been loaded.
	public event System.Action<List<GameCenter.GCPlayer>> OnPlayerDataLoaded;

	// The callback triggered when the profile photo is loaded for an individual player.
	public event System.Action<string> OnProfilePhotoLoaded;

	// The callback triggered when the the local player has been successfully authenticated.
	public event System.Action OnPlayerAuthenticated;

	// The callback triggered when the scores for the specified player ID are loaded.
	public event System.Action OnScoresForPlayerIdLoaded;

	// Challenge events
	public event System.Action<List<GameCenter.GCChallenge>> OnChallengesLoaded;

	public event System.Action<GameCenter.GCChallenge> OnPlayerDidSelectChallenge;
	public event System.Action<bool> OnGiftRequestSentSuccess;

	#endregion
	/// <summary>
	/// Started by its string name, so renaming it silently stops the reset. Overlapping starts each
	/// clear the flag: after popups at 0 s and 0.5 s the flag drops at 1.0 s.
	/// </summary>
	IEnumerator ResetPopupTrigger()
	{
		yield return new WaitForSeconds(1.0f);
		IsPopupOpen = false;
	}

	protected override void OnCreate()
	{
		#region create and subscribes on service

		// The strategy's events are subscribed right after the component is added, so no callback
		// is missed.
		_strategy = gameObject.AddComponent<GameCenter.GooglePlayStrategy_ANP>();
		
		_strategy.OnPlayerDataLoaded += OnPlayerDataLoadedEvent;
		_strategy.OnProfilePhotoLoaded += OnProfilePhotoLoadedEvent;
		_strategy.OnPlayerAuthenticated += OnPlayerAuthenticatedEvent;
		_strategy.OnReportScoreFailed += OnReportScoreFailedEvent;
		_strategy.OnReportScoreFinished += OnReportScoreFinishedEvent;
		_strategy.OnRetrieveScoresFailed += OnRetrieveScoresFailedEvent;
		_strategy.OnScoresForPlayerIdLoaded += OnScoresForPlayerIdLoadedEvent;

		_strategy.OnGiftResult += OnGiftRequestSentSuccessEvent;
		_strategy.OnGameRequestAccepted += OnGiftRequestAcceptedEvent;
		_strategy.OnPendingGiftsDetected += OnPendingGiftsDetectedEvent;

		_strategy.OnAchievmentUpdated += OnAchievmentUpdated;
		_strategy.OnAchievmentUpdateFailed += OnAchievmentUpdateFailed;

		_strategy.OnConnectionResultReceived += OnConnectionResult;
		_strategy.OnConnectionStateChanged += OnConnectionStateChangedEvent;
		_strategy.OnPlayerDidSelectChallenge += OnPlayerDidSelectChallengeEvent; 

		#endregion
	}

	void Start()
	{
	}

	void OnDisable()
	{
		// Mirrors the OnCreate subscription list exactly, so any new subscription needs a matching
		// removal here.
		_strategy.OnPlayerDataLoaded -= OnPlayerDataLoadedEvent;
		_strategy.OnProfilePhotoLoaded -= OnProfilePhotoLoadedEvent;
		_strategy.OnPlayerAuthenticated -= OnPlayerAuthenticatedEvent;
		_strategy.OnReportScoreFailed -= OnReportScoreFailedEvent;
		_strategy.OnReportScoreFinished -= OnReportScoreFinishedEvent;
		_strategy.OnRetrieveScoresFailed -= OnRetrieveScoresFailedEvent;
		_strategy.OnScoresForPlayerIdLoaded -= OnScoresForPlayerIdLoadedEvent;

		_strategy.OnGiftResult -= OnGiftRequestSentSuccessEvent;
		_strategy.OnGameRequestAccepted -= OnGiftRequestAcceptedEvent;
		_strategy.OnPendingGiftsDetected -= OnPendingGiftsDetectedEvent;

		_strategy.OnAchievmentUpdated -= OnAchievmentUpdated;
		_strategy.OnAchievmentUpdateFailed -= OnAchievmentUpdateFailed;

		_strategy.OnConnectionResultReceived -= OnConnectionResult;
		_strategy.OnConnectionStateChanged -= OnConnectionStateChangedEvent;
		_strategy.OnPlayerDidSelectChallenge -= OnPlayerDidSelectChallengeEvent;
	}

	// The callback triggered once the player has been successfully authenticated.
	private void OnPlayerAuthenticatedEvent()
	{
		ILogger.Instance.Send("GameCenter ::PlayContext :: OnPlayerAuthenticatedEvent. IsPlayerAuthenticated = " + IsPlayerAuthenticated());

		// Banners are configured first, then leaderboards are retrieved (only once), then pending
		// achievements are sent again, and only after that are subscribers notified.
		ConfigureChallengeBanners(true, true, true);

		UpdateLeaderboards();
		SendPendingAchievements();

		if (OnPlayerAuthenticated != null)
		{
			OnPlayerAuthenticated();	
		}
	}

	private void OnPlayerDataLoadedEvent (List<GCPlayer> playerData)
	{
		if(OnPlayerDataLoaded != null)
		{
			OnPlayerDataLoaded(playerData);
		}
	}

	private void OnProfilePhotoLoadedEvent (string pathToPhoto)
	{
		if(OnProfilePhotoLoaded != null)
		{
			OnProfilePhotoLoaded(pathToPhoto);
		}
	}

	public void AuthenticateLocalPlayer() 
	{
	}

	public bool RetrieveLeaderboards()
	{
		return _strategy.RetrieveLeaderboards();
	}

	public bool IsPlayerAuthenticated()
	{
		return _strategy.IsPlayerAuthenticated();
	}

	public string PlayerAlias
	{
		get
		{
			return _strategy.PlayerAlias();
		}
	}

	string playerId;
	public string PlayerId
	{
		get
		{
			// The id is cached once it is non-empty; if the strategy returns null or "", it is
			// asked again on the next read.
			if (string.IsNullOrEmpty(playerId))
			{
				playerId = _strategy.PlayerIdentifier();
			}
			return playerId;
		}
	}

	public void ReportAchievement(GCAchievement a)
	{
		if (a == null)
			return;
		
		// Binary achievements go through the stored pending list so they can be sent again later,
		// while incremental steps go straight to the strategy and are not stored.
		if (a.Type == AchievementType.binary)
		{
			SendAchievements(true, a.Id);
		}
		else
		{
			ILogger.Instance.Send("GameCenter :: PlayContext :: ReportAchievement. Incremental, " + a.ToString());
			_strategy.SetAchievementSteps(a.Id, a.CurrentSteps, a.TotalSteps);	
		}
	}

	//returns the new count of unsent achievements
	private int SendAchievements(bool sendCurrent, params string[] currents)
	{
		// Builds the pending list from PlayerPrefs, with "a,b" giving ["a","b"] and an empty value
		// giving an empty list.
		List<string> allAchivements = null;
		string storedList = PlayerPrefs.GetString(GC_UNPROCESSED_ACHIEVMENTS, string.Empty);

		if (!string.IsNullOrEmpty(storedList))
		{
			allAchivements = new List<string>(storedList.Split(','));
		}
		else
		{
			 allAchivements = new List<string>();
		}

		if (currents != null && currents.Length > 0)
		{
			foreach (string c in currents)
			{
				// An id already in the list is skipped, so it is neither added twice nor sent
				// again here, even when sendCurrent is true.
				if (allAchivements.Contains(c))
				{
					continue;
				}

				allAchivements.Add(c.Trim());

				// With sendCurrent false the id is only recorded, to be sent later by
				// SendPendingAchievements.
				if (sendCurrent)
				{
					SendAchievement(c);
				}
			}
			
			// The list is written back only when ids were passed in. Stored "a,b" plus "c" saves
			// "a,b,c" and returns 3.
			var joined = string.Join(",", allAchivements.ToArray());

			PlayerPrefs.SetString(GC_UNPROCESSED_ACHIEVMENTS, joined);
			ILogger.Instance.Send("GameCenter :: PlayContext :: SendPendingAchievements. Pending achievments = " + joined);
		}

		PlayerPrefs.Save();
		return allAchivements.Count;
	}

	private void SendPendingAchievements()
	{
		// Reads the pending list the same way SendAchievements does.
		List<string> allAchivements = null;
		string storedList = PlayerPrefs.GetString(GC_UNPROCESSED_ACHIEVMENTS, string.Empty);

		if (!string.IsNullOrEmpty(storedList))
		{
			allAchivements = new List<string>(storedList.Split(','));
		}
		else
		{
			allAchivements = new List<string>();
		}

		// The list is not changed here; ids leave it only in OnAchievmentUpdated once the service
		// confirms them.
		foreach (string achiev in allAchivements)
		{
			SendAchievement(achiev);
		}
	}

	//return true, if achievment is sent
	private bool SendAchievement(string id)
	{
		if (string.IsNullOrEmpty(id))
			return false;

		// The per-id int flag is set to 1 by OnAchievmentUpdated, so ids that are already
		// confirmed are not unlocked again and this returns false.
		if (PlayerPrefs.GetInt(id, 0) == 0)
		{
			_strategy.UnlockAchievement(id);
			return true;
		}
		else
		{
			return false;
		}
	}

	public void ConfigureChallengeBanners (bool showBannerForLocallyCompletedChallenge, bool showBannerForLocallyReceivedChallenge, bool showBannerForRemotelyCompletedChallenge)
	{
		_strategy.ConfigureChallengeBanners(showBannerForLocallyCompletedChallenge, showBannerForLocallyReceivedChallenge, showBannerForRemotelyCompletedChallenge);
	}

	public void LoadPlayerData(string[] playerIdArray, bool loadProfileImages)
	{
		_strategy.LoadPlayerData(playerIdArray, loadProfileImages);
	}

	public void LoadProfilePhotoForLocalPlayer()
	{
		_strategy.LoadProfilePhotoForLocalPlayer();
	}

	public void ShowGameCenterViewController (GameCenterScreenType viewState, GameCenterTimeScope timeScope, string leaderboardId)
	{
		// The flag is raised before the UI is requested, so other code sees it at once.
		IsPopupOpen = true;
		StartCoroutine("ResetPopupTrigger");
		_strategy.ShowGameCenterViewController(viewState, timeScope, leaderboardId);
	}

	public void ReportScore (long score, string leaderboardId)
	{
		_strategy.ReportScore(score, leaderboardId);
	}

	public void GetFriends()
	{
		_strategy.RetrieveFriends();
	}

	public void SendGiftRequest (GPGameRequestType type, int requestLifetimeDays, string description, string playload = "")
	{
		IsPopupOpen = true;
		StartCoroutine("ResetPopupTrigger");
		// The serialized inspector texture is passed as the request icon.
		Texture2D icon = googleIcon;

		_strategy.SendGiftRequest(type, requestLifetimeDays, icon, description, playload);
	}

	public void ShowGameGifts()
	{
		IsPopupOpen = true;
		StartCoroutine("ResetPopupTrigger");
		_strategy.ShowGameGifts();
	}

	public void ShowPlayServiceExample()
	{
		// Loads the scene by its name, so that scene must be included in the build.
		Application.LoadLevel("PlayServiceExample");
	}

	#region ServiceEvents

	private void OnReportScoreFailedEvent(string message)
	{
		ILogger.Instance.Send("GameCenter ::PlayContext::OnReportScoreFailedEvent " + message);
	}

	private void OnReportScoreFinishedEvent(string message)
	{
		ILogger.Instance.Send("GameCenter ::PlayContext::OnReportScoreFinishedEvent " + message);
	}

	private void OnRetrieveScoresFailedEvent(string message)
	{
		ILogger.Instance.Send("GameCenter ::PlayContext::OnRetrieveScoresFailedEvent " + message);
	}

	private void OnScoresForPlayerIdLoadedEvent(List<Prime31.GameCenterScore> scores)
	{
		ILogger.Instance.Send("GameCenter ::PlayContext::OnScoresForPlayerIdLoadedEvent");

		if(OnScoresForPlayerIdLoaded != null)
		{
			OnScoresForPlayerIdLoaded();
		}
	}

	public GCScore GetLeaderboardScores(string lbID)
	{
		// Uses the cached PlayerId and returns whatever the strategy gives back, without checking
		// it.
		var scores = _strategy.GetScoresForPlayerId(PlayerId, lbID);
			
		return scores;
	}

	private void OnGiftRequestSentSuccessEvent(bool success)
	{
		if(OnGiftRequestSentSuccess != null)
		{
			OnGiftRequestSentSuccess(success);
		}
	}

	private void OnGiftRequestAcceptedEvent (List<GPGameRequest> gifts)
	{
		ILogger.Instance.Send("GameCenter ::PlayContext::OnGiftRequestAcceptedEvent count " + gifts.Count);
	}

	private void OnPendingGiftsDetectedEvent(List<GPGameRequest> gifts)
	{
		ILogger.Instance.Send("GameCenter ::PlayContext::OnPendingGiftsDetectedEvent count " + gifts.Count);

		// Pending gifts open the gifts UI automatically, which also raises IsPopupOpen.
		if(gifts.Count > 0)
		{
			ShowGameGifts();
		}
	}

	private void OnPlayerDidSelectChallengeEvent(GameCenter.GCChallenge gcChallenge)
	{
		ILogger.Instance.Send("GameCenter ::OnPlayerDidSelectChallengeEvent\n" + gcChallenge.ToString());
       
        // Runs the challenge logic through a coroutine so it happens on a later frame instead of
        // inside the service callback.
        StartCoroutine(OnPlayerDidSelectChallengeAsync(gcChallenge));
	}

    void OnPlayerDidSelectChallengeLogic(GameCenter.GCChallenge gcChallenge)
    {
        // Only a null score is checked and logged; no other challenge handling follows.
        if(gcChallenge.Score == null)
        {
            ILogger.Instance.Send("GameCenter ::OnPlayerDidSelectChallengeEvent Score is null", ErrorLevel.warning);
            return;
        }
    }

    IEnumerator OnPlayerDidSelectChallengeAsync(GameCenter.GCChallenge gcChallenge)
    {
        // Yielding 0 defers execution by one frame.
        yield return 0;

        OnPlayerDidSelectChallengeLogic(gcChallenge);
    }

	private void OnAchievmentUpdated(string id)
	{
		ILogger.Instance.Send("GameCenter :: PlayContext.OnAchievmentUpdated, id = " + id);
		if (string.IsNullOrEmpty(id))
			return;
		
		id = id.Trim();
		var allAchivements = PlayerPrefs.GetString(GC_UNPROCESSED_ACHIEVMENTS, string.Empty);
		// The stored string is searched directly; if the id is absent, the method returns without
		// setting the confirmation flag.
		if (!allAchivements.Contains(id))
		{
			ILogger.Instance.Send("GameCenter :: PlayContext:: AchievmentUpdated (unsent achievements list doesn't contain it). id=" + id + ", list=" + allAchivements, ErrorLevel.warning);
			return;
		}

		// Removing "b" from "a,b,c" leaves "a,,c", which the next steps turn into "a,c".
		allAchivements = allAchivements.Replace(id, string.Empty);
		// Doubled commas are collapsed and edge commas trimmed, so removing "b" from "b,c" gives
		// ",c" and then "c"; an empty result is stored as is.
		if (allAchivements.Length > 0)
		{
			allAchivements = allAchivements.Replace(",,", ",");
			allAchivements = allAchivements.Trim(',');
		}

		PlayerPrefs.SetString(GC_UNPROCESSED_ACHIEVMENTS, allAchivements);
		// Marks the id as confirmed, which is what makes SendAchievement skip it from now on.
		PlayerPrefs.SetInt(id, 1);

		PlayerPrefs.Save();
		ILogger.Instance.Send("GameCenter :: PlayContext :: OnAchievmentUpdated. " + id + " removed. Pending achievments=" + allAchivements);
	}

	private void OnAchievmentUpdateFailed(string id)
	{
		ILogger.Instance.Send("GameCenter ::PlayContext::OnAchievmentUpdateFailed id " + id, ErrorLevel.warning);
	}

	private void OnConnectionResult(GooglePlayConnectionResult result)
	{
		ILogger.Instance.Send("GameCenter :: PlayContext.OnConnectionResult: " + result.code);
	}

	private void OnConnectionStateChangedEvent(GPConnectionState connectionState)
	{
		ILogger.Instance.Send("GameCenter :: PlayContext::OnConnectionStateChangedEvent " + connectionState);
	}
	
	#endregion

    void UpdateLeaderboards()
    {
		if (didUpdateLeaderboards) 
		{
			return;
		}
		// The flag is set before the authentication check, so a first call made while signed out
		// also stops any later attempt.
		didUpdateLeaderboards = true;

        if (MonoSingleton<PlayContext>.instance.IsPlayerAuthenticated())
        {
            // Adds a one-shot handler that removes itself the first time scores are loaded.
            MonoSingleton<PlayContext>.instance.OnScoresForPlayerIdLoaded += OnScoresForPlayerIdLoadedEvent2;
            MonoSingleton<PlayContext>.instance.RetrieveLeaderboards();

			ILogger.Instance.Send("GameCenter :: UpdateLeaderboards start");
        }
        else 
		{ 
			ILogger.Instance.Send("GameCenter :: UpdateLeaderboards failed to start.No signed in", ErrorLevel.warning); 
		}
    }

    private void OnScoresForPlayerIdLoadedEvent2()
    {
        MonoSingleton<PlayContext>.instance.OnScoresForPlayerIdLoaded -= OnScoresForPlayerIdLoadedEvent2;
    }
}

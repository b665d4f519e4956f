/*
 * Fetches leaderboard lists from a rating server when the game is entered and keeps the top
 * entries for each rating type. OnGameEnter starts one coroutine for the total list, plus a
 * friends request when the event carries a non-empty friend list. Request posts a form with a
 * command header, parses the JSON reply through ReadRatings and passes the list to RatingReceived.
 * RatingReceived refreshes the player's own score, sorts and numbers the list, trims it to
 * TOP_COUNT and stores it before announcing RatingReceivedFromServer. SetConfig must be called
 * before a request starts, because both StartRequests and Request read the shared config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Events;
using UnityEngine;
using Debug = UnityEngine.Debug;


class RatingManager : MonoBehaviour
{
	/// <summary>
	/// Caps the number of stored entries per type and is also sent to the server as "count".
	/// </summary>
	private const int TOP_COUNT = 25;

	/// <summary>
	/// Static, but cleared in OnDestroy, so SetConfig must be called again for a later instance.
	/// </summary>
	private static AppConfig config;
	private static RatingInfoComparer ratingInfoComparer = new RatingInfoComparer();

	public static RatingManager Instance { get; private set; }

	/// <summary>
	/// Holds one list per rating type, and each accepted reply replaces the whole list.
	/// </summary>
	private Dictionary<RatingType, List<RatingInfo>> totalRatings = new Dictionary<RatingType, List<RatingInfo>>();
	private List<RatingInfo> ratings = new List<RatingInfo>();


	public delegate void RatingRequestEvent (List<RatingInfo> ratings, RatingType type);

	void Awake ()
	{
		// A later duplicate disables itself during Awake, so Unity never calls its Start and it
		// never subscribes to GameEnter.
		if (Instance != null)
		{
			ILogger.Instance.Send("There is more than one rating manager. Disabled.", ErrorLevel.warning);
			enabled = false;
			return;
		}
		Instance = this;
	}

	void Start()
	{
		EventDispatcher.Subscribe(EventId.GameEnter, OnGameEnter, SubscribePriority.Normal);
	}

	void OnDestroy()
	{
		// Only the registered instance unsubscribes and clears shared state, so destroying a
		// disabled duplicate leaves the live one untouched.
		if (Instance != this)
		{
			return;
		}
		Instance = null;
		EventDispatcher.Unsubscribe(EventId.GameEnter, OnGameEnter);
		config = null;
	}

	public static void SetConfig(AppConfig cfg)
	{
		config = cfg;
	}

	/// <summary>
	/// Re-ranks on every read because the player's own entry takes PlayerData.level, which can
	/// change after the reply. The stored list itself is returned, so callers see later updates to
	/// it.
	/// </summary>
	public List<RatingInfo> GetRatings(RatingType type)
	{
		if (!totalRatings.ContainsKey(type))
		{
			return (new List<RatingInfo>());
		}

		MakeOwnPositions(totalRatings[type]);
		return totalRatings[type];
	}

	void RatingReceived(List<RatingInfo> ratings, RatingType type)
	{
		if (ratings == null)
		{
			return;
		}

		// Entries are sorted before trimming, so the trim keeps the best-ranked ones. For example,
		// 30 entries are sorted, then RemoveRange(25, 5) keeps positions 1 to 25.
		MakeOwnPositions(ratings);
		if (ratings.Count > TOP_COUNT)
		{
			ratings.RemoveRange(TOP_COUNT, ratings.Count - TOP_COUNT);
		}
		totalRatings[type] = ratings;
		EventDispatcher.Send(EventId.RatingReceivedFromServer, type);
	}

	public static void CheckForNull(string checkName, params object[] objects)
	{
		Debug.Log(string.Format("Check '{0}:'", checkName));
		for (int index = 0; index < objects.Length; index++)
		{
			// For arguments ("x", null, 5), this logs "0) x", "1) NULL" and "2) 5".
			Debug.Log(string.Format("{0}) {1}", index, ObjIsNull(objects[index])));
		}
	}


	void MakeOwnPositions(List<RatingInfo> ratings)
	{
		UpdateMyRating(ratings);
		ratings.Sort(ratingInfoComparer);
		for (int index = 0; index < ratings.Count; index++) 
		{
			// Positions are 1-based and overwrite any position read from the server.
			ratings[index].Position = index + 1;
		}
	}
	
	static string ObjIsNull(object obj)
	{
		return (obj == null ? "NULL" : obj.ToString());
	}

	void StartRequests(string loginId, List<string> friendList, RatingRequestEvent requestDoneEventHandler)
	{
		StartCoroutine(Request(RatingType.Total, config.RatingServerUrl, requestDoneEventHandler));
		if (friendList == null || friendList.Count == 0)
		{
			return;
		}

		// The friend ids sent come from SocialNetworkManager, not from friendList, which only
		// decides whether this request runs.
		StartCoroutine(Request(RatingType.Friends, config.RatingServerUrl, requestDoneEventHandler));
	}

	public void StopRequest()
	{
		// Drops pending requests of both types, and their handler is never called.
		StopAllCoroutines();
	}

	void CleanRatings(List<RatingInfo> ratings, string loginToClear)
	{
		int index;
		for (index = 0; index < ratings.Count; index++)
		{
			if (ratings[index].LoginName == loginToClear)
			{
				break;
			}
		}
		// The index equals Count when no login matches, so the list is then left unchanged, and
		// only the first match is removed.
		if (index < ratings.Count)
		{
			ratings.RemoveAt(index);
		}
	}

	void OnGameEnter(EventInfo ei)
	{
		string loginId = ei.GetParameter(0) as string;
		List<string> friendList = ei.GetParameter(1) as List<string>;
		StartRequests(loginId, friendList, RatingReceived);
	}

	IEnumerator Request(RatingType type, string url, RatingRequestEvent doneEventHandler)
	{
		WWWForm form = new WWWForm();
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// Without a login, the device id with the configured prefix appended is sent instead.
		form.AddField("loginname", PlayerData.loginId ?? (PlayerData.DeviceUniqueId() + config.LoginPrefix));
		form.AddField("count", TOP_COUNT);
		if (type == RatingType.Friends)
		{
			headers.Add("command", "friendsrating");
			List<string> friends = SocialNetworkManager.Instance.GetFriends();
			StringBuilder friendStr = new StringBuilder();
			foreach (string uId in friends)
			{
				friendStr.Append(uId);
				friendStr.Append(", ");
			}
			// Cuts the trailing separator, so ids a and b are sent as "a, b".
			friendStr.Remove(friendStr.Length - 2, 2);
			form.AddField("friends", friendStr.ToString());
			ILogger.Instance.Send("data from me = " + friendStr);
		}
		else
		{
			headers.Add("command", "topratinglist");
		}

		WWW www = new WWW(url, form.data, headers);
		yield return www;
		// A null or empty error string both count as success.
		if (www.error != null && www.error != string.Empty)
		{
			ILogger.Instance.Send("Cannot get ratings from server. Error: " + www.error, ErrorLevel.warning);
			yield break;
		}

		ArrayList answer = JSON.JsonDecode(www.text) as ArrayList;
		if (answer == null)
		{
			ILogger.Instance.Send(string.Format("RatingRequester: Cannot parse server answer: {0}", www.text), ErrorLevel.warning);
			yield break;
		}
		
		// The result is also kept in the ratings field. It is null when parsing fails, which
		// RatingReceived ignores.
		ratings = ReadRatings(answer);

		if (doneEventHandler != null)
		{
			doneEventHandler(ratings, type);
		}
	}

	private List<RatingInfo> ReadRatings(ArrayList data)
	{
		if (data == null || data.Count == 0)
		{
			return null;
		}
		
		RatingType type = RatingType.Total;

		// The expected reply is an array whose first element is a table holding "ratinglist" or
		// "friendratinglist", each with a "ratings" array.
		Hashtable ratingTable = data[0] as Hashtable;
		if (ratingTable == null)
		{
			return AnswerParsingError("no common hashtable");
		}
		if (ratingTable.Contains("ratinglist"))
		{
			ratingTable = ratingTable["ratinglist"] as Hashtable;
		}
		else if (ratingTable.Contains("friendratinglist"))
		{
			ratingTable = ratingTable["friendratinglist"] as Hashtable;
			// The type only decides whether the "my" entry is added, and it is not returned.
			type = RatingType.Friends;
		}
		else
		{
			return AnswerParsingError("no ratings section");
		}

		ArrayList ratingList = ratingTable["ratings"] as ArrayList;
		if (ratingList == null || ratingList.Count == 0)
		{
			return AnswerParsingError("rating section is not array");
		}

		// Leaves room for the player's own entry in a friends list.
		List<RatingInfo> ratings = new List<RatingInfo>(ratingList.Count + 1);

		if (type == RatingType.Friends)
		{
			RatingInfo player = NewRatingInfo(ratingTable["my"] as Hashtable, true);
			if (player != null)
			{
				ratings.Add(player);
			}
		}
		for (int i = 0; i < ratingList.Count; i++)
		{
			Hashtable ht = ratingList[i] as Hashtable;
			RatingInfo player = NewRatingInfo(ht);
			ratings.Add(player);
		}
		return (ratings);
	}

	private RatingInfo NewRatingInfo(Hashtable newPlayer, bool isMine = false)
	{
		if (newPlayer == null)
		{
			return (null);
		}

		// Missing keys fall back to defaults, so position stays -1 until MakeOwnPositions
		// renumbers it.
		string playerName = newPlayer.TryGet("playerName", "John Doe");
		int score = newPlayer.TryGet("points", 0);
		string avatarLink = newPlayer.TryGet("avatar", "0");
		int position = newPlayer.TryGet("position", -1);
		int islandId = newPlayer.TryGet("islandId", 0);
		string loginName = newPlayer.TryGet("loginName", string.Empty);
		int shieldLevel = newPlayer.TryGet("shield", 0);
		bool isGzdKiller = newPlayer.TryGet("gzdKiller", false);
		bool isPrincessFreed = newPlayer.TryGet("isPrincessFreed", false);
		return new RatingInfo(playerName, position, avatarLink, score, islandId, shieldLevel, loginName, isMine, isGzdKiller, isPrincessFreed);
	}

	void UpdateMyRating(List<RatingInfo> ratings)
	{
		for (int index = 0; index < ratings.Count; index++)
		{
			if (ratings[index].LoginName == PlayerData.loginId)
			{
				// Only the first entry with the player's login gets its score replaced.
				ratings[index].Score = PlayerData.level;
				break;
			}
		}
	}

	private List<RatingInfo> AnswerParsingError(string errorMessage = "common")
	{
		// Returns null so callers can return this call's result directly.
		ILogger.Instance.Send("Ratings server answer parsing error: " + errorMessage, ErrorLevel.warning);
		return (null);
	}

	~RatingManager()
	{
		ILogger.Instance.Send("~RatingManager");
	}
}

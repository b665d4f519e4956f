/*
 * Fetches, ranks and caches special-event leaderboards. A GameEnter event supplies the login and
 * friend list and starts one HTTP coroutine per rating type. Each JSON reply is parsed into
 * RatingInfo entries. The player's own score is swapped for local progress, then the list is
 * sorted, numbered from 1, cut to the top 100 and cached by type, and a GameEventRatings event is
 * raised. One live Instance is kept. SetConfig must run before any request, because the requests
 * read the server URL and login prefix from the static config.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

internal class RatingInfoComparer : IComparer<RatingInfo>
{
    public RatingInfoComparer() { }

    /// <summary>
    /// Orders by score from high to low, then by login name using the current culture. Null entries
    /// go last. For example, x score 50 and y score 80 returns 30, so x sorts after y.
    /// </summary>
    public int Compare(RatingInfo x, RatingInfo y)
    {
        if (x == null)
            return 1;
        if (y == null)
            return -1;
        if (x.Score != y.Score)
            return (y.Score - x.Score);
        return string.Compare(x.LoginName, y.LoginName, StringComparison.CurrentCulture);
    }
}

internal class SpecialEventRatingManager : MonoBehaviour
{
    public delegate void RatingRequestEvent(List<RatingInfo> ratings, RatingType type);

    public static SpecialEventRatingManager Instance { get; private set; }
    private static RatingInfoComparer ratingInfoComparer = new RatingInfoComparer();

    /// <summary>
    /// The cut to this count happens only after sorting, so the kept entries are the best 100.
    /// </summary>
    private const int TOP_COUNT = 100;

    private static AppConfig config;

    /// <summary>
    /// Each response replaces the whole list for its type.
    /// </summary>
    private Dictionary<RatingType, List<RatingInfo>> totalRatings = new Dictionary<RatingType, List<RatingInfo>>();
    private List<RatingInfo> ratings = new List<RatingInfo>();
    private string loginForConnect = string.Empty;
    private List<string> friends = new List<string>();

    #region MonoBehavior methods
    /// <summary>
    /// A second manager disables itself, and the first one stays registered.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            ILogger.Instance.Send("There is more than one rating manager. Disabled.", ErrorLevel.warning);
            enabled = false;
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        Events.EventDispatcher.Subscribe(Events.EventId.GameEnter, OnGameEnter, Events.SubscribePriority.Normal);
    }

    private void OnDestroy()
    {
        // A destroyed duplicate returns here, so it leaves the live instance's subscription and
        // the shared config untouched.
        if (Instance != this)
            return;
        Instance = null;
        Events.EventDispatcher.Unsubscribe(Events.EventId.GameEnter, OnGameEnter);
        config = null;
    }
    #endregion

    #region Public methods
    public static void SetConfig(AppConfig cfg)
    {
        config = cfg;
    }

    /// <summary>
    /// Each call re-applies the local score and re-sorts the cached list in place, so positions
    /// follow the latest progress. An unknown type gets a fresh empty list that is not cached.
    /// </summary>
    public List<RatingInfo> GetRatings(RatingType type)
    {
        if (!totalRatings.ContainsKey(type))
            return new List<RatingInfo>();

        MakeOwnPositions(totalRatings[type]);

        return totalRatings[type];
    }

    private void SpecialEventRatingReceived(List<RatingInfo> ratings, RatingType type)
    {
        // Null comes from a failed parse; the previous cache for this type stays.
        if (ratings == null) return;
        MakeOwnPositions(ratings);
        // For example, 150 entries are numbered 1..150, then entries 101..150 are removed.
        if (ratings.Count > TOP_COUNT)
            ratings.RemoveRange(TOP_COUNT, ratings.Count - TOP_COUNT);

        totalRatings[type] = ratings;

        Events.EventDispatcher.Send(Events.EventId.GameEventRatings, type);
    }

    public static void CheckForNull(string checkName, params object[] objects)
    {
        Debug.Log(string.Format("Check '{0}:'", checkName));
        for (int i = 0; i < objects.Length; i++)
        {
            Debug.Log(string.Format("{0}) {1}", i, ObjIsNull(objects[i])));
        }
    }

    private void MakeOwnPositions(List<RatingInfo> ratings)
    {
        // The own score must change before sorting, or the player's position would reflect the old
        // score.
        UpdateMyRating(ratings);
        ratings.Sort(ratingInfoComparer);
        for (int j = 0; j < ratings.Count; j++)
        {
            ratings[j].Position = j + 1;
        }
    }

    private static string ObjIsNull(object obj)
    {
        return (obj == null) ? "NULL" : obj.ToString();
    }

    private void StartRequests(string loginId, List<string> friendList, RatingRequestEvent requestDoneEventHandler)
    {
        // The total rating is always requested; the friends rating is added only for a non-empty
        // friend list. Both coroutines run at once and report through the same handler with their
        // own type.
        StartCoroutine(Request(RatingType.Total, config.RatingServerUrl, requestDoneEventHandler));
        if (friendList == null || friendList.Count == 0)
        {
            return;
        }
        StartCoroutine(Request(RatingType.Friends, config.RatingServerUrl, requestDoneEventHandler));
    }

    public void StopRequest()
    {
        // Pending requests end without calling the handler.
        StopAllCoroutines();
    }

    /// <summary>
    /// Removes only the first entry whose login matches.
    /// </summary>
    private void CleanRatings(List<RatingInfo> ratings, string loginToClear)
    {
        int rii;
        for (rii = 0; rii < ratings.Count; rii++)
        {
            if (ratings[rii].LoginName == loginToClear)
                break;
        }
        if (rii < ratings.Count)
            ratings.RemoveAt(rii);
    }

    private void OnGameEnter(Events.EventInfo ei)
    {
        // A parameter of the wrong type becomes null through "as".
        loginForConnect = ei.GetParameter(0) as string;
        friends = ei.GetParameter(1) as List<string>;

        StartRequests(loginForConnect, friends, SpecialEventRatingReceived);
    }

    public void RefreshData()
    {
        // Reuses the login and friends stored by the last GameEnter.
        StartRequests(loginForConnect, friends, SpecialEventRatingReceived);
    }

    #endregion

    /// <summary>
    /// Posts the login and event id. The "command" header selects the rating type. Friend ids are
    /// joined with ", " and the trailing separator is cut, for example ids a and b give "a, b, "
    /// and then "a, b".
    /// </summary>
    private System.Collections.IEnumerator Request(RatingType type, string url, RatingRequestEvent doneEventHandler)
    {
        WWWForm form = new WWWForm();
        var headers = new System.Collections.Generic.Dictionary<string, string>();

        // ?? binds looser than +, so only a null loginId falls back to DeviceUniqueId() +
        // LoginPrefix; the initial empty string is sent as is.
        form.AddField("loginname", PlayerData.loginId ?? PlayerData.DeviceUniqueId() + config.LoginPrefix);
        form.AddField("id", SpecialEventManager.Instance.EventId);
        if (type == RatingType.Friends)
        {
            headers.Add("command", "friendsrating");
            var friends = SocialNetworkManager.Instance.GetFriends();
            StringBuilder friendStr = new StringBuilder();
            foreach (var uId in friends)
            {
                friendStr.Append(uId);
                friendStr.Append(", ");
            }
            friendStr.Remove(friendStr.Length - 2, 2);
            form.AddField("friends", friendStr.ToString());
            ILogger.Instance.Send("data from me = " + friendStr);
        }
        else
        {
            headers.Add("command", "gameeventratings");
        }

        WWW www = new WWW(url, form.data, headers);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            ILogger.Instance.Send("Cannot get ratings from server. Error: " + www.error, ErrorLevel.warning);
            yield break;
        }

        // The reply must decode to a JSON array, or nothing is stored.
        System.Collections.ArrayList answer = JSON.JsonDecode(www.text) as System.Collections.ArrayList;
        if (answer == null)
        {
            ILogger.Instance.Send(string.Format("SpecialEventRatingRequester: Cannot parse server answer: {0}", www.text), ErrorLevel.warning);
            yield break;
        }

        ratings = ReadRatings(answer);

        if (doneEventHandler != null)
            doneEventHandler(ratings, type);

    }

    /// <summary>
    /// Expects the first array item to hold a "gameeventratings" table whose "ratingList" value is
    /// itself JSON text. Empty input returns null.
    /// </summary>
    private List<RatingInfo> ReadRatings(System.Collections.ArrayList data)
    {
        if (data == null || data.Count == 0)
        {
            return null;
        }

        System.Collections.Hashtable answerHash = data[0] as System.Collections.Hashtable;
        if (answerHash == null)
        {
            return AnswerParsingError("no common hashtable");
        }

        if (answerHash.Contains("gameeventratings"))
        {
            answerHash = answerHash["gameeventratings"] as System.Collections.Hashtable;
        }
        else
        {
            return AnswerParsingError("no ratings section");
        }

        // The list arrives as a string, so it is decoded a second time.
        System.Collections.ArrayList ratingList = JSON.JsonDecode(answerHash["ratingList"].ToString()) as System.Collections.ArrayList;
        if (ratingList == null || ratingList.Count == 0)
        {
            return null;
        }

        List<RatingInfo> ratings = new List<RatingInfo>(ratingList.Count + 1);

        for (int i = 0; i < ratingList.Count; i++)
        {
            System.Collections.Hashtable curPlayer = ratingList[i] as System.Collections.Hashtable;
            RatingInfo ratingInfo = NewRatingInfo(curPlayer);
            ratings.Add(ratingInfo);
        }

        return ratings;
    }

    /// <summary>
    /// Missing keys take defaults, such as score 0 and position -1. Score comes from "progress" and
    /// the level from "islandId".
    /// </summary>
    private RatingInfo NewRatingInfo(System.Collections.Hashtable newPlayer, bool isMine = false)
    {
        if (newPlayer == null)
        {
            return null;
        }
        string playerName = newPlayer.TryGet("playerName", "John Doe");
        int score = newPlayer.TryGet("progress", 0);

        string avatar = newPlayer.TryGet("avatar", "0");
        int position = newPlayer.TryGet("position", -1);
        int tournlvl = newPlayer.TryGet("islandId", 0);
        string loginName = newPlayer.TryGet("loginName", string.Empty);
        int shield = newPlayer.TryGet("shield", 0);
        bool killer = newPlayer.TryGet("gzdKiller", false);
        bool princess = newPlayer.TryGet("isPrincessFreed", false);

        return new RatingInfo(playerName, position, avatar, score, tournlvl, shield, loginName, isMine, killer, princess);
    }

    private void UpdateMyRating(List<RatingInfo> ratings)
    {
        for (int i = 0; i < ratings.Count; i++)
        {
            // Only the first matching entry gets SpecialEventManager's current progress.
            if (ratings[i].LoginName == PlayerData.loginId)
            {
                ratings[i].Score = SpecialEventManager.Instance.Progress;
                break;
            }
        }
    }

    private List<RatingInfo> AnswerParsingError(string errorMessage = "common")
    {
        // Returns null so that ReadRatings can pass it straight back as "no data".
        ILogger.Instance.Send("SpecialEventRating server answer parsing error: " + errorMessage, ErrorLevel.warning);
        return null;
    }

    ~SpecialEventRatingManager()
    {
        ILogger.Instance.Send("~SpecialEventRatingManager");
    }

}

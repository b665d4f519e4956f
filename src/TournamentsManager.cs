/*
 * Fetches two tournament rating lists, Total and Now, from the rating server and keeps the parsed
 * entries per type for UI code. Requests start on the GameEnter event or RefreshData and run as
 * two coroutines against config.RatingServerUrl, so SetConfig must be called first. Each answer is
 * decoded by ReadRatings, numbered by MakeOwnPositions and stored by TournamentsReceived, which
 * then dispatches TournamentReceivedFromServer. Only one instance is active; duplicates disable
 * themselves in Awake.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;

internal class TournamentsManager : MonoBehaviour
{
    /// <summary>
    /// Callback signature used by Request; ratings is null when the answer held no usable entries.
    /// </summary>
    public delegate void TournamentsRequestEvent(List<TournamentsInfo> ratings, TournamentsRatingType ratingType);
    /// <summary>
    /// Top entries kept for the Total list; the player's own entry may be added as one more.
    /// </summary>
    private const int TOTAL_COUNT = 25;
    private Dictionary<TournamentsRatingType, List<TournamentsInfo>> totalRatings = new Dictionary<TournamentsRatingType, List<TournamentsInfo>>();
    private List<TournamentsInfo> ratings = new List<TournamentsInfo>();
    private static AppConfig config;

    public static TournamentsManager Instance { get; private set; }
    
    private void Awake() 
    {
        // Being disabled before Start, a duplicate never subscribes, and because OnDestroy checks
        // Instance it never clears the first one's state.
        if (Instance != null)
        {
            ILogger.Instance.Send("There is more than one tournaments manager. Disabled.", ErrorLevel.warning);
            enabled = false;
            return;
        }
        Instance = this;
    }
    
    void Start()
    {
        Events.EventDispatcher.Subscribe(Events.EventId.GameEnter, OnGameEnter);
    }

    void OnDestroy()
    {
        // Only the registered instance unsubscribes and clears the shared static config.
        if (Instance != this)
        {
            return;
        }
        Instance = null;
        Events.EventDispatcher.Unsubscribe(Events.EventId.GameEnter, OnGameEnter);
        config = null;
    }
    
    public static void SetConfig(AppConfig cfg)
    {
        config = cfg;
    }

    ~TournamentsManager()
    {
        ILogger.Instance.Send("~RatingManager");
    }

    public enum TournamentsRatingType
    {
        Total, 
        Now = 1
    }

    public List<TournamentsInfo> GetRatings(TournamentsRatingType ratingType)
    {
        if (!totalRatings.ContainsKey(ratingType))
        {
            return new List<TournamentsInfo>();
        }
        // Positions are recomputed on every read, which re-sorts the stored list in place.
        MakeOwnPositions(totalRatings[ratingType], ratingType);
        return totalRatings[ratingType];
    }

    private void TournamentsReceived(List<TournamentsInfo> ratings, TournamentsRatingType ratingType)
    {
        // A failed parse removes the stored list for that type instead of keeping stale data.
        if (ratings == null)
        {
            totalRatings.Remove(ratingType);
            return;
        }
        MakeOwnPositions(ratings, ratingType);
        totalRatings[ratingType] = ratings;
        Events.EventDispatcher.Send(Events.EventId.TournamentReceivedFromServer, ratingType);
    }

    public static void CheckForNull(string checkName, params object[] objects)
    {
        // Logs the label, then one line per argument with its index and "NULL" for null entries.
        Debug.Log(String.Format("Check '{0}:'", checkName));
        for (int i = 0; i < objects.Length; i++)
        {
            Debug.Log(String.Format("{0}) {1}", i, ObjIsNull(objects[i])));
        }
    }

    public void RefreshData()
    {
        StartRequests(PlayerData.loginId, TournamentsReceived);
    }

    private void MakeOwnPositions(List<TournamentsInfo> ratings, TournamentsRatingType ratingType)
    {
        // Sorting relies on TournamentsInfo's own comparison; positions are then 1-based list
        // indexes.
        ratings.Sort();
        for (int i = 0; i < ratings.Count; i++)
        {
            // In the Total list the player's own entry can fall after the 25 top entries; landing
            // exactly at index 25 marks it -1 instead of 26. Example: 25 others sorted ahead of
            // the player put the player at index 25, so Position becomes -1.
            if (ratings[i].LoginName == PlayerData.loginId && ratingType == TournamentsRatingType.Total && i == TOTAL_COUNT)
            {
                ratings[i].Position = -1;
                continue;
            }
            ratings[i].Position = i + 1;
        }
    }

    private static String ObjIsNull(object obj)
    {
        return obj == null ? "NULL" : obj.ToString();
    }

    private void StartRequests(string loginId, TournamentsRequestEvent requestDoneEventHandler)
    {
        // Both requests run at once against the same URL, told apart only by the command header;
        // each finished request overwrites the shared ratings field.
        StartCoroutine(Request(TournamentsRatingType.Total, config.RatingServerUrl, requestDoneEventHandler));
        StartCoroutine(Request(TournamentsRatingType.Now, config.RatingServerUrl, requestDoneEventHandler));
    }

    public void StopRequest()
    {
        // Stopping the coroutines also drops any pending callback, so nothing is stored for
        // unfinished requests.
        StopAllCoroutines();
    }

    private void CleanRatings(List<TournamentsInfo> ratings, string loginToClear)
    {
        int i;
        for (i = 0; i < ratings.Count; i++)
        {
            if (ratings[i].LoginName == loginToClear)
            {
                break;
            }
        }
        if (i < ratings.Count)
        {
            ratings.RemoveAt(i);
        }
    }

    private void OnGameEnter(Events.EventInfo ei)
    {
        string loginName = ei.GetParameter(0) as string;
        StartRequests(loginName, TournamentsReceived);
    }

    private IEnumerator Request(TournamentsRatingType ratingType, string url, TournamentsRequestEvent doneEventHandler)
    {
        WWWForm form = new WWWForm();
        Dictionary<string, string> headers = new Dictionary<string, string>();
        // ?? binds looser than +, so the login prefix is appended only in the fallback: a null
        // loginId sends the device id plus prefix, otherwise loginId is sent alone.
        form.AddField("loginname", PlayerData.loginId ?? PlayerData.DeviceUniqueId() + config.LoginPrefix);

        if (ratingType == TournamentsRatingType.Total)
        {
            headers.Add("command", "totaltournamentlist");
        }
        else
        {
            headers.Add("command", "nowtournamentlist");
        }
        var www = new WWW(url, form.data, headers);
        // Waits for the WWW request to finish before error or text is read.
        yield return www;

        // errors
        if (!String.IsNullOrEmpty(www.error))
        {
            ILogger.Instance.Send("Cannot get ratings from server. Error: " + www.error, ErrorLevel.warning);
            yield break;
        }

        // parse answer
        ArrayList answer = JSON.JsonDecode(www.text) as ArrayList;
        if (answer == null)
        {
            ILogger.Instance.Send(String.Format("RatingRequester: Cannot parse server answer: {0}", www.text), ErrorLevel.warning);
            yield break;
        }
        // The handler gets the type this request asked for, while ReadRatings picks its own type
        // from the section name in the answer.
        ratings = ReadRatings(answer);

        if (doneEventHandler != null)
        {
            doneEventHandler(ratings, ratingType);
        }
    }

    /// <summary>
    /// Reading ratings from json.
    /// </summary>
    /// <param name="data"> ArrayList whose first element is a Hashtable with a "totaltournamentlist" or "nowtournamentlist" section. 
    /// Example: [{ "totaltournamentlist" : { "ratingList" : "[ {}, {} ]", "my" : {} } }] </param>
    private List<TournamentsInfo> ReadRatings(ArrayList data)
    {
        // null covers both an empty answer and parse errors, and TournamentsReceived treats it as
        // no data.
        if (data == null || data.Count == 0)
        {
            return null;
        }
        Hashtable answer = data[0] as Hashtable;
        if (answer == null)
        {
            return AnswerParsingError("no common hashtable");
        }

        TournamentsRatingType curType = TournamentsRatingType.Total;
        if (answer.Contains("totaltournamentlist"))
        {
            answer = answer["totaltournamentlist"] as Hashtable;
        }
        else if (answer.Contains("nowtournamentlist"))
        {
            answer = answer["nowtournamentlist"] as Hashtable;
            curType = TournamentsRatingType.Now;
        }
        else
        {
            return AnswerParsingError("no ratings section");
        }

        // ratingList holds a JSON string, so it is decoded a second time into the player array.
        ArrayList ratings = JSON.JsonDecode(answer["ratingList"].ToString()) as ArrayList;
        if (ratings == null || ratings.Count == 0)
        {
            return null;
        }
        List<TournamentsInfo> receivedRatings = new List<TournamentsInfo>();
        if (curType == TournamentsRatingType.Total)
        {
            // Only the first 25 players are kept; with 40 received, entries 25 to 39 are dropped.
            if (ratings.Count > TOTAL_COUNT)
            {
                ratings.RemoveRange(TOTAL_COUNT, ratings.Count - TOTAL_COUNT);
            }
            // The player's own entry comes from the "my" section and is marked isMine; it is added
            // ahead of the list and placed later by sorting.
            TournamentsInfo my = NewRatingInfo(answer["my"] as Hashtable, curType, true);
            if (my != null)
            {
                receivedRatings.Add(my);
            }
        }

        for (int n = 0; n < ratings.Count; n++)
        {
            Hashtable player = ratings[n] as Hashtable;
            TournamentsInfo ri = NewRatingInfo(player, curType);
            // Total lists skip the player's row in the top list because the "my" entry already
            // stands for it; Now lists keep every row.
            if (curType == TournamentsRatingType.Now || ri.LoginName != PlayerData.loginId)
            {
                receivedRatings.Add(ri);
            }
        }

        return receivedRatings;
    }

    private TournamentsInfo NewRatingInfo(Hashtable newPlayer, TournamentsRatingType type = TournamentsRatingType.Total, bool isMine = false)
    {
        if (newPlayer == null)
        {
            return null;
        }

        // Each missing key falls back to the default given, such as position -1 or avatar "0".
        string name = newPlayer.TryGet("playerName", "John Doe");
        int cups = newPlayer.TryGet("points", 0);
        string photoId = newPlayer.TryGet("avatar", "0");
        int position = newPlayer.TryGet("position", -1);
        int islandId = newPlayer.TryGet("islandId", 0);
        string loginName = newPlayer.TryGet("loginName", String.Empty);
        int shield = newPlayer.TryGet("shield", 0);
        int gold = newPlayer.TryGet("gold", 0);
        int silver = newPlayer.TryGet("silver", 0);
        int copper = newPlayer.TryGet("copper", 0);
        bool gzdKiller = newPlayer.TryGet("gzdKiller", false);
        bool isPrincessFreed = newPlayer.TryGet("isPrincessFreed", false);
        int tournamentPoints = newPlayer.TryGet("tournamentPoints", 0);

        TournamentsInfo result = new TournamentsInfo(name, position, photoId, cups, islandId, shield, loginName,
                                            gold, silver, copper, tournamentPoints, isMine, gzdKiller, isPrincessFreed, type);
        return result;
    }

    private List<TournamentsInfo> AnswerParsingError(string errorMessage = "common")
    {
        ILogger.Instance.Send("Ratings server answer parsing error: " + errorMessage, ErrorLevel.warning);
        return null;
    }
}

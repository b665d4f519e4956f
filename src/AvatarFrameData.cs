/*
 * Holds one avatar frame's display data, built either from a keyed Hashtable, passing a fallback
 * value for each key, or from five explicit values. The comparer orders frames by EventSeconds,
 * largest first, with null frames placed last.
 */
using System.Collections;
using System.Collections.Generic;

public class AvatarFrameData
{
    public AvatarFrameData(Hashtable data)
    {
        // With null data every property keeps its type default, so IslandId is 0 here rather than
        // the -1 fallback used below.
        if (data == null)
            return;

        AvatarUrl = data.TryGet("avatar", "0");
        Shield = data.TryGet("shield", 0);
        Level = data.TryGet("level", 0);
        Name = data.TryGet("playername", string.Empty);
        Login = data.TryGet("loginname", string.Empty);
        Event = (NewsMessageType)data.TryGet("lastevent", 0);
        EventSeconds = data.TryGet("eventtime", 0);
        Count = data.TryGet("count", 0);
        Param = data.TryGet("param", string.Empty);
        IslandId = data.TryGet("IslandId", -1);
        IsRevenged = data.TryGet("bRevenge", false);
        IsGzdDefeated = data.TryGet("gzdKiller", false);
    }

    /// <summary>
    /// Event, EventSeconds, Count, Param, IslandId and both flags are left at their type defaults.
    /// </summary>
    public AvatarFrameData(string avatar, int shield, int level, string name, string login)
    {
        AvatarUrl = avatar;
        Shield = shield;
        Level = level;
        Name = name;
        Login = login;
    }

    public string AvatarUrl
    {
        get;
        private set;
    }

    public int Shield
    {
        get;
        private set;
    }

    public int Level
    {
        get;
        private set;
    }

    public string Name
    {
        get;
        private set;
    }

    public string Login
    {
        get;
        private set;
    }

    public NewsMessageType Event
    {
        get;
        private set;
    }

    /// <summary>
    /// Neither constructor sets FriendState; it is the only property callers can assign.
    /// </summary>
    public DragonDefenseFriendState FriendState
    {
        get;
        set;
    }

    public int EventSeconds
    {
        get;
        private set;
    }

    public int Count
    {
        get;
        private set;
    }

    public string Param
    {
        get;
        private set;
    }

    public int IslandId
    {
        get;
        private set;
    }

    public bool IsRevenged
    {
        get;
        private set;
    }

    public bool IsGzdDefeated
    {
        get;
        private set;
    }
}

class AvatarFrameDataComparer : IComparer<AvatarFrameData>
{
    public int Compare(AvatarFrameData x, AvatarFrameData y)
    {
        // A null x returns 1, so null entries sort after non-null ones.
        if (x == null)
            return 1;
        if (y == null)
            return -1;

        // For x at 10 and y at 30 this returns 20, putting y first: descending order.
        return y.EventSeconds - x.EventSeconds;
    }
}

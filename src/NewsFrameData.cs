/*
 * Holds one news entry parsed from a server Hashtable and defines the sort order for such entries.
 * The comparer puts null entries last and PvE battle invites first, then orders the rest by
 * EventSeconds with the highest value first. Each entry carries either dragon data or an avatar
 * profile, chosen by the "isdragon" field.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dragon;

class NewsFrameDataComparer : IComparer<NewsFrameData> {
    public int Compare(NewsFrameData x, NewsFrameData y) {
        // A null x sorts after y, and a null y sorts after x.
        if (x == null) return 1;
        if (y == null) return -1;

        // An invite sorts ahead of any other type. Two invites fall through to the time
        // comparison.
        if (x.Event == NewsMessageType.InviteToPveBattle || y.Event == NewsMessageType.InviteToPveBattle) {
            if (x.Event != y.Event)
                return x.Event == NewsMessageType.InviteToPveBattle ? -1 : 1;
        }

        // Descending order. Example: x=50 and y=100 give 50, so x sorts after y.
        return y.EventSeconds - x.EventSeconds;
    }
}

 class NewsFrameData {
    
    public NewsFrameData(Hashtable data)
    {
        // With null data every property keeps its default, so Event is 0 and IslandId is 0, not
        // -1.
        if(data == null) return;
       
        Event = (NewsMessageType)data.TryGet("lastevent", 0);
        EventSeconds = data.TryGet("eventtime", 0);
        // Time.time at construction, in seconds since the game started.
        InitTime = Time.time;
        Count = data.TryGet("count", 0);
        Param = data.TryGet("param", string.Empty);
        IslandId = data.TryGet("IslandId", -1);

        IsDragon = data.TryGet("isdragon", false);
        // The "revenged" field is an int, and only the value 1 counts as revenged.
        isRevenged = data.TryGet("revenged", 0) == 1;

        // Only one of Dragon and Avatar is filled, and it stays null when its nested table is
        // missing or is not a Hashtable.
        if (IsDragon)
        {
            Hashtable dragonTable = data["dragon"] as Hashtable;
            if(dragonTable != null)
            {
                Dragon = new DragonsFrameItemData(global::Dragon.DragonData.Read(dragonTable), -1);
            }
        }
        else
        {
            Hashtable profile = data["profile"] as Hashtable;
            if(profile != null)
            {
                Avatar = new AvatarFrameData(profile);
            }
        }
    }

    public AvatarFrameData Avatar { get; private set; }
    public DragonsFrameItemData Dragon { get; private set; }
    public int EventSeconds { get; private set; }
    public float InitTime { get; private set; }
    public string Param { get; private set; }
    public NewsMessageType Event { get; private set; }
    public bool isRevenged { get; private set; }
    public int Count { get; private set; }
    public int IslandId { get; private set; }
    public bool IsDragon { get; private set; }
}

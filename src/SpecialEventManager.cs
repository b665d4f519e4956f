/*
 * Keeps the client's view of one special event, updated by two server commands whose handlers are
 * registered on construction. specialEventInfo replaces the name, id, remaining time, active flag
 * and, when present, the rewards. specialEventProgress replaces only the progress value. Dispose
 * unregisters both handlers and restores the initial values, so updates stop only once it is
 * called.
 */
using System.Collections;


public class SpecialEventManager
{
    public static SpecialEventManager Instance;

    public bool IsEventActive;
    public int Progress;

    public string EventName = string.Empty;
    public int EventId = -1;
    public int EventTime = -1;

    public ArrayList RewardList = new ArrayList();

    public SpecialEventManager()
    {
        Initialize();
    }

    private void Initialize()
    {
        ClientTransportManager.Instance.Transport.AddCallback("specialEventInfo", OnSpecialEventInfo);
        ClientTransportManager.Instance.Transport.AddCallback("specialEventProgress", OnSpecialEventProgress);
    }

    private void OnSpecialEventInfo(Command cmd)
    {
        if (cmd != null && string.IsNullOrEmpty(cmd.Json) == false)
        {
            Hashtable data = cmd.Body as Hashtable;
            if (data != null)
            {
                EventName = data.TryGet("name", string.Empty);
                EventId = data.TryGet("id", -1);
                EventTime = data.TryGet("leftTime", -1);
                IsEventActive = data.TryGet("isActive", false);
                // An inactive event resets progress to 0; an active one keeps the last value from
                // specialEventProgress.
                if (IsEventActive == false)
                    Progress = 0;

                // Rewards arrive as a JSON string inside the body and are decoded separately; when
                // the key is absent, the previous list is kept.
                if (data.Contains("rewards"))
                {
                    string rewardsStr = data.TryGet("rewards", string.Empty);
                    RewardList = JSON.JsonDecode(rewardsStr) as ArrayList;
                }
            }
        }
    }

    private void OnSpecialEventProgress(Command cmd)
    {
        if (cmd != null && string.IsNullOrEmpty(cmd.Json) == false)
        {
            Hashtable data = cmd.Body as Hashtable;
            if (data != null)
                Progress = data.TryGet("value", 0);
        }
    }

    public void Dispose()
    {
        ClientTransportManager.Instance.Transport.RemoveCallback("specialEventInfo", OnSpecialEventInfo);
        ClientTransportManager.Instance.Transport.RemoveCallback("specialEventProgress", OnSpecialEventProgress);

        EventName = string.Empty;
        EventId = -1;
        EventTime = -1;
        IsEventActive = false;
        Progress = 0;
        RewardList = new ArrayList();
    }
}

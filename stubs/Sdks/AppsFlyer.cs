// Stand-in for the AppsFlyer SDK: everything it is sent is written to the log.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("AppsFlyer: event " + eventName + " {" + (eventValues != null ? string.Join(", ", eventValues) : "") + "}");
    }

    public static void setCustomerUserID(string id)
    {
        Debug.Log("AppsFlyer: customer user id " + id);
    }
}

// Stand-in for the Supersonic (ironSource) SDK: the offer wall initializes, opens, credits and closes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SupersonicError
{
    readonly int code;
    readonly string description;

    public override string ToString()
    {
        return code + " : " + description;
    }
}

public static class SupersonicEvents
{
    public static event Action onOfferwallInitSuccessEvent;
    public static event Action<SupersonicError> onOfferwallInitFailEvent;
    public static event Action onOfferwallOpenedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action onOfferwallClosedEvent;
    public static event Action<SupersonicError> onOfferwallShowFailEvent;
    public static event Action<SupersonicError> onGetOfferwallCreditsFailEvent;

    internal static void OfferwallInitSuccess()
    {
        if (onOfferwallInitSuccessEvent != null)
        {
            onOfferwallInitSuccessEvent();
        }
    }

    // The user opens the wall, earns one credit and closes it.
    internal static void OfferwallShown(int totalCredits)
    {
        if (onOfferwallOpenedEvent != null)
        {
            onOfferwallOpenedEvent();
        }
        if (onOfferwallAdCreditedEvent != null)
        {
            Dictionary<string, object> credits = new Dictionary<string, object>
            {
                { "credits", 1 },
                { "totalCredits", totalCredits },
                { "totalCreditsFlag", false }
            };
            onOfferwallAdCreditedEvent(credits);
        }
        if (onOfferwallClosedEvent != null)
        {
            onOfferwallClosedEvent();
        }
    }
}

public class Supersonic
{
    static readonly Supersonic agent = new Supersonic();
    int totalCredits;

    public static Supersonic Agent
    {
        get { return agent; }
    }

    public void start()
    {
        Debug.Log("Supersonic: start");
    }

    public void initOfferwall(string appKey, string userId)
    {
        Debug.Log("Supersonic: init offerwall, user " + userId);
        NativeBridge.Post(SupersonicEvents.OfferwallInitSuccess);
    }

    public void showOfferwall()
    {
        Debug.Log("Supersonic: show offerwall");
        totalCredits++;
        int total = totalCredits;
        NativeBridge.Post(() => SupersonicEvents.OfferwallShown(total));
    }

    public void onPause()
    {
        Debug.Log("Supersonic: pause");
    }

    public void onResume()
    {
        Debug.Log("Supersonic: resume");
    }
}

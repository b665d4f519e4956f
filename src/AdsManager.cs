/*
 * Keeps one manager per ad network and fans engine calls out to them; the constructor builds one
 * for each of the seven AdsManagerType values. Start, Update, focus changes and Dispose reach
 * every network. Availability checks, precaching and shows go only to the network the caller
 * names. Shows are wrapped so each result is logged, handed to the caller and then raised on
 * OnAds.
 */
using System;
using System.Collections.Generic;
using Ads;

/// <summary>
/// Holds one ads manager per network and hands each request to the network the caller names.
/// </summary>
internal class AdsManager : IGameManager
{
    private readonly Dictionary<AdsManagerType, IAdsManager> managers = new Dictionary<AdsManagerType, IAdsManager>();

    /// <summary>
    /// Raised with the result of every video or offer wall shown, after the caller's callback.
    /// </summary>
    public event Action<AdsShowResult> OnAds;

    public AdsManager(ILogger logger) : base(logger)
    {
        managers[AdsManagerType.Appodeal] = new AppodealAdsManager(logger);
        managers[AdsManagerType.Fyber] = new FyberAdsManager(logger);
        managers[AdsManagerType.TapJoy] = new TapJoyAdsManager(logger);
        managers[AdsManagerType.IronSource] = new IronSourceAdsManager(logger);
        managers[AdsManagerType.NativeX] = new NativeXAdsManager(logger);
        managers[AdsManagerType.LeadBolt] = new LeadBoltAdsManager(logger);
        managers[AdsManagerType.SuperRewards] = new SuperRewardsAdsManager(logger);
    }

    /// <summary>
    /// As the engine does for a component: OnEnable first, then Start.
    /// </summary>
    public override void Start()
    {
        // Each manager is enabled before it starts; Appodeal registers its SDK listener in
        // OnEnable.
        foreach (IAdsManager manager in managers.Values)
        {
            manager.OnEnable();
            manager.Start();
        }
    }

    public override void Update()
    {
        foreach (IAdsManager manager in managers.Values)
        {
            manager.Update();
        }
    }

    public override void OnFocus(bool focus)
    {
        foreach (IAdsManager manager in managers.Values)
        {
            // Gaining focus resumes every network, and losing it pauses every one.
            if (focus)
            {
                manager.OnResume();
            }
            else
            {
                manager.OnPause();
            }
        }
    }

    public override void Dispose()
    {
        foreach (IAdsManager manager in managers.Values)
        {
            manager.OnDisable();
        }
    }

    public IAdsManager GetAdsManger(AdsManagerType type)
    {
        // The dictionary indexer throws KeyNotFoundException for a cast number that matches none
        // of the registered types.
        return managers[type];
    }

    public bool IsAdAvailable(AdsManagerType type)
    {
        return managers[type].IsAdAvailable();
    }

    public bool IsOfferWallAvailable(AdsManagerType type)
    {
        return managers[type].IsOfferWallAvailable();
    }

    /// <summary>
    /// True while any network is showing an ad.
    /// </summary>
    public bool IsAdsActive()
    {
        // Stops at the first network found showing, so the dictionary's order makes no difference
        // to the answer.
        foreach (IAdsManager manager in managers.Values)
        {
            if (manager.IsAdsActive)
            {
                return true;
            }
        }
        return false;
    }

    public void PrecacheVideoAd(Action<bool> callback, AdsManagerType type)
    {
        managers[type].PrecacheVideoAd(callback);
    }

    public void PrecacheOfferWall(Action<bool> callback, AdsManagerType type)
    {
        managers[type].PrecacheOfferWall(callback);
    }

    public void ShowVideo(Action<AdsShowResult> callback, AdsManagerType type)
    {
        // The lambda captures this caller's callback, so each show keeps its own callback even
        // when shows on different networks overlap.
        managers[type].ShowVideo(result => OnShowResult(callback, result));
    }

    public void ShowOfferWall(Action<AdsShowResult> callback, AdsManagerType type)
    {
        managers[type].ShowOfferWall(result => OnShowResult(callback, result));
    }

    private void OnShowResult(Action<AdsShowResult> callback, AdsShowResult result)
    {
        Logger.Send("AdsManager :: show result " + result);
        // A null callback is allowed, and OnAds is raised either way.
        if (callback != null)
        {
            callback(result);
        }
        if (OnAds != null)
        {
            OnAds(result);
        }
    }
}

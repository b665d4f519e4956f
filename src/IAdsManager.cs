/*
 * Base for the ad-network managers. It holds the logger, the pending show callback and the enabled
 * and active flags. Its virtual members do nothing or report nothing available until a subclass
 * overrides them.
 */
using System;
using UnityEngine;

class IAdsManager
{
    protected Action<AdsShowResult> completeAdsCallback;
    protected readonly ILogger logger;

    public IAdsManager(ILogger logger)
    {
        this.logger = logger;
    }

    public bool IsEnabled { get; protected set; }

    /// <summary>
    /// True while an ad is on screen. The showing subclasses ignore new show requests until their
    /// result handler sets it back to false.
    /// </summary>
    public bool IsAdsActive { get; protected set; }


    #region PUBLIC

    public virtual void ShowVideo(Action<AdsShowResult> callback)
    {
        
    }

    public virtual void ShowOfferWall(Action<AdsShowResult> callback)
    {

    }

    public virtual void PrecacheVideoAd(Action<bool> callback)
    {
        
    }

    public virtual void PrecacheOfferWall(Action<bool> callback)
    {
        
    }

    public virtual bool IsAdAvailable()
    {
        return false;
    }

    public virtual bool IsOfferWallAvailable()
    {
        return false;
    }



    #endregion


    #region INIT

    public virtual void Start()
    {

    }

    public virtual void OnEnable()
    {

    }

    public virtual void OnDisable()
    {

    }

    public virtual void OnPause()
    {

    }

    public virtual void OnResume()
    {

    }

    public virtual void Update()
    {
            
    }

    #endregion
}

/*
 * Shows rewarded videos through the Appodeal SDK and turns its listener calls into one-shot
 * callbacks. PrecacheVideoAd stores the caller's callback and initialises the SDK on the first
 * call only. The SDK's load and load-failure notifications then reach that callback through
 * OnPrecached. ShowVideo stores the result callback, which OnAdResult calls when the video closes
 * or when the SDK refuses to show it. OnEnable has to run first so the SDK reports to this object.
 */
using System;
using AppodealAds.Unity.Api;

namespace Ads
{
    /// <summary>
    /// Rewarded videos through Appodeal. The SDK loads the next video by itself once it is
    /// initialised, and reports whether a shown video was watched to the end.
    /// </summary>
    class AppodealAdsManager : IAdsManager, IRewardedVideoAdListener
    {
        Action<bool> precacheCallback;

        public AppodealAdsManager(ILogger logger) : base(logger) { }

        public override void ShowVideo(Action<AdsShowResult> callback)
        {
            completeAdsCallback = callback;
            // Active only when the SDK accepted the show. A refusal is reported as Failed straight
            // away, so the caller still gets a result.
            IsAdsActive = Appodeal.show(Appodeal.REWARDED_VIDEO);
            if (!IsAdsActive)
            {
                OnAdResult(AdsShowResult.Failed);
            }
        }

        public override void PrecacheVideoAd(Action<bool> callback)
        {
            // A newer request replaces an older callback, so only the last caller hears of the
            // next load.
            precacheCallback = callback;
            if (!IsEnabled)
            {
                Appodeal.initialize("APPODEAL_APP_KEY", Appodeal.REWARDED_VIDEO);
                IsEnabled = true;
            }
        }

        public override bool IsAdAvailable()
        {
            return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO);
        }

        public override void OnEnable()
        {
            Appodeal.setRewardedVideoCallbacks(this);
            IsAdsActive = false;
        }

        public void onRewardedVideoLoaded()
        {
            OnPrecached(true);
        }

        public void onRewardedVideoFailedToLoad()
        {
            OnPrecached(false);
        }

        public void onRewardedVideoClosed(bool finished)
        {
            // A video watched to the end gives DisplayEnded, and one closed early gives Skipped.
            OnAdResult(finished ? AdsShowResult.DisplayEnded : AdsShowResult.Skipped);
        }

        void OnPrecached(bool loaded)
        {
            if (precacheCallback != null)
            {
                precacheCallback(loaded);
            }

            // Cleared so that a later load notification, with no new request, reaches nobody.
            precacheCallback = null;
        }

        void OnAdResult(AdsShowResult result)
        {
            IsAdsActive = false;

            if (completeAdsCallback != null)
            {
                completeAdsCallback(result);
            }

            completeAdsCallback = null;
        }
    }
}

/*
 * Drives the Fyber SDK for rewarded videos and the offer wall, and caches at most one fetched ad
 * of each kind. A show starts the cached ad if there is one, or else sends a request. When the ad
 * arrives through the Fyber events, OnAdAvailable replays the pending show, so the show becomes
 * fetch-then-show. Failures and finishes end in OnAdResult, which clears the active flag and
 * answers the pending callback once. After a rewarded video, it also requests the next one.
 */
using System;
using FyberPlugin;

namespace Ads
{
    internal class FyberAdsManager : IAdsManager, RequestCallback, Callback
    {
        /// <summary>
        /// Format of the last request. OnRequestError needs it because a request error carries no
        /// format. OnAdResult resets it to UNDEFINED.
        /// </summary>
        AdFormat requestedFormat = AdFormat.UNDEFINED;

        /// <summary>
        /// Fetched ads waiting to be started. Null means none is cached, which is what the
        /// availability checks test.
        /// </summary>
        Ad rewardedVideoAd;
        Ad offerWallAd;

        public FyberAdsManager(ILogger logger) : base(logger)
        {
        }

        #region PUBLIC

        public override void ShowVideo(Action<AdsShowResult> callback)
        {
            completeAdsCallback = callback;

            if (IsAdsActive)
                return;

            if (rewardedVideoAd != null)
            {
                rewardedVideoAd.Start();
                // The ad is dropped right after it starts, so it is never started twice. A new one
                // has to be fetched for the next show.
                rewardedVideoAd = null;
                IsAdsActive = true;
            }
            else
            {
                IsAdsActive = false;
                // No cached video: the request carries no callback. The pending show is then
                // completed by OnAdAvailable, or failed by the not-available and error handlers.
                RequestRewardedVideo();
            }
        }

        public override void ShowOfferWall(Action<AdsShowResult> callback)
        {
            completeAdsCallback = callback;
            if (IsAdsActive)
                return;

            if (offerWallAd != null)
            {
                // Unlike the video path, the reference is kept here. It is cleared only by
                // OnAdStarted, once the SDK reports the offer wall has started.
                offerWallAd.Start();
                IsAdsActive = true;
            }
            else
            {
                IsAdsActive = false;
                RequestOfferWall();
            }
        }

        public override void PrecacheVideoAd(Action<bool> callback)
        {
            RequestRewardedVideo(callback);
        }

        public override void PrecacheOfferWall(Action<bool> callback)
        {
            RequestOfferWall(callback);
        }

        public override bool IsAdAvailable()
        {
            return rewardedVideoAd != null;
        }

        public override bool IsOfferWallAvailable()
        {
            return offerWallAd != null;
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Single exit for show outcomes. It clears the active flag, passes the result to the
        /// pending callback, then drops the callback so it runs at most once per show.
        /// </summary>
        void OnAdResult(AdsShowResult result, AdFormat format)
        {
            IsAdsActive = false;

            if (completeAdsCallback != null)
            {
                completeAdsCallback(result);

                switch (format)
                {
                    case AdFormat.REWARDED_VIDEO:
                        // After a rewarded video result, a new video is requested so one is cached
                        // for the next show. This happens only when a callback was pending.
                        RequestRewardedVideo();
                        break;
                }
            }

            completeAdsCallback = null;

            requestedFormat = AdFormat.UNDEFINED;
        }

        void RequestRewardedVideo(Action<bool> callback = null)
        {
            FyberPlugin.CacheManager.StartPrecaching();

            RequestCallback baseCallback = null;

            if (callback != null)
            {
                // The wrapper gets this manager as its base. So the manager's own OnAdAvailable,
                // OnAdNotAvailable or OnRequestError still runs, caching the ad, before the bool
                // callback is told.
                baseCallback = new CustomRequestCallback(callback, this);
            }

            RewardedVideoRequester rewardedVideoRequester =
                RewardedVideoRequester.Create();

            if (baseCallback != null)
            {
                rewardedVideoRequester.WithCallback(baseCallback);
            }

            rewardedVideoRequester.Request();

            requestedFormat = AdFormat.REWARDED_VIDEO;
        }

        void RequestOfferWall(Action<bool> callback = null)
        {
            RequestCallback baseCallback = null;
            
            if (callback != null)
            {
                baseCallback = new CustomRequestCallback(callback, this);
            }

            OfferWallRequester request = OfferWallRequester.Create()
                .AddParameter("pub0", PlayerData.loginId)
                .AddParameter("pub1", "treasure_master_dragon_world");

            if (baseCallback != null)
            {
                request.WithCallback(baseCallback);
            }

            request.Request();

            requestedFormat = AdFormat.OFFER_WALL;
        }

        #region Subscription

        void OnSubscribe()
        {
            FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
            FyberCallback.AdAvailable += OnAdAvailable;
            FyberCallback.AdNotAvailable += OnAdNotAvailable;
            FyberCallback.RequestFail += OnRequestError;
            FyberCallback.AdStarted += OnAdStarted;
            FyberCallback.AdFinished += OnAdFinished;
        }

        void OnUnsubscribe()
        {
            FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
            FyberCallback.AdAvailable -= OnAdAvailable;
            FyberCallback.AdNotAvailable -= OnAdNotAvailable;
            FyberCallback.RequestFail -= OnRequestError;
            FyberCallback.AdStarted -= OnAdStarted;
            FyberCallback.AdFinished -= OnAdFinished;
        }

        #endregion

        #endregion

        #region INIT

        public override void Start()
        {
            string appId = "FYBER_APP_ID";
            string securityToken = "FYBER_SECURITY_TOKEN";

            // Starts the SDK with the app id and security token. The returned settings then turn
            // off the SDK's own notices to the user on reward and on completion.
            FyberPlugin.Settings settings = FyberPlugin.Fyber.With(appId)
                .WithSecurityToken(securityToken)
                .Start();

            settings.NotifyUserOnReward(false);
            settings.NotifyUserOnCompletion(false);

            IsEnabled = true;
        }

        public override void OnEnable()
        {
            // Handlers are attached here and detached in OnDisable. The active flag is cleared
            // both ways, so a show cut off by disabling does not block later shows.
            OnSubscribe();

            IsAdsActive = false;
        }

        public override void OnDisable()
        {
            OnUnsubscribe();

            IsAdsActive = false;
        }

        public override void OnPause()
        {
        }

        public override void OnResume()
        {
        }

        public override void Update()
        {
        }

        #endregion

        #region EVENTS
        private void OnNativeExceptionReceivedFromSDK(string message)
        {
            logger.Send("FyberAdsManager native exception: " + message, ErrorLevel.error);
        }

        public void OnAdAvailable(Ad ad)
        {
            logger.Send("FyberAdsManager, OnAdAvailable: " + ad.AdFormat.ToString("g") + ", PlacementId = " + ad.PlacementId);

            switch (ad.AdFormat)
            {
                case AdFormat.REWARDED_VIDEO:
                    // Caches the ad. If a show is waiting on this fetch, it replays that show with
                    // the same callback, which now finds the ad and starts it.
                    rewardedVideoAd = ad;

                    if (completeAdsCallback != null)
                    {
                        ShowVideo(completeAdsCallback);
                    }

                    break;
                case AdFormat.OFFER_WALL:
                    offerWallAd = ad;

                    if (completeAdsCallback != null)
                    {
                        ShowOfferWall(completeAdsCallback);
                    }

                    break;
            }
        }

        public void OnAdNotAvailable(AdFormat adFormat)
        {
            logger.Send("FyberAdsManager, OnAdNotAvailable: " + adFormat.ToString("g"), ErrorLevel.warning);

            switch (adFormat)
            {
                case AdFormat.REWARDED_VIDEO:
                    rewardedVideoAd = null;
                    break;
                case AdFormat.OFFER_WALL:
                    offerWallAd = null;
                    break;
            }

            // While an ad is playing, a not-available report only clears the cache. Otherwise the
            // pending show, if any, ends as Failed.
            if (!IsAdsActive)
                OnAdResult(AdsShowResult.Failed, adFormat);
        }

        public void OnRequestError(RequestError error)
        {
            logger.Send("FyberAdsManager, OnRequestError: " + error.Description, ErrorLevel.error);
            if (!IsAdsActive)
                OnAdResult(AdsShowResult.Failed, requestedFormat);
        }

        private void OnAdStarted(Ad ad)
        {
            logger.Send("FyberAdsManager, OnAdStarted: " + ad.AdFormat.ToString("g") + ", PlacementId = " + ad.PlacementId);
            // Clears the cached ad of the started format, so the availability checks report false
            // while it plays.
            switch (ad.AdFormat)
            {
                case AdFormat.REWARDED_VIDEO:
                    rewardedVideoAd = null;
                    break;
                case AdFormat.OFFER_WALL:
                    offerWallAd = null;
                    break;
            }
        }

        private void OnAdFinished(AdResult result)
        {
            logger.Send("FyberAdsManager, OnAdFinished: " + result.Status + ", message: " + result.Message);

            // OK maps to Finished and any other status to Skipped. But OK with the message
            // CLOSE_ABORTED or ERROR becomes Failed, while OK with an empty message stays
            // Finished.
            AdsShowResult showResult = result.Status == AdStatus.OK 
                ? AdsShowResult.Finished 
                : AdsShowResult.Skipped;

            if (showResult == AdsShowResult.Finished)
            {
                if (!string.IsNullOrEmpty(result.Message))
                {
                    if (result.Message == "CLOSE_ABORTED" || result.Message == "ERROR")
                        showResult = AdsShowResult.Failed;
                }
            }

            switch (result.AdFormat)
            {
                case AdFormat.OFFER_WALL:
                case AdFormat.REWARDED_VIDEO:
                    OnAdResult(showResult, result.AdFormat);
                    break;
            }
        }
        #endregion
    }
}

/*
 * Drives a Tapjoy offerwall placement and reports its progress through callbacks.
 * PrecacheOfferWall works in one of two ways. If a placement exists, it requests content on it.
 * Otherwise it first runs InitOfferWall, which subscribes to the static TJPlacement events,
 * creates the placement, sets the Tapjoy user ID and then re-enters PrecacheOfferWall. The request
 * outcome reaches the stored precache callback through the request and content-ready handlers.
 * ShowOfferWall stores a completion callback that the show and dismiss handlers resolve. OnEnable
 * subscribes to the Tapjoy connect events, and OnDisable removes those and the placement
 * subscriptions.
 */
using System;
using TapjoyUnity;
using UnityEngine;

namespace Ads
{
    class TapJoyAdsManager : IAdsManager
    {
        /// <summary>
        /// Cleared when a placement is dismissed; nothing in this class sets it to true.
        /// </summary>
        bool contentIsReadyForPlacement = false;
        /// <summary>
        /// Pending result callback for the latest content request. Each PrecacheOfferWall call
        /// overwrites it, so only the most recent caller is answered. HandlePlacementRequestSuccess
        /// clears it after calling it.
        /// </summary>
        Action<bool> preCacheOfferWallCallback = null;
        TJPlacement offerwallPlacement;
        public TJPlacement directPlayPlacement;
        bool viewIsShowing;
        bool isConnected;
        /// <summary>
        /// Most recent status text written by the video and placement handlers; only some paths
        /// also log it.
        /// </summary>
        string output = string.Empty;
        /// <summary>
        /// Placement name passed to TJPlacement.CreatePlacement when the offerwall placement is
        /// first built.
        /// </summary>
        string mPlacementName = "OffersForm";
        public TapJoyAdsManager(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Connects only if the SDK is not yet connected. The logged IsConnected value is read
        /// right after the call. The outcome arrives through HandleConnectSuccess or
        /// HandleConnectFailure once OnEnable has subscribed them.
        /// </summary>
        void connect()
        {
            string sdkKey = "YOUR_TAPJOY_SDK_KEY";
            if (!Tapjoy.IsConnected)
            {
                Tapjoy.Connect(sdkKey);
            }
            logger.Send("TapJoyAdsManager connect(), Tapjoy.IsConnected? " + Tapjoy.IsConnected);
        }

        private void InitOfferWall()
        {

            // TJPlacement events are static, so these handlers receive events for every placement,
            // not only the offerwall one. OnUnsubecribeOfferWall removes the same seven handlers.
            TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
            TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
            TJPlacement.OnContentReady += HandlePlacementContentReady;
            TJPlacement.OnContentShow += HandlePlacementContentShow;
            TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
            TJPlacement.OnPurchaseRequest += HandleOnPurchaseRequest;
            TJPlacement.OnRewardRequest += HandleOnRewardRequest;

            // If creation returns null, the method stops here. The handlers stay subscribed, and
            // the stored precache callback is neither called nor cleared.
            if (offerwallPlacement == null)
            {
                offerwallPlacement = TJPlacement.CreatePlacement(mPlacementName);
                if (offerwallPlacement == null)
                {
                    return;
                }
            }
            Tapjoy.SetUserID(PlayerData.loginId);
            // Re-enters PrecacheOfferWall with the callback it stored. offerwallPlacement is now
            // non-null, so that call takes the RequestContent branch instead of coming back here.
            PrecacheOfferWall(preCacheOfferWallCallback);
            logger.Send("TapJoyAdsManager InitOfferWall(), offerwallPlacement = " + offerwallPlacement);            
        }

        private void OnUnsubecribeOfferWall()
        {
            logger.Send("TapJoyAdsManager OnUnsubecribeOfferWall");
            TJPlacement.OnRequestSuccess -= HandlePlacementRequestSuccess;
            TJPlacement.OnRequestFailure -= HandlePlacementRequestFailure;
            TJPlacement.OnContentReady -= HandlePlacementContentReady;
            TJPlacement.OnContentShow -= HandlePlacementContentShow;
            TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;
            TJPlacement.OnPurchaseRequest -= HandleOnPurchaseRequest;
            TJPlacement.OnRewardRequest -= HandleOnRewardRequest;
        }



        /// <summary>
        /// Checks availability before readiness and writes the reason to output when either check
        /// fails. The callback parameter is not called on any path.
        /// </summary>
        public override void ShowVideo(Action<AdsShowResult> callback)
        {
            logger.Send("TapJoyAdsManager ShowVideo");
            if (directPlayPlacement.IsContentAvailable())
            {

                if (directPlayPlacement.IsContentReady())
                {
                    directPlayPlacement.ShowContent();
                }
                else
                {
                    output = "Direct play video not ready to show.";
                }
            }
            else
            {
                output = "No direct play video to show.";
            }
        }

        /// <summary>
        /// The callback is stored only when content is available, and otherwise gets Failed at
        /// once. The outcome arrives through HandlePlacementContentShow (Finished) or
        /// HandlePlacementContentDismiss (Skipped).
        /// </summary>
        public override void ShowOfferWall(Action<AdsShowResult> callback)
        {
            logger.Send("TapJoyAdsManager ShowOfferWall offerwallPlacement!=null?" + (offerwallPlacement != null));
            if (offerwallPlacement != null && offerwallPlacement.IsContentAvailable())
            {
                completeAdsCallback = callback;
                offerwallPlacement.ShowContent();
            }
            else if (callback != null)
            {
                callback(AdsShowResult.Failed);
            }
        }

        /// <summary>
        /// Only logs; the callback is not called.
        /// </summary>
        public override void PrecacheVideoAd(Action<bool> callback)
        {
            logger.Send("TapJoyAdsManager PrecacheVideoAd");
        }

        /// <summary>
        /// Both branches store the callback first, so whichever handler answers the request finds
        /// it. The else branch builds the placement and comes back here through InitOfferWall.
        /// </summary>
        public override void PrecacheOfferWall(Action<bool> callback)
        {
            logger.Send("TapJoyAdsManager PrecacheOfferWall() offerwallPlacement!=null?"+(offerwallPlacement!=null));
              if (offerwallPlacement != null)
            {
                preCacheOfferWallCallback = callback;
                offerwallPlacement.RequestContent();
            }
            else
            {
                preCacheOfferWallCallback = callback;
                InitOfferWall();
            }
        }

        public override bool IsAdAvailable()
        {
            logger.Send("TapJoyAdsManager IsAdAvailable() false");
            return false;
        }

        /// <summary>
        /// Returns false while no placement exists, without creating one.
        /// </summary>
        public override bool IsOfferWallAvailable()
        {
            bool isContentAvailable = false;
            if(offerwallPlacement != null)
            {
                isContentAvailable = offerwallPlacement.IsContentAvailable();
            }
            logger.Send("TapJoyAdsManager IsOfferWallAvailable? " + isContentAvailable + "; offerwallPlacement!=null?" + (offerwallPlacement != null));
            return isContentAvailable;
        }

        public override void Start()
        {
        }

        /// <summary>
        /// Subscribes only to the connect events; placement events are added later by
        /// InitOfferWall.
        /// </summary>
        public override void OnEnable()
        {
            logger.Send("TapJoyAdsManager OnEnable()");
            IsAdsActive = false;
            Tapjoy.OnConnectSuccess += HandleConnectSuccess;
            Tapjoy.OnConnectFailure += HandleConnectFailure;

            IsEnabled = true;
        }

        /// <summary>
        /// Removes both the connect and the placement subscriptions; IsEnabled keeps its value.
        /// </summary>
        public override void OnDisable()
        {
            logger.Send("TapJoyAdsManager OnDisable()");
            IsAdsActive = false;
            Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
            Tapjoy.OnConnectFailure -= HandleConnectFailure;

            OnUnsubecribeOfferWall();
        }

        public void HandleConnectSuccess()
        {
            logger.Send("TapJoyAdsManager Handle Connect Success");
            isConnected = true;
        }

        public void HandleConnectFailure()
        {
            logger.Send("TapJoyAdsManager HandleConnectFailure", ErrorLevel.warning);
        }

        public void HandleViewWillOpen(int viewType)
        {
            logger.Send("TapJoyAdsManager HandleViewWillOpen, viewType: " + viewType);
        }

        /// <summary>
        /// viewIsShowing is true between HandleViewDidOpen and HandleViewDidClose.
        /// </summary>
        public void HandleViewDidOpen(int viewType)
        {
            logger.Send("TapJoyAdsManager HandleViewDidOpen, viewType: " + viewType);
            viewIsShowing = true;
        }

        public void HandleViewWillClose(int viewType)
        {
            logger.Send("TapJoyAdsManager C#: HandleViewWillClose, viewType: " + viewType);
        }

        public void HandleViewDidClose(int viewType)
        {
            logger.Send("TapJoyAdsManager C#: HandleViewDidClose, viewType: " + viewType);
            viewIsShowing = false;
        }


        /// <summary>
        /// Because the events are static, the placement that raised this event replaces
        /// offerwallPlacement, whatever its name. The precache callback gets the result of
        /// IsContentAvailable and is then cleared, so it fires at most once through this handler.
        /// </summary>
        public void HandlePlacementRequestSuccess(TJPlacement placement)
        {
            logger.Send("TapJoyAdsManager HandlePlacementRequestSuccess");
            offerwallPlacement = placement;

            if (offerwallPlacement.IsContentAvailable())
            {
                logger.Send("TapJoyAdsManager Content available for " + offerwallPlacement.GetName());
                if (preCacheOfferWallCallback != null)
                {
                    logger.Send("TapJoyAdsManager preCacheOfferWallCallback true");
                    preCacheOfferWallCallback(true);
                }
            }
            else
            {
                output = "No content available for " + offerwallPlacement.GetName();
                logger.Send("TapJoyAdsManager " + output);
                if (preCacheOfferWallCallback != null)
                {
                    logger.Send("TapJoyAdsManager preCacheOfferWallCallback false");
                    preCacheOfferWallCallback(false);
                }
            }

            preCacheOfferWallCallback = null;
        }

        /// <summary>
        /// Calls the precache callback with false but leaves it stored afterwards.
        /// </summary>
        public void HandlePlacementRequestFailure(TJPlacement placement, string error)
        {
            logger.Send("TapJoyAdsManager HandlePlacementRequestFailure");
            output = "Request for " + placement.GetName() + " has failed because: " + error;
            logger.Send("TapJoyAdsManager " + output);
            if (preCacheOfferWallCallback != null)
            {
                logger.Send("TapJoyAdsManager preCacheOfferWallCallback false");
                preCacheOfferWallCallback(false);
            }          
        }

        /// <summary>
        /// Reports availability to the precache callback without clearing it. If
        /// HandlePlacementRequestSuccess already ran for the same request, the callback is null
        /// here and nothing is reported.
        /// </summary>
        public void HandlePlacementContentReady(TJPlacement placement)
        {
            output = "HandlePlacementContentReady";
            logger.Send("TapJoyAdsManager " + output);
            if (placement.IsContentAvailable())
            {
                logger.Send("TapJoyAdsManager have content");
                if (preCacheOfferWallCallback != null)
                {
                    logger.Send("TapJoyAdsManager preCacheOfferWallCallback true");
                    preCacheOfferWallCallback(true);
                }               
            }
            else
            {
                logger.Send("TapJoyAdsManager no content");
                if (preCacheOfferWallCallback != null)
                {
                    logger.Send("TapJoyAdsManager preCacheOfferWallCallback false");
                    preCacheOfferWallCallback(false);
                }
            }
        }

        /// <summary>
        /// Resolves the ShowOfferWall callback as Finished as soon as content is shown, then clears
        /// it. A later dismiss therefore finds it null and does not report Skipped.
        /// </summary>
        public void HandlePlacementContentShow(TJPlacement placement)
        {
            logger.Send("TapJoyAdsManager HandlePlacementContentShow");
            if (completeAdsCallback != null)
            {
                completeAdsCallback(AdsShowResult.Finished);
                completeAdsCallback = null;
            }
        }

        /// <summary>
        /// Reports Skipped only when no show event has already consumed the callback.
        /// </summary>
        public void HandlePlacementContentDismiss(TJPlacement placement)
        {
            logger.Send("TapJoyAdsManager HandlePlacementContentDismiss");
            contentIsReadyForPlacement = false;
            output = "TJPlacement " + placement.GetName() + " has been dismissed";
            logger.Send("TapJoyAdsManager " + output);
            if (completeAdsCallback != null)
            {
                completeAdsCallback(AdsShowResult.Skipped);
                completeAdsCallback = null;
            }
        }

        /// <summary>
        /// Acknowledges the purchase request to the SDK by completing it; nothing is bought or
        /// granted here.
        /// </summary>
        private void HandleOnPurchaseRequest(TJPlacement placement, TJActionRequest request, string productId)
        {
            logger.Send("TapJoyAdsManager HandleOnPurchaseRequest");
            request.Completed();
        }

        /// <summary>
        /// Completes the reward request without granting itemId or quantity in this class.
        /// </summary>
        private void HandleOnRewardRequest(TJPlacement placement, TJActionRequest request, string itemId, int quantity)
        {
            logger.Send("TapJoyAdsManager HandleOnRewardRequest");
            request.Completed();
        }
    }
}

/*
 * Shows the Supersonic offer wall; the video methods do nothing and report no video. The offer
 * wall must be initialised for the player's login id before it can be shown. If ShowOfferWall
 * finds it uninitialised, it starts initialisation with OnLocalAutoPrecache as the callback, which
 * calls ShowOfferWall again on success or reports Failed. The init success and failure events set
 * isOfferWallInited and pass it to the stored precache callback. Closing the wall ends the show as
 * Finished and a show failure ends it as Failed, both through OnAdResult.
 */
using System;

namespace Ads
{
    internal class IronSourceAdsManager : IAdsManager
    {
        /// <summary>
        /// Set only by the init success and failure events. It is the only availability signal, so
        /// IsOfferWallAvailable returns it directly.
        /// </summary>
        bool isOfferWallInited;

        private string appKey = "IRONSOURCE_APP_KEY";

        /// <summary>
        /// Callback of the latest PrecacheOfferWall call. It is never cleared, so every later init
        /// event calls it again.
        /// </summary>
        Action<bool> precacheCallback;

        public IronSourceAdsManager(ILogger logger) : base(logger)
        {

        }

        #region PUBLIC

        public override void ShowVideo(Action<AdsShowResult> callback)
        {

        }

        public override void ShowOfferWall(Action<AdsShowResult> callback)
        {
            logger.Send("Iron ShowOfferWall");
            // Stored before the active check, so a call made while the wall is open replaces the
            // callback that will receive the close result.
            completeAdsCallback = callback;

            logger.Send("Iron ShowOfferWall IsAdsActive = " + IsAdsActive.ToString());
            if (IsAdsActive)
                return;

            logger.Send("Iron ShowOfferWall isOfferWallInited = " + isOfferWallInited.ToString());
            if (isOfferWallInited)
            {
                logger.Send("Iron ShowOfferWall Supersonic.Agent.showOfferwall");
                Supersonic.Agent.showOfferwall();
                IsAdsActive = true;
                logger.Send("Iron ShowOfferWall IsAdsActive = " + IsAdsActive.ToString());
            }
            else
            {
                IsAdsActive = false;
                logger.Send("Iron ShowOfferWall IsAdsActive = " + IsAdsActive.ToString());
                logger.Send("Iron ShowOfferWall invoke PrecacheOfferWall(OnLocalAutoPrecache)");
                // Not initialised yet: the pending callback stays stored, and the show resumes in
                // OnLocalAutoPrecache once the init event arrives.
                PrecacheOfferWall(OnLocalAutoPrecache);
            }

        }

        void OnLocalAutoPrecache(bool value)
        {
            logger.Send("Iron OnLocalAutoPrecache");
            if (!value)
            {
                OnAdResult(AdsShowResult.Failed);
                return;
            }
            // Re-enters with the stored callback. isOfferWallInited is now true, so this call
            // shows the wall instead of looping back into initialisation.
            ShowOfferWall(completeAdsCallback);
        }

        public override void PrecacheVideoAd(Action<bool> callback)
        {
            
        }

        public override void PrecacheOfferWall(Action<bool> callback)
        {
            logger.Send("Iron PrecacheOfferWall with userId = " + PlayerData.loginId);
            // Replaces any earlier precache callback, so only the latest caller hears the init
            // result.
            precacheCallback = callback;

            Supersonic.Agent.initOfferwall(appKey, PlayerData.loginId);
        }

        public override bool IsAdAvailable()
        {
            return false;
        }

        public override bool IsOfferWallAvailable()
        {
            logger.Send("Iron isOfferWallInited = " + isOfferWallInited.ToString());
            return isOfferWallInited;
        }

        #endregion

        #region PRIVATE

        void OnAdResult(AdsShowResult result)
        {
            logger.Send("Iron OnAdResult = " + result.ToString());

            // Clears the active flag, delivers the result once and drops the callback. A later
            // event with no show in progress reaches nobody.
            IsAdsActive = false;

            if (completeAdsCallback != null)
            {
                completeAdsCallback(result);
            }

            completeAdsCallback = null;
        }

        #region Subscription

        void OnSubscribe()
        {
            SupersonicEvents.onOfferwallInitSuccessEvent += OfferwallInitSuccessEvent;
            SupersonicEvents.onOfferwallInitFailEvent += OfferwallInitFailEvent;
            SupersonicEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
            SupersonicEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
            SupersonicEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
            SupersonicEvents.onOfferwallShowFailEvent += OfferwallShowFailEvent;
            SupersonicEvents.onGetOfferwallCreditsFailEvent += GetOfferwallCreditsFailEvent;
        }

        void OnUnsubscribe()
        {
            SupersonicEvents.onOfferwallInitSuccessEvent -= OfferwallInitSuccessEvent;
            SupersonicEvents.onOfferwallInitFailEvent -= OfferwallInitFailEvent;
            SupersonicEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;
            SupersonicEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
            SupersonicEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
            SupersonicEvents.onOfferwallShowFailEvent -= OfferwallShowFailEvent;
            SupersonicEvents.onGetOfferwallCreditsFailEvent -= GetOfferwallCreditsFailEvent;
        }

        #endregion

        #endregion

        #region INIT

        public override void Start()
        {
            // Only starts the agent. The offer wall is initialised later, on the first precache or
            // show.
            Supersonic.Agent.start();

            IsEnabled = true;
        }

        public override void OnEnable()
        {
            // Handlers for seven Supersonic offer wall events are attached here and removed in
            // OnDisable. The active flag is reset either way.
            OnSubscribe();

            IsAdsActive = false;
        }

        public override void OnDisable()
        {
            OnUnsubscribe();

            IsAdsActive = false;
        }

        #endregion


        #region EVENTS

        private void OfferwallInitSuccessEvent()
        {
            logger.Send("IronSourceAdsManager, OfferwallInitSuccessEvent");

            isOfferWallInited = true;

            // Success and failure both go through InvokePrecacheCallback with the new flag value,
            // so the caller gets true or false.
            InvokePrecacheCallback(isOfferWallInited);
        }

        private void OfferwallInitFailEvent(SupersonicError obj)
        {
            logger.Send("IronSourceAdsManager, OfferwallInitFailEvent - " + obj.ToString());
            isOfferWallInited = false;

            InvokePrecacheCallback(isOfferWallInited);
        }

        void InvokePrecacheCallback(bool value)
        {
            logger.Send("IronSourceAdsManager, InvokePrecacheCallback val=" + value.ToString());

            if (precacheCallback != null)
            {
                logger.Send("IronSourceAdsManager, precacheCallback != null");
                precacheCallback(value);
            }
            else
            {
                logger.Send("IronSourceAdsManager, precacheCallback == null !!!!!");
            }
        }

        private void OfferwallOpenedEvent()
        {
            logger.Send("IronSourceAdsManager, OfferwallOpenedEvent");
        }
        private void OfferwallAdCreditedEvent(System.Collections.Generic.Dictionary<string, object> obj)
        {
        }
        private void OfferwallClosedEvent()
        {
            logger.Send("IronSourceAdsManager, OfferwallClosedEvent");

            // A closed wall counts as Finished, whatever the user did inside it.
            OnAdResult(AdsShowResult.Finished);
        }
        private void OfferwallShowFailEvent(SupersonicError obj)
        {
            logger.Send("IronSourceAdsManager, OfferwallShowFailEvent - " + obj.ToString());

            OnAdResult(AdsShowResult.Failed);
        }
        private void GetOfferwallCreditsFailEvent(SupersonicError obj)
        {
        }
        #endregion

        public override void OnPause()
        {
            // Pause and resume are passed on to the Supersonic agent.
            Supersonic.Agent.onPause();
        }

        public override void OnResume()
        {
            Supersonic.Agent.onResume();
        }

        public override void Update()
        {
        }
    }
}

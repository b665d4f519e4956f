/*
 * Shows a NativeX offer wall ad for the single LEVELCOMPLETE placement; the video methods do
 * nothing. The plugin is not initialised by Start but by the first PrecacheOfferWall, which stores
 * the fetch callback. The SDKInitialized event then calls PrecacheOfferWall again, and this time
 * it fetches an ad. Fetch events answer the stored callback once and clear it. ShowOfferWall shows
 * an ad only if one is already fetched.
 */
using System;
using NativeX.UnityPlugin;

namespace Ads
{
    class NativeXAdsManager : IAdsManager
    {
        private readonly NativeXAdPlacement placement = NativeXAdPlacement.LEVELCOMPLETE;

        /// <summary>
        /// Callback for the next fetch outcome. A new precache replaces it, and it is cleared after
        /// one answer.
        /// </summary>
        Action<bool> fetchedCallback;

        public NativeXAdsManager(ILogger logger) : base(logger) { }

        #region PUBLIC

        public override void ShowVideo(Action<AdsShowResult> callback)
        {
        }

        public override void ShowOfferWall(Action<AdsShowResult> callback)
        {
            completeAdsCallback = callback;

            if (IsAdsActive)
                return;

            if (IsOfferWallAvailable())
            {
                NativeXPlugin.ShowAd(placement, true, delegateAdShow);
                IsAdsActive = true;
            }
            else
            {
                IsAdsActive = false;
                // No fetched ad: a fetch is started for later, but this show fails at once instead
                // of waiting for it.
                NativeXPlugin.FetchAd(placement, null);
                OnAdResult(AdsShowResult.Failed);
            }
        }


        public override void PrecacheVideoAd(Action<bool> callback)
        {

        }

        public override void PrecacheOfferWall(Action<bool> callback)
        {
            // IsEnabled serves as the initialised flag. It stays false until InitializePlugin
            // runs, so only the first call initialises.
            if (!IsEnabled)
            {
                fetchedCallback = callback;

                InitializePlugin();
            }
            else
            {
                fetchedCallback = callback;

                NativeXPlugin.FetchAd(placement, null);
            }
        }

        public override bool IsAdAvailable()
        {
            return false;
        }

        public override bool IsOfferWallAvailable()
        {
            return NativeXPlugin.IsAdFetched(placement);
        }
        #endregion

        #region INIT

        private void InitializePlugin()
        {
            string androidAppId = "NATIVEX_ANDROID_APP_ID";
            string iosAppId = "NATIVEX_IOS_APP_ID";

            NativeXAndroid nativeXAndroid = new NativeXAndroid(androidAppId, PlayerData.loginId);
            NativeXiOS nativeXiOS = new NativeXiOS(iosAppId, PlayerData.loginId);
            NativeXPlugin.EnableDebugLog = true;

            NativeXPlugin.Initialize(nativeXAndroid, nativeXiOS);

            // Set right after Initialize is called, before the SDKInitialized event arrives.
            IsEnabled = true;
        }

        public override void Start()
        {
            
        }


        public override void OnEnable()
        {
            NativeXPlugin.SDKInitialized += onSdkInitialized;
            NativeXPlugin.AdFetched += onAdFetched;
            NativeXPlugin.NoAdAvailable += onNoAdAvailable;
            // A failed fetch is handled like no ad being available: both answer the fetch callback
            // with false.
            NativeXPlugin.AdFetchFailed += onNoAdAvailable;

            IsAdsActive = false;
        }

        public override void OnDisable()
        {
            NativeXPlugin.SDKInitialized -= onSdkInitialized;
            NativeXPlugin.AdFetched -= onAdFetched;
            NativeXPlugin.NoAdAvailable -= onNoAdAvailable;
            NativeXPlugin.AdFetchFailed -= onNoAdAvailable;

            IsAdsActive = false;
        }

        #endregion

        #region EVENTS

        void onSdkInitialized()
        {
            PrecacheOfferWall(fetchedCallback);
        }

        private void onAdFetched(string placementName)
        {
            ILogger.Instance.Send("NativeXAdsManager ~ onAdFetched placementName = " + placementName);
            if (fetchedCallback != null)
            {
                fetchedCallback(true);
            }

            fetchedCallback = null;
        }

        void onNoAdAvailable(string placementName)
        {
            ILogger.Instance.Send("NativeXAdsManager ~ onNoAdAvailable placementName = " + placementName);
            if (fetchedCallback != null)
            {
                fetchedCallback(false);
            }

            fetchedCallback = null;
        }

        private void delegateAdShow(string placementName, NativeXAdInfo.AdInfoState state)
        {
            ILogger.Instance.Send("NativeXAdsManager ~ delegateAdShow placementName = " + placementName + " state = " + state.ToString("g"));
            // Dismissed is the only state that counts as Finished. Any other state reported here
            // ends the show as Failed.
            if (state == NativeXAdInfo.AdInfoState.Dismissed)
            {
                OnAdResult(AdsShowResult.Finished);
            }
            else
            {
                OnAdResult(AdsShowResult.Failed);
            }
        }

        void OnAdResult(AdsShowResult result)
        {
            // Clears the active flag, reports once and drops the callback. Also used for the
            // immediate failure in ShowOfferWall.
            IsAdsActive = false;

            if (completeAdsCallback != null)
            {
                completeAdsCallback(result);
            }

            completeAdsCallback = null;
        }
        #endregion
    }
}

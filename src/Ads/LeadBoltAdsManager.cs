/*
 * Fills the IAdsManager contract with no behaviour. Every show, precache and lifecycle override is
 * empty, and both availability checks return false, so callers never get a show callback from this
 * manager.
 */
using System;

namespace Ads
{
    internal class LeadBoltAdsManager : IAdsManager
    {
        public LeadBoltAdsManager(ILogger logger) : base(logger)
        {
        }

        #region PUBLIC

        /// <summary>
        /// Callbacks passed to the show and precache methods are neither stored nor invoked.
        /// </summary>
        public override void ShowVideo(Action<AdsShowResult> callback)
        {
        }

        public override void ShowOfferWall(Action<AdsShowResult> callback)
        {
        }

        public override void PrecacheVideoAd(Action<bool> callback)
        {
        }

        public override void PrecacheOfferWall(Action<bool> callback)
        {
        }

        public override bool IsAdAvailable()
        {
            return false;
        }

        public override bool IsOfferWallAvailable()
        {
            return false;
        }

        #endregion

        #region INIT

        /// <summary>
        /// Start does not set IsEnabled, so the manager stays reported as disabled.
        /// </summary>
        public override void Start()
        {
        }

        public override void OnEnable()
        {
        }

        public override void OnDisable()
        {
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
    }
}

/*
 * Rate-the-app dialog. Enable hides the rate button and, unless a banner image is already present,
 * shows a spinner and starts loading the banner by URL. Once the image is loaded, the button
 * appears and five stars animate through a handler on the root control's update event. The stars
 * pop in one by one, then each shakes in turn, and then the handler unsubscribes itself. Pressing
 * rate opens the store URL and notifies the tutorial, the server and analytics. If the dialog is
 * disposed without that press, a decline is reported.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;


      class RateAppFrame : GuiFrame
      {
        /// <summary>
        /// Phases of the star animation. Show pops stars in, Quake shakes them, and End means the
        /// update handler has been removed.
        /// </summary>
        internal enum StarsState
        {
            None,
            Show,
            Quake,
            End
        }

        private StarsState starsState;

        private List<StarRatingFrame> starsFrameList = new List<StarRatingFrame>();
        private List<GuiControl> starsHolderList = new List<GuiControl>();
        private Button rateButton;
        private MoveControlEffect loadingEffect;
        private UrlImageLoader imageLoader;
        private Image image;
        private GuiControl Loading;
        private bool didRateClick;

        /// <summary>
        /// Earliest time for the next animation step. The update handler does nothing until
        /// Time.time passes it.
        /// </summary>
        private float lastTimeUpdate;
        /// <summary>
        /// Index of the next star to animate in the current phase. It is reset to 0 when the phase
        /// changes.
        /// </summary>
        private int frameCounter;

        IPathBuilder pathBuilder;
        AppConfig config;

        public RateAppFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder, AppConfig config) : base(formManager, localizationManager)
        {
            this.pathBuilder = pathBuilder;
            this.config = config;
		}

        public override GuiSceneType Scene
        {
            get { return GuiSceneType.Lobby; }
        }

        public override string PrefabName
        {
            get { return "RateAppFrame"; }
        }

        protected override void InitFormControls()
        {
            GuiControl child = RootControl.Find("RateButton");
            if (child != null)
            {
                rateButton = child.GetComponent<Button>();
                rateButton.onClick.AddListener(OnRateButtonClick);
            }
            // Five holders named star_0 to star_4 are looked up in order, so list order is the
            // order in which the stars animate.
            for (int i = 0; i < 5; i++)
            {
                var childStar = RootControl.Find("star_" + i);
                starsHolderList.Add(childStar);
            }
            foreach (var item in starsHolderList)
            {
                var starFrame = new StarRatingFrame(formManager);
                starFrame.SetItemFrame(item.transform);
                starsFrameList.Add(starFrame);
            }

            child = RootControl.Find("bannerImage");
            if (child != null)
            {
                image = child.GetComponent<Image>();
                imageLoader = child.GetComponent<UrlImageLoader>();
                if (imageLoader != null)
                {
                    imageLoader.OnLoadingComplete += ImageLoaded;
                }
            }

            Loading = RootControl.Find("Loading");
            if (Loading != null)
            {
                loadingEffect = Loading.Find("LoadingIndicator").GetComponent<MoveControlEffect>();
            }
        }

        /// <summary>
        /// Called by the loader's completion event and directly from Enable. The success flag is
        /// not checked, so the button and stars appear whatever the result.
        /// </summary>
        private void ImageLoaded(bool success)
        {
            Loading.gameObject.SetActive(false);
            rateButton.gameObject.SetActive(true);
            ShowStarsAnimation();
        }

        /// <summary>
        /// Обновление анимации звезд. Звезды появляются по очереди сначала выростая, а потом дрожат.
        /// </summary>
        void ScaleAnimationUpdate(object sender, EventArgs e)
        {
            // Stars step 0.25 s apart while popping in. If the animation starts at t, the stars
            // appear at t, t+0.25 and so on up to t+1.0. After that, the quake steps run 0.08 s
            // apart.
            if (UnityEngine.Time.time > lastTimeUpdate)
            {
                if (frameCounter < starsFrameList.Count)
                {
                    switch (starsState)
                    {
                        case StarsState.Show:
                            starsFrameList[frameCounter].Enable();
                            starsFrameList[frameCounter].PlayScaleAnim();
                            lastTimeUpdate = UnityEngine.Time.time + 0.25f;
                            frameCounter++;
                            break;
                        case StarsState.Quake:
                            starsFrameList[frameCounter].PlayQuakeAnim();
                            lastTimeUpdate = UnityEngine.Time.time + 0.08f;
                            frameCounter++;
                            break;
                    }
                }
                else
                {
                    // After the last star, Show switches to Quake with the index reset. Quake then
                    // switches to End and unsubscribes, so the handler makes exactly two passes
                    // over the list.
                    if (starsState == StarsState.Show)
                    {
                        starsState = StarsState.Quake;
                        frameCounter = 0;
                        lastTimeUpdate = UnityEngine.Time.time;
                    }
                    else if (starsState == StarsState.Quake)
                    {
                        starsState = StarsState.End;
                        RootGuiControl.OnUpdate -= ScaleAnimationUpdate;
                        frameCounter = 0;
                    }
                }
            }
        }

        void ShowStarsAnimation()
        {
            starsState = StarsState.Show;
            frameCounter = 0;
            // The first star is due right away, because the update handler checks the stored time
            // against the current time.
            lastTimeUpdate = UnityEngine.Time.time;
            RootGuiControl.OnUpdate += ScaleAnimationUpdate;
        }

        void OnRateButtonClick()
        {
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.UserRatedForTheGame, true);
            // This flag stops Dispose from reporting a decline for this showing.
            didRateClick = true;
            AnalyticsManager.instance.SendGoogleEvent("Gameplay", "RatingDialogYes", string.Empty, 0L);
            UnityEngine.Application.OpenURL(config.StoreUrl);
            formManager.PlaySound("tap");
            formManager.IsRateApp = true;
            ClientTransportManager.Instance.Transport.SendCommand("rateapp", new object[0]);
            formManager.HideMessageBox();
        }

        public override void Enable()
        {
            // The button is hidden before base.Enable, so it only appears through ImageLoaded.
            rateButton.gameObject.SetActive(false);
            base.Enable();
            // A new load starts while one is in progress or no sprite exists yet. Otherwise the
            // image from an earlier showing is reused and ImageLoaded runs at once.
            if (imageLoader.InProgress || image.sprite == null)
            {
                Loading.gameObject.SetActive(true);
                loadingEffect.gameObject.SetActive(true);
                loadingEffect.Rotate(-240.0f);
                imageLoader.Url = formManager.GetBannerImagePath("rate_app");
            }
            else
            {
                ImageLoaded(true);
            }
            // Cleared on every showing, so the decline check in Dispose only covers the current
            // showing.
            didRateClick = false;
            AnalyticsManager.instance.SendGoogleEvent("Gameplay", "RatingDialogShow", string.Empty, 0L);
        }

        public override void Dispose()
        {
			// A decline is reported to analytics and the tutorial only when rate was not pressed
			// since the last Enable.
			if (!didRateClick)
            {
                AnalyticsManager.instance.SendGoogleEvent("Gameplay", "RatingDialogNo", string.Empty, 0L);
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.UserRatedForTheGameNot, true);
            }


            if (rateButton != null)
			{
                rateButton.onClick.RemoveAllListeners();
                rateButton = null;
			}
            if (starsFrameList != null)
            {
                starsFrameList.Clear();
            }
            if (starsHolderList != null)
            {
                starsHolderList.Clear();
            }
            
            base.Dispose();
        }
	}

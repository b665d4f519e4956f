/*
 * Routes game analytics events to DevToDev, Google Analytics, Facebook, AppsFlyer and a list of
 * further strategies, logging most sends. Initialization runs from OnCreate. It detects the first
 * launch through PlayerPrefs, builds the DevToDev strategy for the configured OS and drains events
 * that the static SendDelayed queued before the instance existed. Most currency, user and tutorial
 * calls go straight to the DevToDev strategy, so they depend on Initialize having run. Google
 * events are skipped while googleAnalytics is null. AnalyticsEvent holds one queued action and its
 * attribute dictionary.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using AnalyticsNS;
using UnityEngine;


public class AnalyticsManager : MonoSingleton<AnalyticsManager>, IAnalyticsStrategy
    {
       
        /// <summary>
        /// Extra strategies that flow, product and transaction events fan out to; Initialize
        /// empties it.
        /// </summary>
        List<IAnalyticsStrategy> analytics = new List<IAnalyticsStrategy>();
        /// <summary>
        /// True for the whole session in which the first launch was detected; it makes
        /// SendFlowEvent report every flow as FTUE.
        /// </summary>
        bool isTutorial = false;
        IAnalyticsStrategy googleAnalytics;
		IAnalyticsStrategy playScapeAnalytics;
		DevToDevAnalyticsStrategy devToDevAnalytics;
        /// <summary>
        /// Static so SendDelayed can queue events before the singleton is created; null means
        /// nothing is queued.
        /// </summary>
        static List<AnalyticsEvent> pendingEvents;

        public AnalyticsManager()
        {
        }

        private void Initialize()
        {
            // The key defaults to 1 when absent, so only the first run sees true. The 0 written
            // below is saved immediately so later launches read it.
            bool isFirstStart = PlayerPrefs.GetInt("FirstStart", 1) == 1;

            if (isFirstStart == true)
            {
                PlayerPrefs.SetInt("FirstStart", 0);
                PlayerPrefs.Save();
                isTutorial = true;
            }

            analytics.Clear();

            AppConfig appConfig = FormManager.Instance.AppConfig;
			string bundleId = Application.bundleIdentifier;

			devToDevAnalytics = new DevToDevAnalyticsStrategy(appConfig.OS);

            // Each queued dictionary is copied into a new Hashtable before sending. The dictionary
            // was stored by reference, so changes made to it after SendDelayed are included.
            // Events queued after this point stay in the list until Initialize runs again.
            if (pendingEvents != null) {
                foreach (AnalyticsEvent eEvent in pendingEvents) {
                    SendEventD2D(eEvent.EventAction, new Hashtable(eEvent.EventAttrs));
                }
                pendingEvents = null;
            }
        }

		protected override void OnCreate()
		{
			Initialize();
		}

        void OnDisable()
        {
            devToDevAnalytics.OnDisable();
        }

        /// <summary>
        /// A null eventData becomes an empty Hashtable because HashtableToParams returns null for
        /// null input. Events are dropped while the DevToDev strategy has not been built.
        /// </summary>
        public void SendEventD2D(string action, Hashtable eventData)
        {
            if (devToDevAnalytics != null) {
                devToDevAnalytics.SendEvent(action, eventData ?? new Hashtable());
            }
        }

        /// <summary>
        /// The debug log is written even when no Google strategy exists and nothing is sent.
        /// </summary>
        public void SendGoogleEvent(string eventCategory, string eventAction, string eventLabel = "", long value = 0)
        {
            if (googleAnalytics != null)
            {
                googleAnalytics.SendGoogleEvent(eventCategory, eventAction, eventLabel, value);
            }
            ILogger.Instance.Send("[GoogleAnalytics] SendEvent(): eventCategory = " + eventCategory + ", eventAction = " + eventAction + ", eventLabel = " + eventLabel + ", value = " + value, ErrorLevel.debug);
        }


        /// <summary>
        /// Events are dropped without a log while no Facebook user is logged in.
        /// </summary>
        public void SendFacebookEvent(string eventName, float? value = null, Dictionary<string, object> parameters = null)
        {
			if (FB.IsLoggedIn)
			{
	            FB.LogAppEvent(eventName,value,parameters);	            
				ILogger.Instance.Send("[Analytics] SendFacebookEvent(): action = " + eventName + ", value = " + value, ErrorLevel.debug);
			}

        }

        public void SendAppsFlyerEvent(string eventName, string eventValue = "")
        {
            // Wraps the single value under the key eventValue; an omitted value sends an empty
            // string.
            Dictionary<string, string> eventValues = new Dictionary<string, string> { { "eventValue", eventValue } };
            AppsFlyer.trackRichEvent(eventName, eventValues);
            ILogger.Instance.Send("[Analytics] SendAppsFlyerEvent(): eventName = " + eventName + ", value = " + eventValue, ErrorLevel.debug);
        }
        public void SendAppsFlyerEvent(string eventName, Dictionary<string, string> parms)
        {
            AppsFlyer.trackRichEvent(eventName, parms);

            // Builds the log text only, after the event has been sent. The two characters removed
            // are the trailing comma and space, so entries a=1 and b=2 log as {[a] = 1, [b] = 2}.
            // Null or empty parms log as {}.
            string strParameters = "{";

            if (parms != null && parms.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in parms)
                {
                    strParameters += "[" + pair.Key + "] = " + pair.Value + ", ";
                }

                strParameters = strParameters.Remove(strParameters.Length - 2);
            }

            strParameters += "}";

            ILogger.Instance.Send("[Analytics] SendAppsFlyerEvent(): eventName = " + eventName + ", parms = " + strParameters, ErrorLevel.debug);
        }

        /// <summary>
        /// Only formats and logs the attributes, in the same way as SendAppsFlyerEvent; nothing is
        /// sent to any service.
        /// </summary>
        private void SendEvent(string action, Dictionary<string, string> eventAttrs)
        {
            string strParameters = "{";

            if (eventAttrs != null && eventAttrs.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in eventAttrs)
                {
                    strParameters += "[" + pair.Key + "] = " + pair.Value + ", ";
                }

                strParameters = strParameters.Remove(strParameters.Length - 2);
            }

            strParameters += "}";
            ILogger.Instance.Send("[Analytics] SendEvent(): action = " + action + ", attrs = " + strParameters, ErrorLevel.debug);
        }

        public void SendFlowEvent(string flowType, string action, Dictionary<string, double> details = null)
        {
            // Overrides the caller's flow type for the entire first session, not only during
            // tutorial steps.
            if (isTutorial)
            {
                flowType = "FTUE";
            }

            foreach (IAnalyticsStrategy analytic in analytics)
            {
                analytic.SendFlowEvent(flowType, action, details);
            }

            ILogger loggerInstance = ILogger.Instance;
            if (loggerInstance != null)
            {
                loggerInstance.Send("[Analytics] SendFlowEvent(): flowType = " + flowType + ", action = " + action, ErrorLevel.debug);
            }
        }

        public void SendProduct(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
        {
            // Upper-cases the currency, so usd becomes USD; null or empty codes pass through
            // unchanged. DevToDev receives the event before the other strategies.
            if (!String.IsNullOrEmpty(currencyCode)) {
                currencyCode = currencyCode.ToUpper();
            }
            devToDevAnalytics.SendProduct(transID, name, sku, category, price, quantity, currencyCode);

            foreach (IAnalyticsStrategy analytic in analytics)
            {
                analytic.SendProduct(transID, name, sku, category, price, quantity, currencyCode);
            }
            ILogger.Instance.Send(String.Format("[Analytics] SendProduct(): transID={0}, name={1}, sku={2}, category={3}, price={4}, quantity={5}, currencyCode={6}", transID, name, sku, category, price, quantity, currencyCode),
                                  ErrorLevel.debug);
        }

        public void SendTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
        {
            if (!String.IsNullOrEmpty(currencyCode)) {
                currencyCode = currencyCode.ToUpper();
            }

            devToDevAnalytics.SendTransaction(transID, affiliation, revenue, tax, shipping, currencyCode);

            foreach (IAnalyticsStrategy analytic in analytics)
            {
                analytic.SendTransaction(transID, affiliation, revenue, tax, shipping, currencyCode);
            }
            ILogger.Instance.Send(String.Format("[Analytics] SendTransaction(): transID={0}, affiliation={1}, revenue={2}, tax={3}, shipping={4}, currencyCode={5}",
                                                transID, affiliation, revenue, tax, shipping, currencyCode), ErrorLevel.debug);
        }

        /// <summary>
        /// Google is updated and logged only when present; DevToDev and AppsFlyer are called in
        /// every case.
        /// </summary>
        public void SetUserId(string id)
        {
            devToDevAnalytics.SetUserId(id);

            if (googleAnalytics != null)
            {
                googleAnalytics.SetUserId(id);
                ILogger.Instance.Send("[GoogleAnalytics] SetUserId(): id = "+id);
            }
            AppsFlyer.setCustomerUserID(id);
        }

		/// <summary>
		/// DevToDev swaps its current user ID for the new one; Google is not updated here.
		/// </summary>
		public void ReplaceUserId(string id)
		{
			devToDevAnalytics.ReplaceUserId(id);
            AppsFlyer.setCustomerUserID(id);
		}

		public void SetCustomParams(Dictionary<string, object> parms)
		{
			devToDevAnalytics.SetCustomParams(parms);
		}

        /// <summary>
        /// With display true and placement Shop, this sends Google event CallToActionNew/Display
        /// labelled Shop and DevToDev action CallToActionNew_Display. With display false it uses
        /// Clicked and labels the Google event with parms. DevToDev receives both placement and
        /// parms in either case.
        /// </summary>
        public void SendCallToAction(bool display, string placement, string parms)
        {
            string lbl = display ? "Display" : "Clicked";
            SendGoogleEvent("CallToActionNew", lbl, display ? placement : parms);
            lbl = "CallToActionNew_" + lbl;
            string action = lbl;
			Hashtable eventData = new Hashtable();
			eventData.Add("Placement", placement);
			eventData.Add("Parameters", parms);
			SendEventD2D(action, eventData);
        }
        
        /// <summary>
        /// The action joins item and operation, with Success or Fail appended only when
        /// checkSuccess is set; the label always carries the outcome. Item Sword, operation Buy and
        /// itemId 12 with the defaults give action SwordBuy and label 12_1_Success.
        /// </summary>
        public void SendInventory(string source, string operation, string item, string itemId, int amount = 1, bool success = true, bool checkSuccess = false)
        {
            string s = success ? "Success" : "Fail";
            SendGoogleEvent("Inventory", item + operation + (checkSuccess ? s : ""), itemId + "_" + amount + "_" + s);
        }

        public void SendMiniGameEvent(string type, bool win, string outcomeType, int amount, string source)
        {
            SendMiniGameEvent(type, win ? "Win" : "Lose", outcomeType, amount, source);
        }

        /// <summary>
        /// The four fields are JSON-encoded into the Google event label, with the mini-game type as
        /// the action and the amount sent as text.
        /// </summary>
        public void SendMiniGameEvent(string type, string result, string outcomeType, int amount, string source)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();

            d.Add("Result", result);
            d.Add("Outcome Type", outcomeType);
			d.Add("Outcome Amount", amount.ToString());
			d.Add("Source", source);
			
			string json = JSON.JsonEncode(new Hashtable(d));
			
			SendGoogleEvent("MiniGame", type, json);
        }
        
        /// <summary>
        /// Arguments are reordered for DevToDev: amount becomes the price in the named currency,
        /// and purchaseAmount becomes the number of items.
        /// </summary>
        internal void CurrencyOperationWithdraw(int amount, AnalyticsCurrencyType currencyName, string purchaseId, string purchaseType, int purchaseAmount = 1)
        {
            devToDevAnalytics.CurrencyWithdraw(purchaseId, purchaseType, purchaseAmount, amount, currencyName.ToString());
        }

        /// <summary>
        /// The accrual type is passed as its integer value and cast to DevToDev.AccrualType, so
        /// both enums must use the same numbering.
        /// </summary>
        internal void CurrencyOperationAccural(int amount, AnalyticsCurrencyType currencyName, CurrencyAccuralType accuralType)
        {
            devToDevAnalytics.CurrencyAccrual(amount, currencyName.ToString(), (int)accuralType);
        }

        public void OnLevelUp(int level)
        {
            devToDevAnalytics.OnLevelUp(level);
        }

        public void SocialNetConnected()
        {
            devToDevAnalytics.SocialNetConnected();
        }

        /// <summary>
        /// Negative steps are ignored. The first accepted step ever also sends the tutorial Start
        /// state and level 0, and records this in the TutotialDidStart preference. Step 19
        /// additionally sends Finish after the step itself.
        /// </summary>
        public void OnTutorialStep(int stepId)
        {
            if (stepId < 0)
            {
                return;
            }

            if (PlayerPrefs.GetInt("TutotialDidStart", 0) == 0) {
                devToDevAnalytics.OnTutorialStep(DevToDev.TutorialState.Start);
                OnLevelUp(0);
                PlayerPrefs.SetInt("TutotialDidStart", 1);
            }

            devToDevAnalytics.OnTutorialStep(stepId);

            if (stepId == 19) { // Last tutorial step with base init
                devToDevAnalytics.OnTutorialStep(DevToDev.TutorialState.Finish);
            }

        }

        public void SendBufferedEvents() {
            devToDevAnalytics.SendBufferedEvents();
        }
        
       
        
        /// <summary>
        /// Maps a transaction code to a source screen and an item name. Both stay empty when the
        /// currency is none or the code has no case. Some codes set only one value; for example, 16
        /// sets only item Timer. Code 2 builds the source from the currency enum member's name
        /// followed by Shop.
        /// </summary>
        internal void GetCurrencyParmsForTransaction(AnalyticsCurrencyType currency, int transaction, out string source, out string item) {
            source = string.Empty;
            item = string.Empty;
            if (currency == AnalyticsCurrencyType.none) {
                return;
            }

            switch (transaction) {
                case 0: //WHEEL
                    source = "RouletteForm";
                    item = "Sector";
                    break;
                case 1://STEAL
                    source = "StealForm";
                    break;
                case 2://MONEY_SACK	
                    source = currency.ToString() + "Shop";
                    item = "Purchase";
                    break;
                case 3://CONNECT	
                    source = "FbConnect";
                    item = "Connect";
                    break;
                case 4://INVITE	
                    source = "FbConnect";
                    item = "Invite";
                    break;
                case 5://FRIEND	
                    source = "FbConnect";
                    item = "Friend";
                    break;
                case 6://OFFER	
                    source = "GetFreeSpins";
                    break;
                case 7://DEFENCE	
                    source = "DefenceForm";
                    item = "Invite";
                    break;
                case 8://DEFENCE_GIVE_BUTTON	
                    source = "DefenceForm";
                    item = "Give";
                    break;
                case 9://BONUS_TIMER	
                case 19://FOURTH_TIMER
                case 26://TIMER_MULTIPLIER	
                    source = "DailyReward";
                    break;		
                case 10://BANK_ROBBER	
                case 11://FREEZE	
                case 12://STEALTH_MODE	
                    source = "RouletteForm";
                    item = "Ability";
                    break;		
                case 13://FRIENDS_PRESENT	
                    source = "FriendsPresent";
                    break;	
                case 14://RATE_IT	
                    source = "RatingForm";
                    break;
                case 15://ATTACK_STEAL	
                    source = "AttackForm";
                    break;	
                case 16://SPEED_UP	
                    item = "Timer";
                    break;
                case 17://FRIENDS_PRESENT_BUTTON	
                    source = "FriendsPresent";
                    item = "Give";
                    break;
                case 18://LIKE_PROFIT	
                    source = "FbConnect";
                    item = "Like";
                    break;	
                case 20://STEAL
                    source = "Steal";
                    break;
                case 21://ABILITY_PURCHASE
                    source = "AbilitiesForm";
                    item = "Ability";
                    break;
                case 22://BUILDING_BY_COINS
                case 23://BUILDING_BY_DIAMONDS
                    source = "BuildingShop";
                    item = "Building";
                    break;
                case 24://EVIL DRAGON ROULETTE
                    source = "RouletteForm";
                    break;
                case 25://Dragon
                    source = "DragonsForm";
                    break;
                case 27://Steal Evil Dragon
                    source = "Steal";
                    item = "EvilDragon";
                    break;
                case 51: // Tournament
        	        source = "Tournament";
        	        break;
                case 52: // Bonus
        	        source = "DailyReward";
        	        item ="Purchase";
        	        break;
                case 53: // PVP
        	        source = "PVP";
        	        break;
                case 54: // Promo
        	        source = "Promo";
        	        item = "Promocode";
        	        break;
                case 55:
                    source = "Ads";
                    item = "Offer";
                    break;
        	}
        }

        /// <summary>
        /// Trim requires a non-null version. loginNew is encoded as 1 or 0, and platform, device
        /// and OS are read from Unity at call time.
        /// </summary>
        public static Dictionary<string, string> GetInitParams(string projectKey, string version, string loginId, bool loginNew) {
            version = version.Trim();
            Dictionary<string, string> initParams = new Dictionary<string, string>();
            initParams["projectKey"] = projectKey;
            initParams["version"] = version;
            initParams["platform"] = Application.platform.ToString();
            initParams["device"] = SystemInfo.deviceModel;
            initParams["os"] = SystemInfo.operatingSystem;
            initParams["gameMod"] = Utils.GetGameMod();
            initParams["loginId"] = loginId;
            initParams["loginNew"] = loginNew ? "1" : "0";
            return initParams;
        }        
        
		/// <summary>
		/// Usable before the singleton exists; Initialize sends the queued events.
		/// </summary>
		public static void SendDelayed(string eventAction, Dictionary<string, string> eventAttrs) {
            if (pendingEvents == null) {
                pendingEvents = new List<AnalyticsEvent>();
            }
            pendingEvents.Add(new AnalyticsEvent(eventAction, eventAttrs));
        }

		public void SendEventPlaneScape(string action, Dictionary<string, string> eventAttrs) {
        }
}

/// <summary>
/// Pairs an action name with its attributes for the pending queue; the dictionary is held by
/// reference.
/// </summary>
struct AnalyticsEvent {
    private string eventAction;
    private Dictionary<string, string> eventAttrs;

    public AnalyticsEvent(string eventAction, Dictionary<string, string> eventAttrs) {
        this.eventAction = eventAction;
        this.eventAttrs = eventAttrs;
    }

    public string EventAction {
        get { return this.eventAction; }
    }

    public Dictionary<string, string> EventAttrs {
        get { return this.eventAttrs; }
    }
}

/*
 * Adapts the DevToDev analytics SDK for AnalyticsManager. Construction sets the user ID to the
 * device's unique id, then initializes the SDK with a key pair chosen from the OS string. Custom
 * events are built by converting either a Hashtable or an object's public fields into DevToDev
 * parameters. The remaining methods forward payments, currency, level, tutorial and user data to
 * the SDK.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace AnalyticsNS
{
	class DevToDevAnalyticsStrategy
	{
		private string iosKey = "YOUR_DEVTODEV_IOS_KEY";
		private string iosSecret = "YOUR_DEVTODEV_IOS_SECRET";


		private string androidKey = "YOUR_DEVTODEV_ANDROID_KEY";
		private string androidSecret = "YOUR_DEVTODEV_ANDROID_SECRET";

		private string amazonKey = "YOUR_DEVTODEV_AMAZON_KEY";
		private string amazonSecret = "YOUR_DEVTODEV_AMAZON_SECRET";

		private string macKey = "%@macKey";
		private string macSecret = "%@macSecret";
		private string winKey = "%@winKey";
		private string winSecret = "%@winSecret";
		private string wsKey = "%@wsKey";
		private string wsSecret = "%@wsSecret";
		private string webKey = "%@webKey";
		private string webSecret = "%@webKey";
        
        public UnityEngine.MonoBehaviour pushListeners;
        public string onTokenReceived;
        public string onTokenFailed;
        public string onPushReceived;

		public DevToDevAnalyticsStrategy(string _OS)
		{
			Init(_OS);
		}

		public void Init(string _OS)
		{
			// The user ID is set before Initialize, so the SDK starts with the device id;
			// SetUserId or ReplaceUserId can change it later.
			DevToDev.Analytics.UserId = PlayerData.DeviceUniqueId();
			
			// Only the exact string amazon selects the Amazon pair; every other value, including
			// null, uses the Android pair.
			if (_OS == "amazon")
			{
				DevToDev.Analytics.Initialize(amazonKey, amazonSecret);
			}
			else  {
				DevToDev.Analytics.Initialize(androidKey, androidSecret);
			}
		}

        /// <summary>
        /// Flushes buffered events when the owner is disabled.
        /// </summary>
        public void OnDisable()
        {
            SendBufferedEvents();
        }

		public void SendEvent(string action, Hashtable eventData)
		{
            DevToDev.Analytics.CustomEvent(action, HashtableToParams(eventData));
		}

		public void SendEventWithStructure(object eventData)
		{
			// The event name is the full type name of eventData, such as Namespace.TypeName, so
			// renaming or moving the type changes the event name.
			DevToDev.Analytics.CustomEvent(eventData.GetType().ToString(), StructureToParams(eventData));
            ILogger.Instance.Send("[Analytics DevToDevAnalyticsStrategy] SendEventWithStructure(): data = "+eventData,ErrorLevel.debug);
		}

		/// <summary>
		/// Strings, ints, floats and doubles keep their type. Any other value, including longs,
		/// bools and null, is sent as text via Convert.ToString, which gives an empty string for
		/// null. Returns null for a null table.
		/// </summary>
		private DevToDev.CustomEventParams HashtableToParams (Hashtable eventData)
		{
            if (eventData == null) {
                ILogger.Instance.Send("[Analytics DevToDevAnalyticsStrategy] HashtableToParams received null!", ErrorLevel.warning);
                return null;
            }

			DevToDev.CustomEventParams dict = new DevToDev.CustomEventParams();
            foreach (object key in eventData.Keys) {
                object value = eventData[key];
                if (value is string) {
                    dict.AddParam(key.ToString(), (string)value);
                }
                else if (value is int) {
                    dict.AddParam(key.ToString(), (int)value);
                }
                else if (value is float) {
                    dict.AddParam(key.ToString(), (float)value);
                }
                else if (value is double) {
                    dict.AddParam(key.ToString(), (double)value);
                }
                else {
                    dict.AddParam(key.ToString(), Convert.ToString(value));
                }
            }
			return dict;
		}
		
		/// <summary>
		/// Reads only the public fields that GetFields returns, so properties and non-public fields
		/// are not sent. Values are typed as in HashtableToParams.
		/// </summary>
		private DevToDev.CustomEventParams StructureToParams (object eventData)
		{
            if (eventData == null) {
                ILogger.Instance.Send("[Analytics DevToDevAnalyticsStrategy] StructureToParams received null!", ErrorLevel.warning);
                return null;
            }

            DevToDev.CustomEventParams dict = new DevToDev.CustomEventParams();
			Type t = eventData.GetType();
			FieldInfo[] fi = t.GetFields();
			foreach (FieldInfo f in fi) {
			    object value = f.GetValue(eventData);
				if (value is string) {
                    dict.AddParam(f.Name, (string)value);
				}
				else if (value is int) {
                    dict.AddParam(f.Name, (int)value);
				}
				else if (value is float) {
                    dict.AddParam(f.Name, (float)value);
				}
                else if (value is double) {
                    dict.AddParam(f.Name, (double)value);
                }
				else {
					dict.AddParam(f.Name, Convert.ToString(value));
				}
			}
			return dict;
		}

		public void SetUserId(string id)
		{
			DevToDev.Analytics.UserId = id;
		}
		
		/// <summary>
		/// Replaces the SDK's current user ID with id.
		/// </summary>
		public void ReplaceUserId(string id)
		{
			DevToDev.Analytics.ReplaceUserId(DevToDev.Analytics.UserId, id);
		}

        /// <summary>
        /// Also stores the level as user data under the key level.
        /// </summary>
        public void OnLevelUp(int level)
		{
	        DevToDev.Analytics.LevelUp(level);
            DevToDev.Analytics.ActiveUser.SetUserData("level", level);
		}

		public void SendProduct(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
		{
			// Only the transaction id, the price (narrowed to float), the sku and the currency are
			// sent.
			DevToDev.Analytics.RealPayment(transID, (float)price, sku, currencyCode);
		}

		public void SendTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
		{
            // Records the transaction as one in-app purchase named by affiliation with a null
            // price; revenue, tax, shipping and currency are not sent.
            DevToDev.Analytics.InAppPurchase(transID, affiliation, 1, null);
		}

        public void CurrencyWithdraw(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            DevToDev.Analytics.InAppPurchase(purchaseId, purchaseType, purchaseAmount, purchasePrice, purchaseCurrency);
        }

        public void CurrencyAccrual(int amount, string currencyName, int accrualType)
        {
            DevToDev.Analytics.CurrencyAccrual(amount, currencyName, (DevToDev.AccrualType)accrualType);
        }
        
        public void SocialNetConnected()
        {
            DevToDev.Analytics.SocialNetworkConnect(DevToDev.SocialNetwork.Facebook);
        }

        public void OnTutorialStep(int stepId)
        {
            DevToDev.Analytics.Tutorial(stepId);
        }

        public void SendBufferedEvents() {
            DevToDev.Analytics.SendBufferedEvents();
        }
        
        /// <summary>
        /// The user data is sent before the log text is built. TrimEnd strips trailing commas and
        /// spaces, so {a: 1,  becomes {a: 1}. and null parms log as {}.
        /// </summary>
        public void SetCustomParams(Dictionary<string, object> parms)
		{
            DevToDev.Analytics.ActiveUser.SetUserData(parms);
            string paramsStr = "{";
            if (parms != null) {
                foreach (KeyValuePair<string, object> kvp in parms) {
                    paramsStr += kvp.Key + ": " + kvp.Value + ", ";
                }
                paramsStr = paramsStr.TrimEnd(',', ' ');
            }
            paramsStr += "}.";
            ILogger.Instance.Send("[Analytics DevToDevAnalyticsStrategy] SetCustomParams(): "+paramsStr,ErrorLevel.debug);
		}
	}


}

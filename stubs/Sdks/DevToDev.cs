// Stand-in for the devtodev analytics SDK (DevToDev): everything it is sent is written to the log.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevToDev
{
    public enum AccrualType
    {
        Earned,
        Purchased
    }

    public static class TutorialState
    {
        public const int Start = -1;
        public const int Finish = -2;
    }

    public class SocialNetwork
    {
        public static readonly SocialNetwork Facebook = new SocialNetwork("fb");

        SocialNetwork(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class CustomEventParams
    {
        readonly List<string> parameters = new List<string>();

        public void AddParam(string name, string value)
        {
            parameters.Add(name + "=" + value);
        }

        public void AddParam(string name, int value)
        {
            parameters.Add(name + "=" + value);
        }

        public void AddParam(string name, double value)
        {
            parameters.Add(name + "=" + value);
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", parameters) + "}";
        }
    }

    public class User
    {
        public void SetUserData(string key, object value)
        {
            Analytics.Log("user data " + key + "=" + value);
        }

        public void SetUserData(Dictionary<string, object> data)
        {
            Analytics.Log("user data {" + (data != null ? string.Join(", ", data) : "") + "}");
        }
    }

    public static class Analytics
    {
        static string userId;
        static readonly User activeUser = new User();

        public static string UserId
        {
            get { return userId; }
            set
            {
                userId = value;
                Log("user id " + value);
            }
        }

        public static User ActiveUser
        {
            get { return activeUser; }
        }

        internal static void Log(string message)
        {
            Debug.Log("devtodev: " + message);
        }

        public static void Initialize(string appKey, string appSecret)
        {
            Log("initialize " + appKey);
        }

        public static void CustomEvent(string eventName, CustomEventParams eventParams)
        {
            Log("custom event " + eventName + " " + eventParams);
        }

        public static void ReplaceUserId(string fromUserId, string toUserId)
        {
            userId = toUserId;
            Log("replace user id " + fromUserId + " -> " + toUserId);
        }

        public static void LevelUp(int level)
        {
            Log("level up " + level);
        }

        public static void RealPayment(string transactionId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            Log("real payment " + transactionId + " " + inAppName + " " + inAppPrice + " " + inAppCurrencyISOCode);
        }

        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, Dictionary<string, int> resources)
        {
            Log("in-app purchase " + purchaseId + " " + purchaseType + " x" + purchaseAmount + (resources != null ? " {" + string.Join(", ", resources) + "}" : ""));
        }

        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            Log("in-app purchase " + purchaseId + " " + purchaseType + " x" + purchaseAmount + " for " + purchasePrice + " " + purchaseCurrency);
        }

        public static void CurrencyAccrual(int amount, string currencyName, AccrualType accrualType)
        {
            Log("currency accrual " + amount + " " + currencyName + " " + accrualType);
        }

        public static void SocialNetworkConnect(SocialNetwork socialNetwork)
        {
            Log("social network connect " + socialNetwork.Name);
        }

        public static void Tutorial(int step)
        {
            Log("tutorial " + step);
        }

        /// <summary>
        /// Every call here only writes to the log, so nothing is buffered or sent, unlike the SDK,
        /// which sends its queued events to the devtodev server.
        /// </summary>
        public static void SendBufferedEvents()
        {
            Log("send buffered events");
        }
    }
}

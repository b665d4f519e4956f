using System.Collections.Generic;

namespace AnalyticsNS
{
    /// <summary>
    /// What an analytics service is sent: flows, Google-style events, products, transactions and
    /// the user id. AnalyticsManager is one and forwards to the strategies it holds.
    /// </summary>
    public interface IAnalyticsStrategy
    {
        void SendFlowEvent(string flowType, string action, Dictionary<string, double> details);

        void SendGoogleEvent(string eventCategory, string eventAction, string eventLabel, long value);

        void SendProduct(string transID, string name, string sku, string category, double price, long quantity, string currencyCode);

        void SendTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode);

        void SetUserId(string id);
    }
}

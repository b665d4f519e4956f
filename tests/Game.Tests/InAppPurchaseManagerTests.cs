/*
 * Checks that a purchase the store answers unpaid raises only OnPurchaseFailed. The test sets up
 * the engine loop, the logger and the client transport, starts the shop, and hooks both events. It
 * then buys one point item and steps the loop until the failure arrives.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class InAppPurchaseManagerTests
{
    /// <summary>
    /// The store answers unpaid: the buyer hears OnPurchaseFailed and never OnPurchaseSucceeded.
    /// </summary>
    [Fact]
    public void StoreAnswersAPurchaseUnpaid()
    {
        EngineLoop.Reset();
        var logger = new UnityLogger();
        ILogger.Instance = logger;
        var connection = new GameObject("ClientTransportManager").AddComponent<ClientTransportManager>();
        connection.CreateComponentTransport();
        ClientTransportManager.Set(connection);

        var shop = new InAppPurchaseManager(logger, new AppConfig());
        shop.Start();
        bool failed = false;
        string paid = null;
        shop.OnPurchaseFailed += () => failed = true;
        shop.OnPurchaseSucceeded += productId => paid = productId;

        shop.BuyPPoint(new ShopPointItem(new Hashtable { { "pointId", 31.0 }, { "pointBase", 31.0 }, { "pointItem", "key" }, { "externPoint", "keys_1" } }));

        // Fails if the failure has not arrived within the limit of 1.
        Assert.True(EngineLoop.RunUntil(() => failed, 1));
        Assert.Null(paid);
        shop.Dispose();
    }
}

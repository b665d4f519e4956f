/*
 * Checks that an analytics event sent through AnalyticsManager comes out as the devtodev
 * strategy's log line, by collecting the engine's log messages around the call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AnalyticsManagerTests
{
    public AnalyticsManagerTests()
    {
        // xUnit builds a new instance for each test, so this reset runs before every test.
        TestSetup.Reset();
    }

    /// <summary>
    /// An event a frame sends through AnalyticsManager reaches its devtodev strategy, which hands
    /// it to the SDK.
    /// </summary>
    [Fact]
    public void EventReachesTheDevToDevStrategy()
    {
        EngineLoop.Reset();
        var logger = new UnityLogger();
        ILogger.Instance = logger;
        FormManager.Set(new FormManager(null, null, logger, new AppConfig(), null, null, null, null, null, null, null, null));
        var lines = new List<string>();
        Application.LogCallback log = (condition, stackTrace, type) => lines.Add(condition);
        Application.logMessageReceived += log;

        AnalyticsManager.instance.SendEventD2D("AdsFlow", new Hashtable { { "Action", "LaunchAds" } });

        // Removed before asserting, so a failed assertion never leaves the handler on the static
        // log event.
        Application.logMessageReceived -= log;
        Assert.Contains("devtodev: custom event AdsFlow {Action=LaunchAds}", lines);
    }
}

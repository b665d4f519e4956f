/*
 * Checks the reminder push through the log. The test captures every log line while the LocalPush
 * controller handles an exit with general notices on. It then re-initialises the push service with
 * them off and looks for the schedule line and the cancel line.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LocalPushTests
{
    public LocalPushTests()
    {
        TestSetup.Reset();
    }

    /// <summary>
    /// Leaving the game schedules the reminder a day ahead; turning the general notices off and
    /// re-initialising the push service cancels it.
    /// </summary>
    [Fact]
    public void ReminderIsScheduledOnExitAndCancelledWhenNoticesGoOff()
    {
        EngineLoop.Reset();
        var logger = new UnityLogger();
        ILogger.Instance = logger;
        var config = new AppConfig();
        config.Settings.GeneralNotification = true;
        FormManager.Set(new FormManager(null, null, logger, config, null, null, null, null, null, null, null, null));
        new LocalizationManager(null, null, config, logger);
        var lines = new List<string>();
        Application.LogCallback log = (condition, stackTrace, type) => lines.Add(condition);
        Application.logMessageReceived += log;

        var controller = new GameObject("LocalPush").AddComponent<LocalPush.LocalPushController>();
        EngineLoop.Step();
        controller.OnApplicationExit();
        config.Settings.GeneralNotification = false;
        IPushManager.Instance.Init();

        // Detached before the asserts so a failure leaves no handler on the static event.
        Application.logMessageReceived -= log;
        // The delay must be 86390 to 86399 seconds, just under a day of 86400.
        Assert.Contains(lines, line => Regex.IsMatch(line, @"^AndroidNotificationManager: notification \d+ in 8639\d s: push_title - notify_\d+$"));
        Assert.Contains("AndroidNotificationManager: cancel 1 scheduled notifications", lines);
    }
}

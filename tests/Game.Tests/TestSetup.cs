using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class TestSetup
{
    /// <summary>The tests keep their PlayerPrefs apart from the player's, in a folder of their own.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        var path = Path.Combine(Path.GetTempPath(), "GameTests-" + Environment.ProcessId);
        Directory.CreateDirectory(path);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", path);
    }

    /// <summary>
    /// Starts a test on an empty scene: the engine's objects are gone, and so are the managers'
    /// static instances and their event subscriptions and the Facebook sign-in, which in the game
    /// live as long as the app.
    /// </summary>
    internal static void Reset()
    {
        UnityEngine.EngineLoop.Reset();
        ((IDictionary)typeof(Events.EventDispatcher).GetField("subscriptions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        typeof(SaleManager).GetField("OnPaymentPointParsed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        FormManager.Set(null);
        ClientTransportManager.Set(null);
        ClientTransportManager.TransportInited = false;
        var buildState = typeof(IslandBuildingManager).GetField("State", BindingFlags.NonPublic | BindingFlags.Static);
        buildState.SetValue(null, Enum.Parse(buildState.FieldType, "Finish"));
        Facebook.Unity.FB.LogOut();
    }
}

/*
 * Adapts the ILogger interface to the HockeyApp plugin. The constructor only stores the config and
 * a host object. Init attaches the Android component only when both are non-null and HockeyEnabled
 * is set.
 */
using UnityEngine;

class HockeyLogger : ILogger
{
    AppConfig config;
    GameObject root;

    HockeyAppAndroid androidLogger;
    HockeyAppIOS iosLogger;

    public HockeyLogger(AppConfig config, GameObject root)
    {
        this.config = config;
        this.root = root;
    }

     public override void Init()
     {
         if (config != null && config.HockeyEnabled && root != null)
         {
             androidLogger = root.AddComponent<HockeyAppAndroid>();
         }
     }

    public override void Send(string message)
    {
        // Single-argument sends are forwarded at debug level.
        Send(message, ErrorLevel.debug);
    }

    public override void Send(string message, ErrorLevel level)
    {
    }

    public override void Send(string title, string message, ErrorLevel level)
    {
    }

    public override void AddExtra(string title, string value)
    {
    }

    public override void AddTag(string title, string value)
    {
    }
}

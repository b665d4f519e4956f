/*
 * Builds the app configuration once, from the JSON object in the TextAsset "app_config" under
 * Resources. A missing asset, or text that does not decode to a JSON object, gives an empty table.
 * In that case every setting takes the default passed beside its key: empty text, false, port 0,
 * Android, Facebook and no graphics servers. Version and Settings never come from the file. All
 * values stay settable afterwards, so later code can override them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app's configuration: server addresses, platform and feature switches, read from the
/// "app_config" settings in Resources, and the player's Settings.
/// </summary>
internal class AppConfig : IAppConfig
{
    public AppConfig()
    {
        var asset = Resources.Load("app_config") as TextAsset;
        // Any decode result that is not a Hashtable, such as a top-level array, number or string,
        // makes the cast give null and falls back to the empty table.
        var ht = asset != null ? JSON.JsonDecode(asset.text) as Hashtable : null;
        if (ht == null)
        {
            ht = new Hashtable();
        }

        AuthServerUrl = ht.TryGet("AuthServerUrl", string.Empty);
        RatingServerUrl = ht.TryGet("RatingServerUrl", string.Empty);
        PaymentUrl = ht.TryGet("PaymentUrl", string.Empty);
        AnalyticsUrl = ht.TryGet("AnalyticsUrl", string.Empty);
        AnalyticsProjectKey = ht.TryGet("AnalyticsProjectKey", string.Empty);
        AnalyticsEnable = ht.TryGet("AnalyticsEnable", false);
        AnalyticsSession = ht.TryGet("AnalyticsSession", string.Empty);
        ApiVersion = ht.TryGet("ApiVersion", string.Empty);
        LoginExternId = ht.TryGet("LoginExternId", string.Empty);
        LoginPrefix = ht.TryGet("LoginPrefix", string.Empty);
        OS = ht.TryGet("OS", string.Empty);
        // Both enums are read as numbers. The cast does not check the range, so an unknown number
        // becomes an undefined enum value rather than the default.
        Platform = (TargetPlatform)ht.TryGet("Platform", (int)TargetPlatform.Android);
        NetworkType = (SocialNetworks)ht.TryGet("NetworkType", (int)SocialNetworks.Facebook);
        CommunityUrl = ht.TryGet("CommunityUrl", string.Empty);
        SupportUrl = ht.TryGet("SupportUrl", string.Empty);
        StoreUrl = ht.TryGet("StoreUrl", string.Empty);
        GooglePlayLink = ht.TryGet("GooglePlayLink", string.Empty);
        AppStoreLink = ht.TryGet("AppStoreLink", string.Empty);
        AmazonStoreLink = ht.TryGet("AmazonStoreLink", string.Empty);
        AdvertActive = ht.TryGet("AdvertActive", false);
        InviteBonus = ht.TryGet("InviteBonus", false);
        HockeyEnabled = ht.TryGet("HockeyEnabled", false);
        SosEnabled = ht.TryGet("SosEnabled", false);
        SosIp = ht.TryGet("SosIp", string.Empty);
        SosPort = ht.TryGet("SosPort", 0);
        LocalIP = ht.TryGet("LocalIP", string.Empty);
        GraphServers = new List<string>();
        // The Hashtable indexer gives null for a missing key, and the as cast gives null for
        // anything but an array, so in both cases the list stays empty.
        var servers = ht["GraphServers"] as ArrayList;
        if (servers != null)
        {
            foreach (var server in servers)
            {
                // Entries are kept in their string form, so a number in the array becomes its
                // text.
                GraphServers.Add(server.ToString());
            }
        }

        // Taken from the build, so a "Version" key in the file has no effect.
        Version = Application.version;
        Settings = new Settings();
    }

    public string AuthServerUrl { get; set; }
    public string RatingServerUrl { get; set; }
    public string PaymentUrl { get; set; }
    public string AnalyticsUrl { get; set; }
    public string AnalyticsProjectKey { get; set; }
    public bool AnalyticsEnable { get; set; }
    public string AnalyticsSession { get; set; }
    public string ApiVersion { get; set; }
    public string LoginExternId { get; set; }
    public string LoginPrefix { get; set; }
    public string OS { get; set; }
    public TargetPlatform Platform { get; set; }
    public SocialNetworks NetworkType { get; set; }
    public string CommunityUrl { get; set; }
    public string SupportUrl { get; set; }
    public string StoreUrl { get; set; }
    public string GooglePlayLink { get; set; }
    public string AppStoreLink { get; set; }
    public string AmazonStoreLink { get; set; }
    public bool AdvertActive { get; set; }
    public bool InviteBonus { get; set; }
    public bool HockeyEnabled { get; set; }
    public bool SosEnabled { get; set; }
    public string SosIp { get; set; }
    public int SosPort { get; set; }
    public string LocalIP { get; set; }
    /// <summary>
    /// Only the constructor assigns the list, but callers can still add or remove entries.
    /// </summary>
    public List<string> GraphServers { get; private set; }
    public string Version { get; set; }
    public Settings Settings { get; private set; }
}

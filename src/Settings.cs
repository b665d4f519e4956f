/*
 * Holds the player's language, sound and music volumes and two notification flags, loaded from a
 * JSON string under the PlayerPrefs key "settings" when constructed and written back only by
 * SaveSettings. Property setters change memory alone, so callers must call SaveSettings to persist
 * a change.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Player settings: language, sound and music volume, notifications.
/// </summary>
internal class Settings
{
    public bool Ready = false;

    public int[] cods = { 1025, 1026, 1028, 1029, 1030, 1031, 1032, 1033, 1034, 1035, 1036, 1038, 
                             1040, 1041, 1042, 1043, 1044, 1045, 1046, 1048, 1049, 1050, 1053, 1054,
                             1055, 1060, 1062, 1063, 1065, 1066, 2052, 2070, 2074 };
    /// <summary>
    /// -1 is the language value kept when nothing is stored.
    /// </summary>
    private int currentLanguage = -1;
    private float soundValue = 1;
    private float musicValue = 1;
    private bool attackNotification = false;
    private bool generalNotification = false;

    public Settings()
    {
        // If the stored text does not decode to a Hashtable, every field keeps the default written
        // above; otherwise each key read here is passed the field's current value as its fallback.
        object jsonDecoded = JSON.JsonDecode(PlayerPrefs.GetString("settings", string.Empty));
        Hashtable ht = jsonDecoded as Hashtable;
        if (ht != null)
        {
            currentLanguage = ht.TryGet("currentLanguage", currentLanguage);
            soundValue = ht.TryGet("soundValue", soundValue);
            musicValue = ht.TryGet("musicValue", musicValue);
            attackNotification = ht.TryGet("attackNotification", attackNotification);
            generalNotification = ht.TryGet("generalNotification", generalNotification);
        }
        // Set at the end whether or not anything was loaded.
        Ready = true;
    }

    public void SaveSettings()
    {
        Hashtable ht = new Hashtable();
        ht["currentLanguage"] = currentLanguage;
        ht["soundValue"] = soundValue;
        ht["musicValue"] = musicValue;
        ht["attackNotification"] = attackNotification;
        ht["generalNotification"] = generalNotification;
        string json = JSON.JsonEncode(ht);
        // An empty encoding leaves the previously stored string in place.
        if (!string.IsNullOrEmpty(json))
        {
            PlayerPrefs.SetString("settings", json);
        }
    }

    /// <summary>
    /// Not part of the saved JSON, so it starts as false in each new instance.
    /// </summary>
    public bool IsGamecenterAutoSignIn { get; set; }

    public int Language
    {
        get { return currentLanguage; }
        set { currentLanguage = value; }
    }

    public float SoundValue
    {
        get { return soundValue; }
        set { soundValue = value; }
    }

    public float MusicValue
    {
        get { return musicValue; }
        set { musicValue = value; }
    }

    public bool AttackNotification
    {
        get { return attackNotification; }
        set { attackNotification = value; }
    }

    public bool GeneralNotification
    {
        get { return generalNotification; }
        set { generalNotification = value; }
    }
}

/*
 * Holds the current player's profile as static fields shared across the app. DeviceUniqueId
 * returns an id cached in PlayerPrefs; on first use it stores and saves Unity's device identifier.
 */
using UnityEngine;

static class PlayerData
{
	public static string playerName = string.Empty;
	public static string avatarId = "0";
	public static int shield = 0;
	public static int currentIsland = 0;
	public static int level = 0;
	public static string login = string.Empty;
	public static string loginId = string.Empty;

	public static string DeviceUniqueId()
	{
		string id = PlayerPrefs.GetString("DeviceUniqueIdentifier", null);
		// A missing or empty stored value falls back to the system id, which is saved at once so
		// later calls return the same string.
		if (string.IsNullOrEmpty(id))
		{
			id = SystemInfo.deviceUniqueIdentifier;
			PlayerPrefs.SetString("DeviceUniqueIdentifier", id);
			PlayerPrefs.Save();
		}

		return id;
	}
}

/*
 * Plain data for one daily bonus: its type and amount, an optional chest, and the sound, text key
 * and effect to show.
 */
using UnityEngine;

internal class DailyBonusInfo
{
	public DailyBonusType bonusType;

	public int bonusCount;

	public float effectShowTime;

	public DailyBonusChestType chestType = DailyBonusChestType.None;

	public string soundName = string.Empty;

	public string bonusLocKey = string.Empty;

	public string effectName = string.Empty;

	public Vector3 effectPos = Vector3.zero;
}

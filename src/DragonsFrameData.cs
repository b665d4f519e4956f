/*
 * Tracks the dragons frame state: item slots keyed by integer position, one central dragon or egg,
 * and a flag for whether the centre holds an egg. Dragons move between a slot and the centre
 * through the Move methods. EatEgg consumes the central dragon into the slot whose key equals its
 * element's numeric value, applies its upgrade bonus there and sends an analytics event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DragonsFrameData
{
	private List<Dragon.AbilityData> _abilitiesList;

	public bool IsEgg
	{
		get;
		private set;
	}

	public Dictionary<int, DragonsFrameItemData> DragonsDictionary
	{
		get;
		private set;
	}

	public Dragon.DragonData CentralDragonData
	{
		get;
		set;
	}

	/// <summary>
	/// The list is fetched from DragonsManager on first read and cached afterwards.
	/// </summary>
	public List<Dragon.AbilityData> AbilitiesList
	{
		get
		{
			if (this._abilitiesList == null)
			{
				this._abilitiesList = DragonsManager.Instance.AbilitiesList;
			}
			return this._abilitiesList;
		}
		private set
		{
			this._abilitiesList = value;
		}
	}

	public DragonsFrameData(Dictionary<int, Dragon.DragonData> dragonsDictionary, Dragon.DragonData egg)
	{
		this.DragonsDictionary = new Dictionary<int, DragonsFrameItemData>();
		foreach (int current in dragonsDictionary.Keys)
		{
			this.DragonsDictionary.Add(current, new DragonsFrameItemData(dragonsDictionary[current], current));
		}
		// The egg, which may be null, starts in the centre.
		this.OnEgg(egg);
	}

	public void MoveDragonToCenterFrom(int position)
	{
		// Throws if no slot exists at this position; the moved dragon also becomes
		// DragonsManager's selected dragon.
		this.CentralDragonData = this.DragonsDictionary[position].RemoveDragonData();
		this.DragonsDictionary.Remove(position);
		DragonsManager.Instance.SelectedDragon = this.CentralDragonData;
	}

	public DragonsFrameItemData MoveDragonFromCenterTo(int position)
	{
		DragonsFrameItemData dragonsFrameItemData = new DragonsFrameItemData(this.CentralDragonData, position);
		// If the position is already occupied, the new item is returned but not stored, and the
		// centre is still cleared.
		if (!this.DragonsDictionary.ContainsKey(position))
		{
			this.DragonsDictionary.Add(position, dragonsFrameItemData);
		}
		this.CentralDragonData = null;
		return dragonsFrameItemData;
	}

	public void MoveEggToCenter()
	{
		// Only clears the flag; CentralDragonData keeps the egg.
		this.IsEgg = false;
	}

	public void OnEgg(Dragon.DragonData egg)
	{
		this.IsEgg = (egg != null);
		this.CentralDragonData = egg;
	}

	public bool EatEgg()
	{
		if (this.CentralDragonData == null)
		{
			return false;
		}
		DragonsFrameItemData dragonsFrameItemData = null;
		// Slots are looked up by the element's enum value, so this only succeeds when a slot's key
		// matches the element.
		if (!this.DragonsDictionary.TryGetValue((int)this.CentralDragonData.Element, out dragonsFrameItemData))
		{
			return false;
		}
		// The bonus is read before the centre is cleared, then stored on the target dragon.
		EatResult upgradeBonus = this.CentralDragonData.UpgradeBonus;
		this.CentralDragonData = null;
		
		dragonsFrameItemData.Dragon.UpgradeBonus = upgradeBonus;

		switch (upgradeBonus)
		{
		case EatResult.Level:
			// Level is capped at 10, e.g. 9 becomes 10 and 10 stays 10; other bonus values are
			// only recorded.
			dragonsFrameItemData.Dragon.Level = Mathf.Min(dragonsFrameItemData.Dragon.Level + 1, 10);
			break;
		case EatResult.Attack:
			dragonsFrameItemData.Dragon.Attack += 1;
			break;
		case EatResult.Defence:
			dragonsFrameItemData.Dragon.Defence += 1;
			break;
		}
		Hashtable hashtable = new Hashtable();
		hashtable.Add("Dragon", dragonsFrameItemData.Dragon.Element.ToString());
		hashtable.Add("UpgradeType", upgradeBonus.ToString());
		MonoSingleton<AnalyticsManager>.instance.SendEventD2D("DragonsUpgrade", hashtable);
		return true;
	}

	public override string ToString()
	{
		string text = string.Empty;
		foreach (int current in this.DragonsDictionary.Keys)
		{
			// Entries are concatenated with no separator between them.
			text = text + current + "=>" + this.DragonsDictionary[current];
		}
		return string.Format("DragonsDictionary: {0}, IsEgg: {1}, CentralDragonData: {2}", text, this.IsEgg, this.CentralDragonData);
	}
}

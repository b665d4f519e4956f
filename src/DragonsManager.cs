/// <summary>
/// Keeps the client's copy of the player's dragons, the pending egg, ability data and totals,
/// island positions, active battles and the evil-dragon unlock bitmask, all filled from server
/// commands. The constructor registers one handler per command name on the transport, and each
/// handler parses its Hashtable or list body and writes the matching state. Setters on
/// DragonsDictionary, DragonEgg, AbilitiesList and EvilDragonCollection raise the public callbacks,
/// so code that edits the dictionary in place must reassign it or call
/// DragonsDictionaryChangeCommit to notify listeners. Battles expire only when
/// RefreshDragonsBattleInfo is called.
/// </summary>
public class DragonsManager {    
	private System.Collections.Generic.Dictionary<int, Dragon.DragonData> _dragonsDictionary;

	#region Properties

	/// <summary>
	/// Assigning the property, even to the same dictionary, invokes OnDragonsData with the
	/// dictionary and the current egg.
	/// </summary>
	public System.Collections.Generic.Dictionary<int, Dragon.DragonData> DragonsDictionary {
		get {
			return _dragonsDictionary;
		}
		private set {
			_dragonsDictionary = value;
			
			if (this.OnDragonsData != null) {
				OnDragonsData.Invoke(_dragonsDictionary, DragonEgg);
			}
		}
	}
	
	/// <summary>
	/// Reassigns the field to itself only to fire OnDragonsData after callers changed entries in
	/// place.
	/// </summary>
	public void DragonsDictionaryChangeCommit() {
		DragonsDictionary = _dragonsDictionary;
	}

	private Dragon.DragonData _dragonEgg;
	/// <summary>
	/// Setting it fires OnEgg; SaveCentralDragon and SaveDragonsData clear the backing field
	/// directly, so clearing the egg there raises no OnEgg.
	/// </summary>
	public Dragon.DragonData DragonEgg {
		get {
			return _dragonEgg;
		}
		private set {
			_dragonEgg = value;
			if (OnEgg != null) {
				OnEgg.Invoke(value);
			}
		}
	}

	private System.Collections.Generic.List<Dragon.AbilityData> _abilitiesList;
	/// <summary>
	/// Only OnAbilitiesInfo assigns this, which fires OnAbilitiesData with the new list.
	/// </summary>
	public System.Collections.Generic.List<Dragon.AbilityData> AbilitiesList {
		get {
			return _abilitiesList;
		}
		private set {
			_abilitiesList = value;
			if (OnAbilitiesData != null) {
				OnAbilitiesData.Invoke(value);
			}
		}
	}

	/// <summary>
	/// Indexed by the Ability value cast to int, one slot per ability up to ABILITIES_COUNT; null
	/// until the first abilitiesinfo response is handled.
	/// </summary>
	public int[] TotalAbilitiesValues { get; private set; }
	
	/// <summary>
	/// Throws while TotalAbilitiesValues is still null, or for an ability value outside 0 to 9.
	/// </summary>
	public int AbilityBonus(Dragon.Ability abilityType) {
		return TotalAbilitiesValues[(int)abilityType];
	}
	
	//feature - dragons enemies
	public const int ENEMY_ELEMENTS_THRESHOLD = 100;
	//end feature - dragons enemies
	
	// [0;9] - public dragonplaces, 10- central dragon
	public const int OUR_DRAGONS_COUNT = 10;
	public const int MAX_DRAGON_LEVEL = 10;
	public const int DRAGONS_COUNT = 10;
	/// <summary>
	/// Sizes TotalAbilitiesValues and the abilities list, so abilities from the server must have
	/// type values 0 to 9.
	/// </summary>
	public const int ABILITIES_COUNT = 10;
	
	private long _evilDragonCollection;
	/// <summary>
	/// Bit i marks EvilDragonsList[i] as active. Every assignment reruns OnEvilDragonsDataEvent,
	/// which recomputes all Active flags and may send analytics.
	/// </summary>
	public long EvilDragonCollection {
		get {
			return _evilDragonCollection;
		}
		private set {
			_evilDragonCollection = value;		
			OnEvilDragonsDataEvent();
		}
	}
	
	private long _evilDragonCollectionStored;
	/// <summary>
	/// Bits already reported to analytics; its setter raises nothing, so OnAngryDragons can update
	/// it before EvilDragonCollection.
	/// </summary>
	public long EvilDragonCollectionStored {
		get {
			return _evilDragonCollectionStored;
		}
		private set {
			_evilDragonCollectionStored = value;
		}
	}
	
	public System.Collections.Generic.List<Dragon.EvilDragonInfo> EvilDragonsList { get; private set; }

	/// <summary>
	/// One list per index 0 to DRAGONS_COUNT-1 from the requiredlevelsforability response; null
	/// until that arrives.
	/// </summary>
	public System.Collections.Generic.List<int>[] RequiredLevelsForAbility;

	/// <summary>
	/// Set from outside this class; OnDragonLearnAbility adds the learnt ability to whichever
	/// dragon it holds when the reply arrives.
	/// </summary>
	public Dragon.DragonData SelectedDragon;
	
	/// <summary>
	/// Maps an element to an island id, with -1 for elements seen in dragonsinfo that have no
	/// position yet.
	/// </summary>
	public System.Collections.Generic.Dictionary<Dragon.Element, int> DragonPositions = new System.Collections.Generic.Dictionary<Dragon.Element, int>();
	/// <summary>
	/// Battles keyed by DragonBattleInfo.Id; a repeated id replaces the earlier entry.
	/// </summary>
	public System.Collections.Generic.Dictionary<string, Dragon.DragonBattleInfo> DragonAttacks = new System.Collections.Generic.Dictionary<string, Dragon.DragonBattleInfo>();

	#endregion

	#region Callbacks

	/// <summary>
	/// Plain delegates invoked synchronously from the transport handlers; a null delegate is
	/// skipped.
	/// </summary>
	public System.Action<System.Collections.Generic.Dictionary<int, Dragon.DragonData>, Dragon.DragonData> OnDragonsData;
	public System.Action<System.Collections.Generic.List<Dragon.EvilDragonInfo>> OnEvilDragonsData;
	public System.Action<Dragon.DragonData> OnEgg;
	public System.Action<System.Collections.Generic.List<Dragon.AbilityData>> OnAbilitiesData;
	
	/// <summary>
	/// Receives the ability type and dragon id after a learn-ability reply; on a server error the
	/// first argument is the negated error code and the id is -1.
	/// </summary>
	public System.Action<int, int> OnDragonLearntAbility;

	#endregion

	#region Methods
	
	public static DragonsManager Instance;
	
	public DragonsManager ()
	{
		// Handlers are registered once per instance, and the evil dragon list is built here so its
		// bit positions exist before any angrydragons reply.
		Initialize();
	}

	private void Initialize() {
		ClientTransportManager.Instance.Transport.AddCallback("dragonsinfo", OnDragonsInfo);
		ClientTransportManager.Instance.Transport.AddCallback("egginfo", OnNewDragon);
		ClientTransportManager.Instance.Transport.AddCallback("abilitiesinfo", OnAbilitiesInfo);
		ClientTransportManager.Instance.Transport.AddCallback("dragonlearnability", OnDragonLearnAbility);
		ClientTransportManager.Instance.Transport.AddCallback("requiredlevelsforability", OnRequiredLevelsForAbility);
		ClientTransportManager.Instance.Transport.AddCallback("dragonpositioninfo", OnDragonPositionInfo);
		ClientTransportManager.Instance.Transport.AddCallback("battlelist", OnBattleList);
		ClientTransportManager.Instance.Transport.AddCallback("updatebattleinfo", OnUpdateBattleInfo);
		//feature - dragons enemies
		ClientTransportManager.Instance.Transport.AddCallback("angrydragons", OnAngryDragons);
		//end feature - dragons enemies
		ClientTransportManager.Instance.Transport.AddCallback("unlockdragon", OnUnlockDragon);

		InitEvilDragons();
	}

	public void RequestDragonsServerData() {
		ClientTransportManager.SendCommand("getdragonsinfo");
	}

	void OnDragonsDataEvent() {
		if (OnDragonsData != null) {
			OnDragonsData.Invoke(_dragonsDictionary, _dragonEgg);
		}
	}

	void OnEvilDragonsDataEvent() {
		if(EvilDragonsList == null) {
			InitEvilDragons();
		}
		
		for(int i = 0; i < EvilDragonsList.Count; ++i) {
			// Bit i set means entry i is active; a mask of 5 (binary 101) activates entries 0 and
			// 2, the first and third EnemyWater views.
			bool dragonBought = ( _evilDragonCollection & (1L << i) ) == (1L << i);
			EvilDragonsList[i].Active = dragonBought;

			// Analytics
			bool dragonBoughtStored = ( _evilDragonCollectionStored & (1L << i) ) == (1L << i);
			// Analytics fire once per bit that is set now but was not in the stored mask; copying
			// the mask into the stored field afterwards keeps the same bit from reporting twice.
			if(dragonBought && !dragonBoughtStored) {
				System.Collections.Hashtable values = new System.Collections.Hashtable();
				values.Add("Type", EvilDragonsList[i].Element.ToString());
				values.Add("View", EvilDragonsList[i].View.ToString());
				MonoSingleton<AnalyticsManager>.instance.SendEventD2D( "EvilDragonSticker", values );
				

				var planescapeValues = new System.Collections.Generic.Dictionary<string, string>();
				planescapeValues.Add( "Type", EvilDragonsList[i].Element.ToString() + "_" + EvilDragonsList[i].View.ToString() );
				MonoSingleton<AnalyticsManager>.instance.SendEventPlaneScape( "EvilDragonSticker", planescapeValues );

				MonoSingleton<AnalyticsManager>.instance.SendGoogleEvent("Gameplay", "EvilDragonSticker", EvilDragonsList[i].Element.ToString() + "_" + EvilDragonsList[i].View.ToString(), 0L);
			}
		}
		_evilDragonCollectionStored = _evilDragonCollection;
		
		if(OnEvilDragonsData != null) {
			OnEvilDragonsData.Invoke(EvilDragonsList);
		}
	}

	/// <summary>
	/// Replaces the dictionary and drops the egg by writing the fields directly, so neither
	/// OnDragonsData nor OnEgg fires.
	/// </summary>
	public void SaveDragonsData(System.Collections.Generic.Dictionary<int, Dragon.DragonData> dragonsDictionary) {
		_dragonEgg = null;
		_dragonsDictionary = dragonsDictionary;
	}

	private void SendDataToServer() {
		System.Collections.Hashtable hashtable;
		System.Collections.ArrayList resultArray = new System.Collections.ArrayList();
		// Each dragon is wrapped in its own one-key table, so the payload is a JSON array like
		// [{"0":{...}},{"3":{...}}] rather than a single object.
		foreach(int key in DragonsDictionary.Keys) {
			hashtable = new System.Collections.Hashtable();
			hashtable.Add(key.ToString(), DragonsDictionary[key].ToHashtable());
			resultArray.Add(hashtable);
		}
		string dataToSend = JSON.JsonEncode(resultArray);

		UnityEngine.Debug.Log("senddragonsinfo, data = " + dataToSend);

		ClientTransportManager.SendCommand("senddragonsinfo", dataToSend);

	}

	public void SaveCentralDragon() {
		if (DragonEgg == null) {
			return;
		}

		// The egg goes into the lowest key from 0 to DRAGONS_COUNT-1 not yet used; with keys 0, 1
		// and 3 taken it lands at 2.
		if (DragonsDictionary.Count < OUR_DRAGONS_COUNT) {
			int id = -1;
			for(int i=0; i < DRAGONS_COUNT; ++i) {
				if(!DragonsDictionary.ContainsKey(i)) {
					id = i;
					break;
				}
			}
			// Add dragon to first free place
			DragonsDictionary.Add(id,DragonEgg);
		} else {
			// if central place is occupied (we request egg after learning ability)
		}
		// The egg is cleared in both branches without OnEgg, and the reassignment then fires
		// OnDragonsData once.
		_dragonEgg = null;
		DragonsDictionary = _dragonsDictionary;
	}

	private void OnNewDragon(Command cmd) {
		if (cmd == null || string.IsNullOrEmpty(cmd.Json)) {
			return;
		}
		
		// A nonzero error in the body logs a warning and leaves the egg unchanged.
		int result = ParseResponseError(cmd);
		if(result != 0) {
			ILogger.Instance.Send("DragonsManager :: OnNewDragon error = " 
			                        + (Errors)result + ", json = " + cmd.Json, ErrorLevel.warning);
			return;
		}
		System.Collections.Hashtable result_hash = cmd.Body as System.Collections.Hashtable;
		if(result_hash != null) {
			DragonEgg = Dragon.DragonData.Read( result_hash  );
		}
	}

	private void OnDragonsInfo(Command cmd) {
		if (cmd == null || string.IsNullOrEmpty(cmd.Json)) {
			ILogger.Instance.Send("DragonsManager :: OnDragonsInfo, server response is empty!", ErrorLevel.warning);
			return;
		}

		System.Collections.Hashtable result = cmd.Body as System.Collections.Hashtable;

		
		// An array body is only logged; it and an empty table both publish an empty dictionary.
		if (result == null && cmd.Body is System.Collections.IList) {
			ILogger.Instance.Send("DragonsManager :: OnDragonsInfo. Old protocol. Array was found, but hashtable expected!" + cmd.Json, ErrorLevel.warning);
		}
		if (result == null || result.Count < 1) {
			DragonsDictionary = new System.Collections.Generic.Dictionary<int, Dragon.DragonData>(DRAGONS_COUNT);
			return;
		}

		System.Collections.Generic.Dictionary<int, Dragon.DragonData> dictionary = 
			new System.Collections.Generic.Dictionary<int, Dragon.DragonData>(DRAGONS_COUNT);
		
		string data = string.Empty;
		Dragon.DragonData dragonData = null;
		foreach(string key in result.Keys) {
			System.Collections.Hashtable dragon_hashtable = result.TryGet(key, (System.Collections.Hashtable)null);
			if(dragon_hashtable == null) {
				continue;
			}

			int id = -1;
			// The key "eleven" is the central dragon and is stored under OUR_DRAGONS_COUNT (10);
			// every other key must be an integer string, since int.Parse throws otherwise.
			if(key == "eleven") {
				id = OUR_DRAGONS_COUNT;
			} else {
				id = int.Parse(key);
			}
			if(id != -1) {
				dragonData = Dragon.DragonData.Read(dragon_hashtable);
				dictionary.Add(id, dragonData);
				// Elements seen for the first time get position -1 until a dragonpositioninfo
				// reply sets a real island.
				if(!DragonPositions.ContainsKey(dragonData.Element))
					DragonPositions[dragonData.Element] = -1;
				data += "[" + dragonData.ToString() + "], ";
			}
		}
		
		// The new dictionary replaces the old one wholesale and fires OnDragonsData.
		DragonsDictionary = dictionary;
	}

	private void OnAbilitiesInfo(Command cmd) {
		if (cmd == null || string.IsNullOrEmpty(cmd.Json)) {
			return;
		}

		System.Collections.IList result = cmd.Body as System.Collections.IList;
		if (result == null || result.Count < 1) {
			return;
		}
		
		// The totals array is rebuilt for each response, so types absent from this reply read as 0
		// afterwards.
		TotalAbilitiesValues = new int[ABILITIES_COUNT];
		string data = string.Empty;
		Dragon.AbilityData abilityData = null;
		System.Collections.Generic.List<Dragon.AbilityData> abilitiesList = new System.Collections.Generic.List<Dragon.AbilityData>(ABILITIES_COUNT);
		// The foreach casts every element to Hashtable, so a non-table entry throws
		// InvalidCastException.
		foreach(System.Collections.Hashtable hashtable in result) {
			abilityData = Dragon.AbilityData.Read(hashtable);
			if (abilityData == null) {
				continue;
			}

			int totalValue = hashtable.TryGet("totalValue", 0);
			TotalAbilitiesValues[(int)abilityData.AbilityType] = totalValue;

			abilitiesList.Add(abilityData);
			data += "[" + abilityData.ToString() + "], ";
		}
		
		AbilitiesList = abilitiesList;
	}

	private void OnDragonLearnAbility(Command cmd) {
		int result = ParseResponseError(cmd);
		int abilityType = -1;
		int dragonId = -1;
		if(result != 0) {
			ILogger.Instance.Send("DragonsManager :: OnDragonLearnAbility error = " 
			                        + (Errors)result + ", json = " + cmd.Json, ErrorLevel.warning);
			// Negating the code lets listeners tell errors from ability types: error 5 reaches
			// OnDragonLearntAbility as -5 with dragon id -1.
			abilityType = -result;
		} else {
			System.Collections.Hashtable hash = cmd.Body as System.Collections.Hashtable;
			if(hash != null && hash.Count >= 1) {
				abilityType = hash.TryGet("abilityType", -1);
			}
			
			// The ability is added only when the reply carries a non-negative abilityType and a
			// dragon is selected; otherwise dragonId stays -1.
			if(abilityType >= 0 && SelectedDragon != null) {
				SelectedDragon.AddAbility((Dragon.Ability)abilityType);
				dragonId = SelectedDragon.Id;
			}
			
			// Update abilities values
			ClientTransportManager.SendCommand("abilitiesinfo");
			
			// trigger tutorial
			TutorialManager.Instance.CallAdvancedEventState(AdvancedTutorialStates.BuyFirstAbylity, true);
		}
		if(OnDragonLearntAbility != null) {
			OnDragonLearntAbility.Invoke(abilityType, dragonId);
		}
	}
	
	private void OnRequiredLevelsForAbility(Command cmd) {
		System.Collections.Hashtable resultHash = cmd.Body as System.Collections.Hashtable;
		// The array is replaced on every reply; each entry keeps only the items whose text parses
		// as an int, so a list ["3","x",5] becomes [3, 5].
		RequiredLevelsForAbility = new System.Collections.Generic.List<int>[DRAGONS_COUNT];
		for(int i = 0; i < DRAGONS_COUNT; i++) {
			System.Collections.ArrayList tmpList = resultHash.TryGet(i.ToString(), (System.Collections.ArrayList)null);
			System.Collections.Generic.List<int> newResultList = new System.Collections.Generic.List<int>();
			foreach(object item in tmpList) {
				int outNum = 0;
				if(System.Int32.TryParse(item.ToString(), out outNum)) {
					newResultList.Add(outNum);
				}
			}
			RequiredLevelsForAbility[i] = newResultList;
		}
	}

	private void OnBattleList(Command cmd)
	{
		// The dictionary is cleared first, so a null body or one that is not an ArrayList leaves
		// no battles at all.
		DragonAttacks.Clear();
		if(cmd != null && cmd.Body != null) {
			var resultArray = (cmd.Body as System.Collections.ArrayList);
			if(resultArray == null)
				return;
			foreach(var item in resultArray) {
				var hashtable = item as System.Collections.Hashtable;
				if(hashtable != null) {
					Dragon.DragonBattleInfo DragonBattleInfo = Dragon.DragonBattleInfo.Read(hashtable);
					DragonAttacks[DragonBattleInfo.Id] = DragonBattleInfo;
				}
			}
		}
	}

	private void OnUpdateBattleInfo(Command cmd)
	{
		// Adds or replaces a single battle without touching the others.
		if(cmd != null && cmd.Body != null) {
			var result = cmd.Body as System.Collections.Hashtable;
			if(result != null) {
				Dragon.DragonBattleInfo DragonBattleInfo = Dragon.DragonBattleInfo.Read(result);
				DragonAttacks[DragonBattleInfo.Id] = DragonBattleInfo;
			}
		}
	}

	//feature - dragons enemies
	private void OnAngryDragons(Command cmd)
	{
		if(cmd != null && cmd.Body != null) {
			var result = cmd.Body as System.Collections.Hashtable;
			if(result != null) {
				// Both masks arrive as strings and are parsed as long; text that fails to parse
				// counts as 0.
				var val = result.TryGet("angrydragons", "0");
				var prev = result.TryGet("angrydragonsPrev", "0");
				long dragons = 0L;
				long prevDragons = 0L;
				if(!long.TryParse(val, out dragons))
					dragons = 0L;
				if(!long.TryParse(prev, out prevDragons))
					prevDragons = 0L;
				// Bits are only ever added by OR. The stored mask is updated first, so the
				// collection setter that runs next reports analytics only for bits absent from
				// both; prev 1 and val 3 report just entry 1, the second EnemyWater view.
				EvilDragonCollectionStored |= prevDragons;
				EvilDragonCollection |= dragons;
			}
		}
	}
	//end feature - dragons enemies

	private void OnUnlockDragon(Command cmd)
	{
		if(cmd != null && !string.IsNullOrEmpty(cmd.Json)) {
			var hashtable = cmd.Body as System.Collections.Hashtable;
			// Only a success reply changes state: the dragon's LockTime drops to 0 and reassigning
			// the dictionary fires OnDragonsData; an unknown id changes nothing.
			bool success = hashtable.TryGet("success", false);
			if(success) {
				int dragonId = hashtable.TryGet("id", -1);
				Dragon.DragonData dragonData = null;
				if(DragonsDictionary.TryGetValue(dragonId, out dragonData)) {
					dragonData.LockTime = 0;
					DragonsDictionary = _dragonsDictionary;
				}
			}
		}
	}
	
	private void OnDragonPositionInfo(Command cmd)
	{
		if(cmd != null && cmd.Body != null) {
			var resultArray = (cmd.Body as System.Collections.ArrayList);
			if(resultArray == null)
				return;
			foreach(var item in resultArray) {
				var hashtable = item as System.Collections.Hashtable;
				if(hashtable != null) {
				// Entries without DragonType are skipped; a missing IslandId is stored as -1.
				int type = hashtable.TryGet("DragonType", -1);
				int id = hashtable.TryGet("IslandId", -1);
					
				if(type != -1)
					DragonPositions[(Dragon.Element)type] = id;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the element, as an int, of the first entry whose island matches, or -1 if none;
	/// searching for -1 can match an element that only has the placeholder position.
	/// </summary>
	public int GetDragonPositionByIslandId(int id) {
		foreach(Dragon.Element key in DragonPositions.Keys) {
			if(DragonPositions[key] == id) {
				return (int)key;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// Returns -1 both for unknown elements and for those still at the placeholder.
	/// </summary>
	public int GetIslandPositionByDragonType(Dragon.Element type) {
		if(DragonPositions.ContainsKey(type))
			return DragonPositions[type];
		else 
			return -1;
	}	

	//* Helper methods */
	private int ParseResponseError(Command cmd)
	{
		// Default value for serverside
		int result = 0;
		// The error is read only from a non-empty Hashtable body; any other body counts as success
		// (0).
		System.Collections.Hashtable hash = cmd.Body as System.Collections.Hashtable;
		if(hash != null) {
			if(hash.Count >= 1) {
				result = hash.TryGet("error", 0);
			}
		}
		
		return result;
	}

	public Dragon.DragonBattleInfo GetBattleInfoByIslandId(int id)
	{
		// Matches only battles where the local player, by PlayerData.loginId, is the target and
		// the target island equals id.
		foreach(var battleInfo in DragonAttacks.Values) {
			if(battleInfo.TargetProfile.Login == PlayerData.loginId && battleInfo.TargetIslandId == id)
				return battleInfo;
		}
		return null;
	}

	public Dragon.DragonBattleInfo GetBattleInfoByDragonElement(Dragon.Element type)
	{
		foreach(var battleInfo in DragonAttacks.Values) {
			Dragon.DragonData dragonData = null;
			// The player's own dragon is taken from whichever role their login fills, target
			// first, then friend 1, friend 2 and random; a battle where they fill no role is
			// passed over.
			if(battleInfo.TargetProfile.Login == PlayerData.loginId)
				dragonData = battleInfo.TargetDragon;
			else if(battleInfo.Friend1Profile != null && battleInfo.Friend1Profile.Login == PlayerData.loginId)
				dragonData = battleInfo.Friend1Dragon;
			else if(battleInfo.Friend2Profile != null && battleInfo.Friend2Profile.Login == PlayerData.loginId)
				dragonData = battleInfo.Friend2Dragon;
			else if(battleInfo.RandomProfile != null && battleInfo.RandomProfile.Login == PlayerData.loginId)
				dragonData = battleInfo.RandomDragon;
			
			if(dragonData != null && dragonData.Element == type) {
				return battleInfo;
			}
		}
		return null;
	}

	public void RefreshDragonsBattleInfo()
	{
		// Expired ids are collected first because removing from the dictionary while enumerating
		// its Values would throw InvalidOperationException.
		var removeList = new System.Collections.Generic.List<string>();
		foreach(var battleInfo in DragonAttacks.Values) {
			if(battleInfo.AttackTime <= UnityEngine.Time.time) {
				removeList.Add(battleInfo.Id);
			}
		}
		for(var i = 0; i < removeList.Count; ++i) {
			DragonAttacks.Remove(removeList[i]);
		}
	}
	
	//feature - dragons enemies
	private void InitEvilDragons()
	{
		// Built once; the order of the 50 entries fixes which bit of the evil dragon masks each
		// one uses, so entries must not be reordered or inserted in the middle.
		if(EvilDragonsList != null) return;
		
		EvilDragonsList = new System.Collections.Generic.List<Dragon.EvilDragonInfo>{
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyWater, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyWater, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyWater, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyWater, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyWater, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyIce, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyIce, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyIce, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyIce, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.EnemyIce, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireGas, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireGas, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireGas, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireGas, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireGas, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.GasSpikes, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.GasSpikes, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.GasSpikes, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.GasSpikes, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.GasSpikes, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireExplosion, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireExplosion, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireExplosion, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireExplosion, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.FireExplosion, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.SpikesReflection, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.SpikesReflection, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.SpikesReflection, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.SpikesReflection, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.SpikesReflection, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.ReflectionExplosion, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.ReflectionExplosion, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.ReflectionExplosion, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.ReflectionExplosion, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.ReflectionExplosion, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.VampireFear, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.VampireFear, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.VampireFear, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.VampireFear, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.VampireFear, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathVampire, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathVampire, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathVampire, View = 3},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathVampire, View = 4},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathVampire, View = 5},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathFear, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathFear, View = 2},
			
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathFireFearVampire, View = 1},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathFireFearVampire, View = 2},
			new Dragon.EvilDragonInfo{Element = Dragon.Element.DeathFireFearVampire, View = 3},
		};
	}


	//end feature - dragons enemies

	#endregion	

	~DragonsManager() {
		// The finalizer runs on the garbage collector's finalizer thread at an unpredictable time.
		ILogger.Instance.Send("~DragonsManager");
	}
}

/*
 * Holds one dragon's identity, element, combat stats, lock time, learnt abilities and upgrade
 * result. Read builds an instance from a server Hashtable, and ToHashtable and ToJSON go the other
 * way using the same key names for the fields they write. DragonsManager keeps these in its dragon
 * dictionary, its egg slot and its battle records, and changes LockTime and the ability list in
 * place.
 */
namespace Dragon
{
	public class DragonData {
		public DragonData(
		        int id, 
		        int level, 
		        int attack, 
		        int defence, 
		        Element element,
		        int maxAbilitiesCount,
		        int viewid, int maxAttack, int maxDefence, int lockTime) 
		{
			this.Id = id;
			this.Level = level;
			this.ViewId = viewid;
			this.Attack = attack;
			this.Defence = defence;
			this.MaxAttack = maxAttack;
			this.MaxDefence = maxDefence;
			this.Element = element;
			this.MaxAbilitiesCount = maxAbilitiesCount;
			this.LockTime = lockTime;
			// ABILITIES_COUNT only presizes the list; its length is not capped by it.
			this.Abilities = new System.Collections.Generic.List<Ability>(DragonsManager.ABILITIES_COUNT);
		}
		
		public int Id {get; private set;}
		
		public Element Element {get; private set;}
		public int Defence {get; set;}
		public int Attack {get; set;}
		public int MaxDefence {get; set;}
		public int MaxAttack {get; set;}
		public int Level {get; set;}
		public int ViewId { get; set; }
		public int MaxAbilitiesCount {get; private set;}
		public int LockTime { get; set; }
		
		#region Abilities
		
		public System.Collections.Generic.List<Ability> Abilities { get; private set; }
		
		public void AddAbility(Ability ability) {
			Abilities.Add(ability);
		}
		
		#endregion

		#region static methods
		
		// Parse from hash
		public static DragonData Read( System.Collections.Hashtable hashtable ) {
			int id = hashtable.TryGet("Id", 0);
			int level = hashtable.TryGet("Level", 0);
			int viewId = hashtable.TryGet("ViewId", 0);
			int attack = hashtable.TryGet("Attack", 0);
			int defence = hashtable.TryGet("Defence", 0);

			int maxAttack = hashtable.TryGet("MaxAttack", 0);
			int maxDefence = hashtable.TryGet("MaxDefence", 0);
			

			int element = hashtable.TryGet("Element", 0);
			int maxAbilitiesCount = hashtable.TryGet("MaxAbilitiesCount", 0);

			var lockTime = hashtable.TryGet("lockTime", 0);

			// Abilities arrive as an ArrayList; each item is turned to text and parsed as an int,
			// so an item whose text is not a whole number, such as "3.5", is skipped rather than
			// failing the whole read.
			var list = hashtable.TryGet<System.Collections.ArrayList>("Abilities",null);
			
			DragonData dragonData = new DragonData(id, level, attack, defence, (Element)element, maxAbilitiesCount, viewId, maxAttack, maxDefence, lockTime);
			
			if(list != null && list.Count > 0)
				foreach(var item in list) {
					int value = 0;
					if(int.TryParse(item.ToString(), out value)) {
						dragonData.AddAbility((Ability)value);
					}
				}
					
			// eatResult has no constructor parameter, so it is stored after construction in the
			// public UpgradeBonus field.
			int eatResult = hashtable.TryGet("eatResult", 0);
			dragonData.UpgradeBonus = (EatResult)eatResult;

			return dragonData;
		}
		#endregion

		/// <summary>
		/// Stays at the EatResult value 0 unless Read sets it.
		/// </summary>
		public EatResult UpgradeBonus;

		#region instance methods
		
		public string ToJSON() {
			System.Collections.Hashtable hash = ToHashtable();
			
			return JSON.JsonEncode(hash);
		}
		
		public System.Collections.Hashtable ToHashtable() {
			System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
			
			hashtable.Add("Id", Id);
			hashtable.Add("Level", Level);
			hashtable.Add("Attack", Attack);
			hashtable.Add("Defence", Defence);
			hashtable.Add("Element", (int)Element);
			
			// Only Id, Level, Attack, Defence, Element and Abilities are written; Element goes out
			// as its int value, the same form Read parses.
			hashtable.Add("Abilities", Abilities.ToArray());
			
			return hashtable;
		}

		public override string ToString() {
			// Each ability is followed by ", ", so two abilities A and B print as "A, B, "; an
			// empty list prints "none.".
			string abilitiesString = string.Empty;
			if(Abilities != null && Abilities.Count > 0) {
				foreach(var item in Abilities) {
					abilitiesString += item.ToString() + ", ";
				}
			} else {
				abilitiesString = "none.";
			}
			return string.Format("DragonData Id: {5}, Element: {0}, Defence: {1}, Attack: {2}, Level: {3}, MaxAbilitiesCount: {6}, Abilities: {4}", Element, Defence, Attack, Level, abilitiesString, Id, MaxAbilitiesCount);
		}
		#endregion
	}
}

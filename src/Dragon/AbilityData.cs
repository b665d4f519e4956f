/*
 * Holds one ability's type, bonus value, price and level as read-only values built from a server
 * Hashtable; DragonsManager.OnAbilitiesInfo builds one per list entry.
 */
namespace Dragon
{
	public class AbilityData {
		public AbilityData(Ability abilityType, int bonusValue, int price, int level) {
			this.AbilityType = abilityType;
			this.BonusValue = bonusValue;
			this.Price = price;
			this.Level = level;
		}

		#region Properties
		
		public Ability AbilityType {get; private set;}
		public int BonusValue {get; private set;}
		public int Price {get; private set;}
		public int Level {get; private set;}
		
		#endregion Properties
		

		#region static methods
		
		/// <summary>
		/// A null table yields null, which OnAbilitiesInfo skips; each key is read with 0 as its
		/// fallback, so a missing "type" maps to the Ability value 0.
		/// </summary>
		public static AbilityData Read( System.Collections.Hashtable hashtable ) {
			if(hashtable == null) {
			    return null;
			}

			int bonusValue = hashtable.TryGet("value", 0);
			int price = hashtable.TryGet("price", 0);
			int type = hashtable.TryGet("type", 0);
			int level = hashtable.TryGet("level", 0);
			
			return new AbilityData((Ability)type, bonusValue, price, level);
		}
		#endregion Methods

		#region advanced instance methods

		public override string ToString() {
			return string.Format("AbilityType: {0}, BonusValue: {1}, Price: {2}", AbilityType, BonusValue, Price);
		}
		#endregion Methods
	}
}

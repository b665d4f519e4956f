/*
 * Describes one dragon battle as sent by the server: a timer, an optional attacking PvE dragon,
 * the target player's profile, island and dragon, and three helper slots (two friends and one
 * random player), each a profile plus a dragon. Read is the only way to build one, since the
 * constructor is private. Most profile and dragon fields arrive as JSON strings nested inside the
 * outer table and are decoded here. DragonsManager stores the results in DragonAttacks keyed by Id
 * and drops them once AttackTime passes.
 */
namespace Dragon
{
	public class DragonBattleInfo
	{
		/// <summary>
		/// Private so every instance comes from Read.
		/// </summary>
		private DragonBattleInfo()
		{
		}

		/// <summary>
		/// Absolute Unity time at which the battle is due, not a duration; see Read.
		/// </summary>
		public System.Single AttackTime { get; private set; }

		public System.Int32 InviteCount { get; set; }

		public string Id { get; private set; }

		public Dragon.DragonData DragonAttacker { get; private set; }

		public AvatarFrameData TargetProfile { get; private set; }

		public System.Int32 TargetIslandId { get; private set; }

		public Dragon.DragonData TargetDragon { get; set; }

		public AvatarFrameData Friend1Profile { get; private set; }

		public Dragon.DragonData Friend1Dragon { get; private set; }

		public AvatarFrameData Friend2Profile { get; private set; }

		public Dragon.DragonData Friend2Dragon { get; private set; }

		public AvatarFrameData RandomProfile { get; private set; }

		public Dragon.DragonData RandomDragon { get; private set; }

		public static DragonBattleInfo Read(System.Collections.Hashtable hashtable)
		{
			var battleId = hashtable.TryGet("battleId", string.Empty);
			// Seconds remaining, turned into an absolute AttackTime below: timeleft 30 read when
			// Time.time is 100.5 gives AttackTime 130.5, and RefreshDragonsBattleInfo removes the
			// battle once Time.time reaches that.
			var timeLeft = hashtable.TryGet("timeleft", 0);

			// A PveDragonId of -1 means no attacker; otherwise the attacker is built from the id,
			// view and element alone, with -1 or 0 for every other stat, and the element falls
			// back to ENEMY_ELEMENTS_THRESHOLD (100).
			var pveDragonId = hashtable.TryGet("PveDragonId", -1);
			var pveDragonViewId = hashtable.TryGet("PveDragonViewId", -1);
			var pveDragonElement = hashtable.TryGet("PveDragonElement", DragonsManager.ENEMY_ELEMENTS_THRESHOLD);

			var targetIslandId = hashtable.TryGet("targetIslandId", -1);

			var inviteCount = hashtable.TryGet("inviteCount", 0);

			// Each profile is a JSON string inside the table; a decode result that is not a
			// Hashtable becomes null through the as cast, and the matching property then stays
			// null.
			var targetProfile = JSON.JsonDecode(hashtable.TryGet<string>("targetProfile", string.Empty))
			    as System.Collections.Hashtable;
			var targetDragonProfile = JSON.JsonDecode(hashtable.TryGet<string>("targetDragonProfile", string.Empty))
			    as System.Collections.Hashtable;

			var friend1Profile = JSON.JsonDecode(hashtable.TryGet<string>("friend1Profile", string.Empty))
			    as System.Collections.Hashtable;
			var friend1DragonProfile = JSON.JsonDecode(hashtable.TryGet<string>("friend1DragonProfile", string.Empty))
			    as System.Collections.Hashtable;

			var friend2Profile = JSON.JsonDecode(hashtable.TryGet<string>("friend2Profile", string.Empty))
			    as System.Collections.Hashtable;
			var friend2DragonProfile = JSON.JsonDecode(hashtable.TryGet<string>("friend2DragonProfile", string.Empty))
			    as System.Collections.Hashtable;

			var randomProfile = JSON.JsonDecode(hashtable.TryGet<string>("randomProfile", string.Empty))
			    as System.Collections.Hashtable;
			var randomDragonProfile = JSON.JsonDecode(hashtable.TryGet<string>("randomDragonProfile", string.Empty))
			    as System.Collections.Hashtable;



			// Each profile and each dragon is checked on its own, so a slot can end up with a
			// profile but no dragon, or the reverse.
			var registerStatus = new DragonBattleInfo()
			{
				Id = battleId,
				AttackTime = UnityEngine.Time.time + timeLeft,
				InviteCount = inviteCount,
				DragonAttacker = pveDragonId == -1 ? null : new DragonData(pveDragonId, -1, -1, -1,
				                                                           (Element)pveDragonElement, 0, pveDragonViewId, -1, -1, 0),
				TargetIslandId = targetIslandId,
				TargetProfile = targetProfile == null ? null : new AvatarFrameData(targetProfile),
				TargetDragon = targetDragonProfile == null ? null : DragonData.Read(targetDragonProfile),
				Friend1Profile = friend1Profile == null ? null : new AvatarFrameData(friend1Profile),
				Friend1Dragon = friend1DragonProfile == null ? null : DragonData.Read(friend1DragonProfile),
				Friend2Profile = friend2Profile == null ? null : new AvatarFrameData(friend2Profile),
				Friend2Dragon = friend2DragonProfile == null ? null : DragonData.Read(friend2DragonProfile),
				RandomProfile = randomProfile == null ? null : new AvatarFrameData(randomProfile),
				RandomDragon = randomDragonProfile == null ? null : DragonData.Read(randomDragonProfile)

			};

			return registerStatus;
		}
	}
}

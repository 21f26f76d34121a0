/*
 * Data holder for one damage result: integer amounts for HP, MP and four equipment slots,
 * inflicted and cured state-change lists (created empty) and flags.
 */
using System.Collections.Generic;
using ValsaRel;

namespace PrineFen
{
	public class Damage
	{
		public int HpDamage;
		public int MpDamage;
		public int WeaponDamage;
		public int ArmorDamage;
		public int ShieldDamage;
		public int HelmetDamage;
		public List<StateChange> inflictedStates;
		public List<StateChange> curedStates;
		public bool miss;
		public bool dodged;
		public int chance;
		public bool counterattack;
		
		public Damage()
		{
			this.inflictedStates = new List<StateChange>();
			this.curedStates = new List<StateChange>();
		}
	}
}

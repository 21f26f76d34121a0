using System.Collections.Generic;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// A snapshot of a Party for the save file; Party(PartySavedata, Game) rebuilds it. The
	/// parameterless constructor is for XML serialization.
	/// </summary>
	public class PartySavedata
	{
		public int id;
		public string name;
		public GameMode type;
		public string iconName;
		public int gold;
		public PartyControl partyControl;
		public List<CharacterSavedata> characterDataList;
		public List<EquipmentItemSavedata> equipmentItemSavedataList;

		public PartySavedata() {}

		/// <summary>
		/// Stored items only; equipped ones travel with their characters.
		/// </summary>
		public PartySavedata(Party party)
		{
			this.id = party.id;
			this.name = party.name;
			this.type = party.type;
			this.iconName = party.iconName;
			this.gold = party.gold;
			this.partyControl = party.partyControl;
			this.characterDataList = party.GetCharacterDataList();
			this.equipmentItemSavedataList = new List<EquipmentItemSavedata>();
			foreach (Weapon weapon in party.inventory.Weapons)
				this.equipmentItemSavedataList.Add(new EquipmentItemSavedata(weapon.id, weapon.health, weapon.EquipmentType()));
			foreach (Protection protection in party.inventory.Protections)
				this.equipmentItemSavedataList.Add(new EquipmentItemSavedata(protection.id, protection.health, protection.EquipmentType()));
		}
	}
}

using System.Collections.Generic;
using System.Xml.Serialization;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// Inventory of weapons and protections.
	/// </summary>
	public class Inventory
	{
		// Public properties
        public List<Weapon> Weapons { get {return this.weapons;} }
        public List<Protection> Protections { get {return this.protections;} }

		private List<Weapon> weapons;
		private List<Protection> protections;
		
		/// <summary>
		/// GetProtections reuses this single list and returns it. The next call overwrites a list a
		/// caller still holds.
		/// </summary>
		private List<Protection> filteredProtections;

		// Public methods
		/// <summary>
		/// Returns all protections for specified equipmentType.
		/// </summary>
		/// <param name="equipmentType">An equipmentType</param>
		/// <returns>Returns all protections for specified equipmentType.</returns>
        public List<Protection> GetProtections(EquipmentType equipmentType)
		{
			this.filteredProtections.Clear();
            foreach (Protection protection in this.protections)
                if (protection.EquipmentType() == equipmentType)
					this.filteredProtections.Add(protection);
			return this.filteredProtections;
		}
				
		/// <summary>
		/// Constructs an Inventory object.
		/// </summary>
		public Inventory()
		{
			this.weapons = new List<Weapon>();
			this.protections = new List<Protection>();
			this.filteredProtections = new List<Protection>();
		}

		/// <summary>
		/// Removes an item from inventory.
		/// </summary>
		/// <param name="equipmentObject">An item of Weapon or Protection class.</param>
		public void Remove(EquipmentItem equipmentObject) 
		{
			// Anything not typed Weapon must be a Protection, or the cast throws.
			if (equipmentObject.EquipmentType() == EquipmentType.Weapon)
                this.weapons.Remove((Weapon)equipmentObject);
			else
                this.protections.Remove((Protection)equipmentObject);
		}
		
		/// <summary>
		/// Removes first item equal to an item from inventory.
		/// </summary>
		/// <param name="equipmentObject">An item of Weapon or Protection class. As Player.RightWeapon, i.e.</param>
		public void RemoveLike(EquipmentItem equipmentObject) 
		{
			// This matches by id and health rather than reference, so an equipped copy removes an
			// equal inventory item. Only the first match is removed, and nothing happens if none
			// match.
			if (equipmentObject.EquipmentType() == EquipmentType.Weapon)
			{
				Weapon weaponToRemove = null;
				foreach (Weapon weapon in this.weapons)
				{
					if (((EquipmentItem)weapon).id == ((EquipmentItem)equipmentObject).id
					    && ((EquipmentItem)weapon).health == ((EquipmentItem)equipmentObject).health)
					{
						weaponToRemove = (Weapon)weapon;
						break;
					}
				}
				if (weaponToRemove != null)
					this.weapons.Remove(weaponToRemove);
			}
			else
			{
				Protection protectionToRemove = null;
				foreach (Protection protection in this.protections)
				{
					if (((EquipmentItem)protection).id == ((EquipmentItem)equipmentObject).id
					    && ((EquipmentItem)protection).health == ((EquipmentItem)equipmentObject).health)
					{
						protectionToRemove = (Protection)protection;
						break;
					}
				}
                if (protectionToRemove != null)
					this.protections.Remove(protectionToRemove);
			}
		}
		
		/// <summary>
		/// Adds an item to the inventory.
		/// </summary>
		/// <param name="equipmentObject">An item of Weapon or Protection class.</param>
		public void Add(EquipmentItem equipmentObject) 
		{
            if (equipmentObject.EquipmentType() == EquipmentType.Weapon)
				this.weapons.Add((Weapon)equipmentObject);
			else
				this.protections.Add((Protection)equipmentObject);
		}
		
		/// <summary>
		/// Checks quantity of specified item.
		/// </summary>
		/// <param name="data">An itemData item.</param>
		/// <returns>Quantity of specified item.</returns>
		public int Amount(EquipmentItemData data)
		{
			int amount = 0;
			// Amount counts items by id only, so items with different health count as the same
			// item.
			if (data.type == EquipmentType.Weapon)
			{
				foreach (Weapon weapon in this.weapons)
					if (weapon.id == ((WeaponData)data).id)
						amount++;
			}
			else
			{
				foreach (Protection protection in this.protections)
					if (protection.id == ((ProtectionData)data).id)
						amount++;
			}
			return amount;
		}
	}
}

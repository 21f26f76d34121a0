/*
 * Holds one equipment item's id, health and type, and writes them to or reads them from a network
 * message as three integers (type cast to int); Deserialize reads in the same order Serialize
 * writes.
 */
using ValsaRel;
using BelveVik;

namespace PrineFen
{
	public class EquipmentItemSavedata
	{
		public int id;
		public int health;
		public EquipmentType equipmentType;

		
		public EquipmentItemSavedata() {}

		public EquipmentItemSavedata(int id, int health, EquipmentType equipmentType)
		{
			this.id = id;
			this.health = health;
			this.equipmentType = equipmentType;
		}



		public void Serialize(NetMessage msg)
		{
			msg.Write(id);
			msg.Write(health);
			msg.Write((int)equipmentType);
		}

		public void Deserialize(NetMessage inc)
		{
			id = inc.ReadInt32();
			health = inc.ReadInt32();
			equipmentType = (EquipmentType)inc.ReadInt32();
		}
	}
}

using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// A character's place for one piece of equipment; equippedObject is null when it is empty.
    /// </summary>
    public class EquipmentSlot
    {
        public EquipmentType equipType;
        public EquipmentItem equippedObject;
        public string slotName;

        public EquipmentSlot()
        {
        }

        public EquipmentSlot(EquipmentType equipType, EquipmentItem equippedObject, string slotName)
        {
            this.equipType = equipType;
            this.equippedObject = equippedObject;
            this.slotName = slotName;
        }
    }
}

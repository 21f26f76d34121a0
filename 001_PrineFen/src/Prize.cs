/*
 * Value pair of an equipment type and an equipment id.
 */
using ValsaRel;


namespace PrineFen
{
    public struct Prize
    {
        
        public EquipmentType equipmentType;
        public int equipmentId;

    }
}

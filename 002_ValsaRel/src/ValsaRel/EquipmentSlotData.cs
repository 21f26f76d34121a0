namespace ValsaRel
{
    public class EquipmentSlotData
    {
	    /// <summary>
	    /// type decides how secondaryId is read.
	    /// </summary>
	    public EquipmentType type;
	    public int secondaryId;	// equipmentId or weaponCategory
							    // if equipmentId = -1 then EMPTY
    }
}

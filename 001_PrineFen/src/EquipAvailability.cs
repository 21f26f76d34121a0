/*
 * Three equip states; None is 0 and so the default.
 */
namespace PrineFen
{
	public enum EquipAvailability
	{
		None, CanEquip, CannotEquip
	}
}

/*
 * Lists eighteen popup animation kinds, valued from HPDamage (0) to Cast (17).
 */
namespace PrineFen
{
	public enum PopupAnimationType
	{
		HPDamage,
		MPDamage,
		StateAdd,
		StateRemove,
		Miss,
		Dodged,
		Exp,
		Indicator,
		LevelUp,
		LevelUpEffect,
		Support,
		Counterattack,
		WeaponDamage, 
		ArmorDamage,
		ShieldDamage,
		HelmetDamage,
		Equip,
		Cast
	}
}

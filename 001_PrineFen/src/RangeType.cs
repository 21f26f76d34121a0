/*
 * Two range kinds: Weapon (0) and Skill (1).
 */
namespace PrineFen
{
   	public enum RangeType
	{
        Weapon,
        Skill
	}
}

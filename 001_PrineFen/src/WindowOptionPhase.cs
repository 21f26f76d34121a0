/*
 * Two phases, Select (0) and Set (1), matching WindowKeysPhase.
 */
namespace PrineFen
{
	public enum WindowOptionPhase
	{
		Select,
		Set
	}
}

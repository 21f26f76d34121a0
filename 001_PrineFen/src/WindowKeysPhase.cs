/*
 * Two phases, Select (0) and Set (1), matching WindowOptionPhase.
 */
namespace PrineFen
{
	public enum WindowKeysPhase
	{
		Select,
		Set
	}
}

/*
 * Three map kinds: Local 0, Campaign 1 and Online 2.
 */
namespace PrineFen
{
	public enum MapType
	{
		Local, Campaign, Online
	}
}

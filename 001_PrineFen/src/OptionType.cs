/*
 * Four option kinds, Numeric 0 through Password 3, in declared order.
 */
namespace PrineFen
{
	public enum OptionType
	{
		Numeric, StringList, String, Password
	}
}

/*
 * Two mouse buttons: Left is 0 and Right is 1.
 */
namespace PrineFen
{
	public enum MouseButtons
	{
		Left, Right
	}
}

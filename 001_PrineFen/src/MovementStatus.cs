/*
 * Eight movement states; the four Moving values follow Up, Left, Down, Right.
 */
namespace PrineFen
{
	public enum MovementStatus
	{
		Idle, Action, Guard, RawMove, MovingUp, MovingLeft, MovingDown, MovingRight
	}
}

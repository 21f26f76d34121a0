namespace PrineFen
{
	/// <summary>
	/// The number of each command indexes the parallel tables in Input (commandKeys,
	/// commandButtons, mouseButtons), and Input.Rotate relies on the blocks of four running up,
	/// left, down, right. SceneKeyboard names its bindings after the WindowKeys labels.
	/// </summary>
	public enum Command
	{
		Up, Left, Down, Right,
		DUp, DLeft, DDown, DRight,
		LTUp, LTLeft, LTDown, LTRight,
		A, B, X, Y,
		LT, RT, LB, RB,
		Up2, Left2, Down2, Right2,
		Start,
		Select = A, Summary = B, Tent = X,
		Cancel = LT, Camera = Up2, Zoom = RT, Rotate = Left2,
		Audit = LB, Shop = Down2, Status = RB, Recruit = Right2,
		Fullscreen = Start
	}
}

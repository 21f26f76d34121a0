namespace PrineFen
{
	/// <summary>
	/// Sent over the network as its integer value.
	/// </summary>
	public enum BattleActionType
	{
		Attack, Skill, Guard, Equip, Skip, Quit
	}
}

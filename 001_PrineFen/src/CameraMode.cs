/*
 * Five camera modes, valued 0 to 4 in the order listed.
 */
namespace PrineFen
{
	public enum CameraMode
	{
		Free, Target, ActiveBattler, ActiveBattlerNoHeight, AreaCenter
	}
}

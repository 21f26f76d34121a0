/*
 * Three camera speeds, from Instant (0) to Slow (2).
 */
namespace PrineFen
{
	public enum CameraSpeed
	{
		Instant, Fast, Slow
	}
}

namespace PrineFen
{
	/// <summary>
	/// The battle members are named after the tilesets (a battle parses the tileset name) and
	/// their values index Database.battleSongs.
	/// </summary>
	public enum MusicType
	{
		Grassland, Sand, Interior, Menu
	}
}

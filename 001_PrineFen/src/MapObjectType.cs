namespace PrineFen
{
	/// <summary>
	/// The first four values double as the tile layers of map data (0 tile, 1 object, 2 spawn
	/// position, 3 unpassable position); the map editor cycles through them.
	/// </summary>
	public enum MapObjectType
	{
		Tile, Object, SpawnPosition, UnpassablePosition,
		Unpassable = UnpassablePosition,
		AreaIndicator, AreaIndicatorFront, RangeIndicator, SupportIndicator,
		Destructible, ObjectPreview, TilePreview, Cover, AnimationPivot
	}
}

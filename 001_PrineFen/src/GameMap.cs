/*
 * Holds one isometric map with its ground tiles, placed objects, destructibles, characters,
 * projectiles, animations and indicator sprites, plus the camera that views them. Initialize
 * builds a sprite for every cell from the MapData and records spawn and forced-unpassable cells.
 * The editing methods change those sprites and lists, and UpdateMapData writes them back into the
 * same MapData and validates the result. Most sprites are also registered in the private
 * Components list, which Update and Draw walk after the per-kind refreshes have recomputed screen
 * positions for the current camera. The movement and range queries share one distance matrix,
 * dmap, which every search resets through InitializeDistanceMap, so a caller must read a result
 * before the next search runs. Many queries cast the scene to SceneBattle and so only work during
 * a battle.
 */
using ValsaRel;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Text;

namespace PrineFen
{
    /// <summary>
    /// The GameMap is the core class of the game engine. It contains all the data needed to draw and play on the game
    /// Map is comprised of tiles and objects Graphical representations of map are drawn recursivelly from back to front by height (IsoHeight)
    /// </summary>
    public class GameMap : DrawableGameComponent
    {
        // Extra Z tweaks: The lower the z, the higher it is depth wise
        public const int MapGraphicsZ = 230000; // First level: Map tiles, objects, and projectiles
        public const int PopupAnimationZ = 220000; // Second level: Special target highliging effect from skills/projectiles
        public const int LifeBarZOffset = 218000; // Second level+10: Life Bars on top of characters
        /// <summary>
        /// stateZOffset and defensiveStanceIndicatorZOffset lie numerically between LifeBarZOffset
        /// (218000) and PopupAnimationZ (220000).
        /// </summary>
        public const int stateZOffset = 219010;
        public const int defensiveStanceIndicatorZOffset = 219020;

        /// <summary>
        /// Per-cell state of the shortest-path searches. One node per map cell lives in dmap,
        /// indexed [x, y].
        /// </summary>
        public struct DijkstraNode
        {
            /// <summary>
            /// Step count from the search origin. The value 9999 marks a cell the search has not
            /// reached, and every caller treats it as unreachable.
            /// </summary>
            public int distance;
            /// <summary>
            /// Set once a cell has been expanded. Expanded cells are never relaxed again.
            /// </summary>
            public bool visited;
            /// <summary>
            /// Whether the search may enter the cell. It comes from IsPositionWalkable for the
            /// searching alliance and is then overridden by the forced reachable and forced
            /// unreachable positions.
            /// </summary>
            public bool reachable;
            /// <summary>
            /// Terrain height copied from the tile. It is compared against the battler's Jump on
            /// every step.
            /// </summary>
            public int height;
        }

        /// <summary>
        /// A cell where characters of one alliance may be placed before battle. It is read from
        /// MapTile.TeamId in Initialize and written back by UpdateMapData.
        /// </summary>
        public struct SpawnPosition
        {
            public Point point;
            public int allianceId;
        }

        /// <summary>
        /// Every updatable piece registered through the Add... methods. Update and Draw walk it by
        /// index each frame. A sprite must leave both this list and its own list to stop being
        /// updated and drawn.
        /// </summary>
        private readonly List<GameComponent> components;
        private List<GameComponent> Components { get { return components; } }

        /// <summary>
        /// The three conditions are ORed, so one projectile in flight, one listed animation or one
        /// character reporting IsPlaying is enough to return true.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                bool value = false;
                value |= projectiles.Count > 0;
                value |= animations.Count > 0;
                foreach (Character character in characters)
                {
                    value |= character.IsPlaying;
                }
                return value;
            }
        }

        /// <summary>
        /// Only an exact SceneBattle yields the active battler, because GetType() == typeof
        /// excludes subclasses. Any other scene, or a null scene, gives null, which Draw uses to
        /// skip the height label.
        /// </summary>
        private Character ActiveBattler
        {
            get
            {
                if (scene != null && scene.GetType() == typeof(SceneBattle))
                {
                    return ((SceneBattle)scene).activeBattler;
                }
                return null;
            }
        }

        public List<MapObject> Destructibles { get { return destructibles; } }

        /// <summary>
        /// In battle the scene decides. In any other scene, the map editor included, the
        /// area-center height label shows whenever at least one area indicator is on the map.
        /// </summary>
        private bool ShouldDrawAreaCenterHeight
        {
            get
            {
                if (scene != null && scene.GetType() == typeof(SceneBattle))
                {
                    return ((SceneBattle)scene).ShouldDrawAreaCenterHeight;
                }
                else
                {
                    return areaIndicators.Count > 0;
                }
            }
        }

        /// <summary>
        /// Only an exact SceneBattle with its flag set turns on the mouse tile highlight. Editor
        /// scenes and other scenes never show it.
        /// </summary>
        private bool ShouldDrawPointedTileIndicator
        {
            get
            {
                return scene != null && scene.GetType() == typeof(SceneBattle) && ((SceneBattle)scene).ShouldDrawPointedTileIndicator;
            }
        }

        public int Id { get { return id; } }

        public int Width { get { return width; } }

        public int Height { get { return height; } }

        public string Name { get { return mapData.name; } }

        // fields
        private int id;
        private int width;
        private int height;
        /// <summary>
        /// Source data this map was built from. UpdateMapData writes edits back into this same
        /// object and returns it.
        /// </summary>
        private MapData mapData;
        private TilesetData tileset;

        // MapObject sprite containers; contain tileset reference for easy serialization
        private MapObject[] tiles;
        /// <summary>
        /// Objects placed on tiles. Each is stored once, at its anchor cell, even when its
        /// footprint spans several cells, so lookups by position only match that anchor.
        /// </summary>
        private List<MapObject> objects;
        /// <summary>
        /// Objects added at run time. RemoveDestructibles drops them once hp reaches 0, and
        /// UpdateMapData does not write them back.
        /// </summary>
        private List<MapObject> destructibles;
        /// <summary>
        /// Ground animations. UpdatePivots drops each one from this list once its sprite reports
        /// ended.
        /// </summary>
        private List<MapObject> pivots;

        // set of MapObjects indicating areaOfeffect
        private List<MapObject> rangeIndicators;
        /// <summary>
        /// Area markers, kept apart from the range markers above. Both are filled by callers and
        /// emptied with their own Clear... methods, which also take them out of Components.
        /// </summary>
        private List<MapObject> areaIndicators;

        // set of MapObjects indicating where characters can be placed in battle setup
        private List<MapObject> spawnPositionIndicators;
        // set of MapObjects indicating not passable positions
        private List<MapObject> unpassablePositionIndicators;

        // container for the sprite indicating the tile at witch the mouse is pointed
        private MapObject pointedTileInficatorBack;
        /// <summary>
        /// Back and front halves of the mouse highlight, moved together onto the pointed tile. They
        /// are not in Components, so UpdatePointedTileIndicators and Draw handle them directly.
        /// </summary>
        private MapObject pointedTileInficatorFront;

        // container for all sprite belonging to Characters (battlers)
        private List<Character> characters;
        // Animations played on the GameMap
        private List<Animation> animations;

        // container for all sprite belonging to Projectiles
        private List<Projectile> projectiles;

        // Spawn positions on the map
        public List<SpawnPosition> spawnPositions;

        // Tiles that are made unpassable, not empty
        public List<Point> unpassablePositions;

        // matrix containing distances from current character location for all other tiles
        private DijkstraNode[,] dmap;

        // Container for ingame parameters of the Map
        public MapOptions options;

        // keeping track of camera focus
        public Camera camera;
        // in case we should keep track of a specific character
        private Character targetCharacter;
        /// <summary>
        /// Selects what GetTargetForCamera follows. Target mode also needs targetCharacter, which
        /// is set through PointOnCharacter.
        /// </summary>
        public CameraMode cameraMode;

        /// <summary>
        /// Set by the owning scene. Many queries cast it to SceneBattle or SceneMapEditor, so they
        /// depend on its real type and throw on a mismatch.
        /// </summary>
        public SceneBase scene;

        /// <summary>
        /// The four cardinal neighbour offsets, in the order +x, -x, +y, -y. This order decides
        /// which neighbour ExtractPathFromDistanceMap picks when several are one step closer.
        /// </summary>
        private readonly int[][] offsets =
            new int[][] { new int[] { 1, 0 }, new int[] { -1, 0 }, new int[] { 0, 1 }, new int[] { 0, -1 } };

        private SpriteFont font;
        /// <summary>
        /// Reused by Draw for every text label. Each label sets Length to 0 and then appends, so
        /// one builder serves all of them.
        /// </summary>
        private StringBuilder sb;
        /// <summary>
        /// Union of every MapObject sprite bound seen during the last Draw, restarted at each
        /// Draw's component pass. GetMapPreview reads it to fit the map into a render target.
        /// </summary>
        public Rectangle bounds;

        private SpriteBatch spriteBatch;

        /// <summary>
        /// Builds empty containers only; no sprite exists until Initialize runs. Game must be a
        /// Hartacon, because the map options are read from its gameOptions.
        /// </summary>
        public GameMap(Game game, MapData mapData, TilesetData tileset, SpriteBatch spriteBatch) : base(game)
        {
            this.mapData = mapData;
            this.tileset = tileset;
            this.spriteBatch = spriteBatch;

            // necessary parameters for using in game
            id = mapData.id;
            width = mapData.width;
            height = mapData.height;

            components = new List<GameComponent>();
            // sprites for display
            tiles = new MapObject[width * height];
            // floating objects on tiles, bridges etc
            objects = new List<MapObject>();
            // all destuctibles on the tile
            destructibles = new List<MapObject>();
            // a list of animation played in a pivot (on the ground)
            pivots = new List<MapObject>();
            areaIndicators = new List<MapObject>();
            rangeIndicators = new List<MapObject>();

            spawnPositionIndicators = new List<MapObject>();
            unpassablePositionIndicators = new List<MapObject>();

            characters = new List<Character>();
            projectiles = new List<Projectile>();
            animations = new List<Animation>();

            spawnPositions = new List<SpawnPosition>();
            unpassablePositions = new List<Point>();

            // The camera starts centered on the screen projection of the middle cell at height 0
            // and rotation 0. For a 10x10 map that is cell (5, 5).
            Point cameraOffset = new Point(720, 320);
            Point center = new Point(Iso.toScreenX(width / 2, height / 2, 0, 0, width, height),
                Iso.toScreenY(height / 2, height / 2, 0, 0, width, height));

            camera = new Camera(cameraOffset, center);

            cameraMode = CameraMode.Free;

            // MapOptions is built from the game-wide options. Its SeeThrough value later drives
            // CheckObstruction.
            options = new MapOptions(((Hartacon)Game).gameOptions);

            sb = new StringBuilder();

            // distance map of the map
            this.dmap = new DijkstraNode[width, height];
        }

        // Initialize everything before drawing
        public override void Initialize()
        {
            base.Initialize();

            // Visits cells column by column. Each cell gets a ground sprite, an object sprite when
            // ObjectId is above 0, a spawn entry when TeamId is 0 or more, and an unpassable entry
            // when ForcedUnpassable is set.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    // Background Tiles are first elements to be drawn
                    MapObject tile = new MapObject(Game, mapData.maptiles[i + j * width],
                        tileset.Tile(mapData.maptiles[i + j * width].TileId), MapObjectType.Tile,
                        tileset.id.ToString(), mapData.maptiles[i + j * width].TileId, spriteBatch);
                    // Screen properties are computed right away, so the sprite has a valid screen
                    // position before the first Update.
                    tile.Initialize();
                    tile.UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
                    // maptiles is read at i + j * width, but tiles is written at j + i * height,
                    // the column-major layout that GetTile expects. With width 4 and height 3,
                    // cell (2, 1) is maptile 6 but tiles slot 7.
                    tiles[j + i * height] = tile;
                    Components.Add(tile);

                    // An ObjectId of 0 or less means no object. Each maptile carries a single
                    // ObjectId, so the map data gives at most one object per cell.
                    if (mapData.maptiles[i + j * width].ObjectId > 0)
                    {
                        MapObject obj = new MapObject(Game, mapData.maptiles[i + j * width],
                            tileset.Tile(mapData.maptiles[i + j * width].ObjectId), MapObjectType.Object,
                            tileset.id.ToString(), mapData.maptiles[i + j * width].ObjectId, spriteBatch);
                        obj.Initialize();
                        obj.UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
                        objects.Add(obj);
                        Components.Add(obj);
                    }

                    // A negative TeamId means no spawn. UpdateMapData writes -1 back for cells
                    // without one.
                    if (mapData.maptiles[i + j * width].TeamId > -1)
                    {
                        spawnPositions.Add(
                            new SpawnPosition()
                            {
                                point = new Point(i, j),
                                allianceId = mapData.maptiles[i + j * width].TeamId
                            }
                            );
                    }

                    if (mapData.maptiles[i + j * width].ForcedUnpassable)
                    {
                        unpassablePositions.Add(
                            new Point(i, j)
                            );
                    }
                }
            }

            // The highlight is loaded from content rather than built in code. Both halves start at
            // opacity 128, against the 255 that CheckObstruction uses for fully shown sprites.
            pointedTileInficatorBack = new MapObject(Game,
                Game.Content.Load<TileData>("XML/Animations/Tiles/ViewArea"), MapObjectType.AreaIndicator, spriteBatch);
            pointedTileInficatorBack.Initialize();
            pointedTileInficatorBack.sprite.Opacity.Set(128f);

            pointedTileInficatorFront = new MapObject(Game,
                Game.Content.Load<TileData>("XML/Animations/Tiles/ViewAreaFront"), MapObjectType.AreaIndicatorFront,
                spriteBatch);
            pointedTileInficatorFront.Initialize();
            pointedTileInficatorFront.sprite.Opacity.Set(128f);
        }

        /// <summary>
        /// Initializes new spawn position indicators when a battle map is loaded in battle.
        /// </summary>
        public void InitializeSpawnPositionIndicators()
        {
            // Each call adds a fresh indicator for every spawn position and removes none, so
            // ClearSpawnPositionIndicators must run first if indicators already exist.
            foreach (SpawnPosition position in spawnPositions)
            {
                SpawnPosition spawn = position;

                // Builds the sprite description in code: a 1x1, single-orientation, 4-frame
                // animation. The texture name carries the alliance, so alliance 2 uses "Circle-2".
                TileData td = new TileData();
                td.width = 1;
                td.height = 1;
                td.orientations = 1;
                td.frames = 4;
                td.animationRows = 1;
                td.animationSpeed = 150;

                // Spawn markers use layer 2, while the unpassable markers below use layer 3.
                td.layer = 2;

                td.filename = "Circle-" + spawn.allianceId;
                MapObject spot = new MapObject(Game, td, MapObjectType.SpawnPosition, spriteBatch);
                // Placed at the terrain height of its own cell, so the marker follows later height
                // edits only if it is rebuilt.
                spot.InitPosition(spawn.point.X, spawn.point.Y, TerrainHeight(spawn.point), 0);

                spot.Initialize();

                spawnPositionIndicators.Add(spot);
                Components.Add(spot);
            }
        }

        /// <summary>
        /// Initializes new unpassable position indicators when a battle map is loaded in battle.
        /// </summary>
        public void InitializeUnpassablePositionIndicators()
        {
            // Follows the same pattern as the spawn indicators, with a fixed "Unpassable" texture.
            // Calling it twice without ClearUnpassablePositionIndicators duplicates the markers.
            foreach (Point position in unpassablePositions)
            {
                TileData td = new TileData();
                td.width = 1;
                td.height = 1;
                td.orientations = 1;
                td.frames = 4;
                td.animationRows = 1;
                td.animationSpeed = 150;

                td.layer = 3;

                td.filename = "Unpassable";
                MapObject spot = new MapObject(Game, td, MapObjectType.UnpassablePosition, spriteBatch);
                spot.InitPosition(position.X, position.Y, TerrainHeight(position), 0);

                spot.Initialize();

                unpassablePositionIndicators.Add(spot);
                Components.Add(spot);
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            font = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
            // Characters missing from the font are drawn as a space instead of making SpriteFont
            // text calls throw.
            font.DefaultCharacter = ' ';
        }

        /// <summary>
        /// Column-major lookup matching the tiles array: cell (x, y) is at y + x * height. With
        /// height 3, cell (2, 1) gives 1 + 2 * 3 = 7. There is no bounds check, so callers must
        /// already know the position lies in the map.
        /// </summary>
        private MapObject GetTile(int x, int y)
        {
            return tiles[y + x * height];
        }

        /// <summary>
        /// The back reference lets the character reach this map. Screen properties are computed
        /// immediately, using the height of its cell, so it appears correctly on the first frame.
        /// </summary>
        public void AddCharacter(Character character)
        {
            characters.Add(character);
            character.map = this;
            Components.Add(character);
            character.UpdateScreenProperties(width, height, TerrainHeight(character.MapPositionPoint),
                camera.offset, camera.rotation, camera.Zoom);
        }

        /// <summary>
        /// Registered in Components. UpdateProjectiles removes it from both lists once Arrived is
        /// true.
        /// </summary>
        public void AddProjectile(Projectile projectile)
        {
            projectiles.Add(projectile);
            Components.Add(projectile);
        }

        public void AddDestructible(MapObject destructible)
        {
            destructibles.Add(destructible);
            Components.Add(destructible);
        }

        /// <summary>
        /// Walks backwards, so removing an entry does not shift the entries still to be checked.
        /// Only destructibles with hp exactly 0 go. With three entries where index 1 has hp 0: i =
        /// 3 keeps index 2, i = 2 removes index 1, and i = 1 keeps index 0.
        /// </summary>
        public void RemoveDestructibles()
        {
            for (int i = destructibles.Count; i > 0; i--)
            {
                if (destructibles[i - 1].hp == 0)
                {
                    Components.Remove(destructibles[i - 1]);
                    destructibles.Remove(destructibles[i - 1]);
                }
            }
        }

        public void AddPivot(MapObject pivot)
        {
            pivots.Add(pivot);
            Components.Add(pivot);
        }

        /// <summary>
        /// Area and range indicators go into Components too, so they are updated and drawn until
        /// the matching Clear... method removes them from both lists.
        /// </summary>
        public void AddAreaIndicator(MapObject areaIndicator)
        {
            areaIndicators.Add(areaIndicator);
            Components.Add(areaIndicator);
        }

        public void AddRangeIndicator(MapObject rangeIndicator)
        {
            rangeIndicators.Add(rangeIndicator);
            Components.Add(rangeIndicator);
        }

        /// <summary>
        /// Each indicator leaves Components before the list is emptied. Clearing the list alone
        /// would leave the sprites updated and drawn.
        /// </summary>
        public void ClearAreaIndicators()
        {
            foreach (MapObject areaIndicator in areaIndicators)
            {
                Components.Remove(areaIndicator);
            }
            areaIndicators.Clear();
        }

        public void ClearRangeIndicators()
        {
            foreach (MapObject rangeIndicator in rangeIndicators)
            {
                Components.Remove(rangeIndicator);
            }
            rangeIndicators.Clear();
        }

        public void ClearSpawnPositionIndicators()
        {
            foreach (MapObject spawnPositionIndicator in spawnPositionIndicators)
            {
                Components.Remove(spawnPositionIndicator);
            }
            spawnPositionIndicators.Clear();
        }

        public void ClearUnpassablePositionIndicators()
        {
            foreach (MapObject unpassablePositionIndicator in unpassablePositionIndicators)
            {
                Components.Remove(unpassablePositionIndicator);
            }
            unpassablePositionIndicators.Clear();
        }

        /// <summary>
        /// Animations are not added to Components. UpdateAnimations advances them and drops them
        /// once they have ended, and Draw draws them before everything else.
        /// </summary>
        public void AddAnimation(Animation animation)
        {
            animations.Add(animation);
        }

        /// <summary>
        /// Get the height of the terrain at the given position
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public int TerrainHeight(Point position)
        {
            // Cells outside the map report height 0 instead of throwing, so callers can probe
            // neighbours past the edge.
            if (IsPositionInMap(position))
            {
                return GetTile(position.X, position.Y).height;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// increment is added, not assigned, and the result is clamped at 0, so height 2 with
        /// increment -5 becomes 0. An object anchored on the cell takes the new height; objects
        /// whose footprint merely covers the cell do not. There is no bounds check.
        /// </summary>
        public void SetTerrainHeight(Point position, int increment)
        {
            GetTile(position.X, position.Y).height = Math.Max(0, GetTile(position.X, position.Y).height + increment);
            
            MapObject obj = GetObjectByPosition(position);
            if (obj != null)
            {
                obj.height = GetTile(position.X, position.Y).height;
            }
        }

        #region Map Editing

        // Editor worthy
        private MapObject GetObjectByPosition(Point position)
        {
            // Linear scan returning the first object whose anchor equals the position. Cells
            // covered only by another object's footprint give null.
            foreach (MapObject obj in objects)
            {
                if (obj.x == position.X && obj.y == position.Y)
                {
                    return obj;
                }
            }
            return null;
        }

        public void SetMapObject(Point position, int orientation, TileData td, TilesetData tileset)
        {
            // Layer 0 replaces the ground tile. Any other layer places an object anchored at
            // position.
            if (td.layer == 0)
            {
                MapObject tile = GetTile(position.X, position.Y);

                // A fresh MapTile is passed, and position, height and orientation come from
                // InitPosition. The sprite is synchronized with the replaced tile's sprite before
                // Initialize runs.
                MapObject newTile = new MapObject(Game, new MapTile(), td, MapObjectType.Tile, tileset.id.ToString(),
                    td.id, spriteBatch);
                newTile.InitPosition(position.X, position.Y, TerrainHeight(position), orientation);
                newTile.sprite.Synch(tile.sprite);
                newTile.Initialize();
                // Column-major slot, as in GetTile.
                tiles[position.Y + position.X * height] = newTile;

                // The old tile leaves Components, so it is no longer updated or drawn.
                Components.Remove(tile);
                Components.Add(newTile);
            }
            else
            {
                MapObject newObj = new MapObject(
                    Game, new MapTile(), td, MapObjectType.Object, tileset.id.ToString(), td.id, spriteBatch);

                // Each footprint cell (i, j) is rotated by orientation: 0 keeps (i, j), 1 gives
                // (j, -i), 2 gives (-i, -j) and 3 gives (-j, i). A 2x1 object at orientation 1
                // covers the anchor and (x, y - 1). Any object anchored on one of those cells is
                // removed.
                for (int i = 0; i < td.width; i++)
                {
                    for (int j = 0; j < td.height; j++)
                    {
                        // Clear objects that would be overlapped
                        int xx = i, yy = j;

                        switch (orientation)
                        {
                            case 1:
                                xx = j;
                                yy = -i;
                                break;
                            case 2:
                                xx = -i;
                                yy = -j;
                                break;
                            case 3:
                                xx = -j;
                                yy = i;
                                break;
                        }

                        MapObject obj = GetObjectByPosition(new Point(position.X + xx, position.Y + yy));
                        if (obj != null)
                        {
                            objects.Remove(obj);
                            Components.Remove(obj);
                            // Only the object previously anchored at the new anchor cell lends its
                            // sprite state to the new object.
                            if (i == 0 && j == 0)
                            {
                                newObj.sprite.Synch(obj.sprite);
                            }
                        }
                    }
                }

                newObj.InitPosition(position.X, position.Y, TerrainHeight(position), orientation);
                newObj.Initialize();
                objects.Add(newObj);
                Components.Add(newObj);
            }
        }

        /// <summary>
        /// Clearing the ground does not leave a hole: the cell gets the tileset's first tile at
        /// orientation 0. Clearing any other layer removes the object anchored at position, if
        /// there is one. td is only read for its layer.
        /// </summary>
        public void ClearMapObject(Point position, TileData td, TilesetData tileset)
        {
            if (td.layer == 0)
            {
                MapObject tile = GetTile(position.X, position.Y);

                MapObject newTile = new MapObject(Game, new MapTile(), tileset.tiles[0], MapObjectType.Tile,
                    tileset.id.ToString(), tileset.tiles[0].id, spriteBatch);
                newTile.InitPosition(position.X, position.Y, TerrainHeight(position), 0);
                newTile.sprite.Synch(tile.sprite);
                newTile.Initialize();
                tiles[position.Y + position.X * height] = newTile;

                Components.Remove(tile);
                Components.Add(newTile);
            }
            else
            {
                MapObject obj = GetObjectByPosition(position);
                if (obj != null)
                {
                    objects.Remove(obj);
                    Components.Remove(obj);
                }
            }
        }

        /// <summary>
        /// Returns the first spawn indicator on the cell, or null.
        /// </summary>
        private MapObject GetSpawnPositionByPosition(Point position)
        {
            foreach (MapObject obj in spawnPositionIndicators)
            {
                if (obj.x == position.X && obj.y == position.Y)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces rather than adds. The first spawn entry at position and its indicator are
        /// removed before the new alliance and indicator are added, so repeated calls keep one
        /// entry per cell. The indicator's look comes from the td the caller supplies.
        /// </summary>
        public void SetSpawnPosition(Point position, TileData td, int allianceId)
        {
            for (int i = 0; i < spawnPositions.Count; i++)
            {
                SpawnPosition checkedPosition = spawnPositions[i];
                if (checkedPosition.point == position)
                {
                    spawnPositions.RemoveAt(i);
                    break;
                }
            }

            MapObject obj = GetSpawnPositionByPosition(position);
            if (obj != null)
            {
                spawnPositionIndicators.Remove(obj);
                Components.Remove(obj);
            }

            spawnPositions.Add(new SpawnPosition() { point = position, allianceId = allianceId });
            MapObject newObj = new MapObject(Game, td, MapObjectType.SpawnPosition, spriteBatch);
            newObj.InitPosition(position.X, position.Y, TerrainHeight(position), 0);

            newObj.Initialize();

            spawnPositionIndicators.Add(newObj);
            Components.Add(newObj);
        }

        /// <summary>
        /// Removes only the first spawn entry at position and its indicator. A cell without a spawn
        /// is left untouched.
        /// </summary>
        public void ClearSpawnPosition(Point position)
        {
            for (int i = 0; i < spawnPositions.Count; i++)
            {
                SpawnPosition checkedPosition = spawnPositions[i];
                if (checkedPosition.point == position)
                {
                    spawnPositions.RemoveAt(i);
                    break;
                }
            }

            MapObject obj = GetSpawnPositionByPosition(position);
            if (obj != null)
            {
                spawnPositionIndicators.Remove(obj);
                Components.Remove(obj);
            }
        }

        private MapObject GetUnpassablePositionByPosition(Point position)
        {
            foreach (MapObject obj in unpassablePositionIndicators)
            {
                if (obj.x == position.X && obj.y == position.Y)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Same replace pattern as SetSpawnPosition, so after each call a cell holds at most one
        /// entry and one indicator.
        /// </summary>
        public void SetUnpassablePosition(Point position, TileData td)
        {
            for (int i = 0; i < unpassablePositions.Count; i++)
            {
                Point checkedPosition = unpassablePositions[i];
                if (checkedPosition == position)
                {
                    unpassablePositions.RemoveAt(i);
                    break;
                }
            }

            MapObject obj = GetUnpassablePositionByPosition(position);
            if (obj != null)
            {
                unpassablePositionIndicators.Remove(obj);
                Components.Remove(obj);
            }

            unpassablePositions.Add(new Point(position.X, position.Y));
            MapObject newObj = new MapObject(Game, td, MapObjectType.UnpassablePosition, spriteBatch);
            newObj.InitPosition(position.X, position.Y, TerrainHeight(position), 0);

            newObj.Initialize();

            unpassablePositionIndicators.Add(newObj);
            Components.Add(newObj);
        }

        /// <summary>
        /// Removes the first matching entry and its indicator. Cells that are not marked are left
        /// as they are.
        /// </summary>
        public void ClearUnpassablePosition(Point position)
        {
            for (int i = 0; i < unpassablePositions.Count; i++)
            {
                Point checkedPosition = unpassablePositions[i];
                if (checkedPosition == position)
                {
                    unpassablePositions.RemoveAt(i);
                    break;
                }
            }

            MapObject obj = GetUnpassablePositionByPosition(position);
            if (obj != null)
            {
                unpassablePositionIndicators.Remove(obj);
                Components.Remove(obj);
            }
        }

        /// <summary>
        /// Copies the editable state back into mapData row by row. The index i * width + j, with i
        /// as y and j as x, matches the row-major maptiles layout, so for width 4 cell (x 1, y 2)
        /// is maptile 9.
        /// </summary>
        public MapData UpdateMapData()
        {
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    MapTile tile = mapData.maptiles[i * width + j];

                    // Height, tile id, object id, orientation, team and the forced-unpassable flag
                    // are all recomputed from the live map. Cells without an object get ObjectId
                    // -1 and keep their old Orientation.
                    tile.Height = TerrainHeight(new Point(j, i));

                    tile.TileId = GetTile(j, i).id;

                    MapObject obj = GetObjectByPosition(new Point(j, i));
                    if (obj != null)
                    {
                        tile.ObjectId = obj.id;
                        tile.Orientation = obj.orientation;
                    }
                    else
                    {
                        tile.ObjectId = -1;
                    }

                    // If a cell has several spawn entries, the last one in the list wins.
                    tile.TeamId = -1;
                    foreach (SpawnPosition position in spawnPositions)
                    {
                        Point point = position.point;
                        if (point.Equals(new Point(j, i)))
                        {
                            tile.TeamId = position.allianceId;
                        }
                    }

                    tile.ForcedUnpassable = false;
                    foreach (Point point in unpassablePositions)
                    {
                        if (point.Equals(new Point(j, i)))
                        {
                            tile.ForcedUnpassable = true;
                        }
                    }
                }
            }

            // Runs after writing and sets mapData.validated from the live map's walkability and
            // connectivity checks.
            Validate();
            return mapData;
        }

        #endregion

        /// <summary>
        /// Update and draw the map preview into a given render target, using he given sprite batch, centered and fit to the given bounds.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="renderTarget"></param>
        public void GetMapPreview(GameTime gameTime, RenderTarget2D renderTarget)
        {
            // First pass: a neutral camera (zoom 1, rotation 0, centered at the origin) is updated
            // and drawn, so Draw records the map's bounds at that scale.
            cameraMode = CameraMode.Free;
            camera.InstantSetZoom(1f);
            camera.rotation = 0;
            camera.screenCenter = Point.Zero;
            camera.PointedLocation = Point.Zero;

            Update(gameTime);

            // This method begins and ends its own sprite batch, so it must not be called while
            // spriteBatch is already begun; SpriteBatch throws on a second Begin.
            Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(renderTarget);
            Hartacon.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            Draw(gameTime);

            spriteBatch.End();

            Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);

            // Picks a zoom at which the bounds, plus a 20-pixel margin on each side, fit the
            // target with 20% to spare. Bounds of 960x480 in a 500x250 target give max(1000/500,
            // 520/250) = 2.08, times 1.2 = 2.496. Zoom divides on-screen sizes in this class
            // (PointedTile uses 100f / Zoom), so a larger value shrinks the map.
            float scaleX = 1.20f * Math.Max((bounds.Width + 40) / (float)renderTarget.Width,
                                            (bounds.Height + 40) / (float)renderTarget.Height);

            camera.InstantSetZoom(scaleX);
            camera.screenCenter = new Point(renderTarget.Width / 2, renderTarget.Height / 2);
            // Points the camera at the center of the padded bounds. Bounds at (0, 0) of size
            // 960x480 give (-20 + 500, -20 + 260) = (480, 240).
            camera.PointedLocation = new Point((bounds.X - 20) + (bounds.Width + 40) / 2,
                                               (bounds.Y - 20) + (bounds.Height + 40) / 2);

            // The second pass redraws with the fitted camera. The camera is left in this state
            // when the method returns.
            Update(gameTime);

            Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(renderTarget);
            Hartacon.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            Draw(gameTime);

            spriteBatch.End();

            Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Given a map, this method returns a Rectangle estimating the local coordinates in which every elements of the
        /// render of the map will be drawn
        /// </summary>
        /// <returns></returns>
        public static Rectangle BoundingBox(MapData map)
        {
            // Size grows linearly with width + height, and the origin is always (0, 0). A 10x10
            // map gives 100 + 50 * 20 = 1100 by 300 + 25 * 20 = 800.
            return new Rectangle(0, 0, 100 + 50 * (map.width + map.height), 300 + 25 * (map.width + map.height));
        }

        /// <summary>
        /// Same as the static method but with the current game map
        /// </summary>
        /// <returns></returns>
        public Rectangle BoundingBox()
        {
            // Same formula, applied to this map's own width and height.
            return new Rectangle(0, 0, 100 + 50 * (width + height), 300 + 25 * (width + height));
        }

        /// <summary>
        /// Checks that the position is empty (no walls or characters)
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsPositionEmpty(Point position)
        {
            // Stricter than IsPositionWalkable. Impassable destructibles block, and so does any
            // unburied character of any alliance, allies included. The scene must be a SceneBattle
            // or the cast below throws.
            if (!IsPositionPassable(position))
            {
                return false;
            }

            foreach (MapObject obj in objects)
            {
                if (!obj.passable)
                {
                    // Each footprint cell (i, j) is rotated with Iso.RotateX and Iso.RotateY for
                    // the object's orientation and offset from its anchor, the same test
                    // IsPositionPassable applies.
                    for (int i = 0; i < obj.tileWidth; i++)
                    {
                        for (int j = 0; j < obj.tileHeight; j++)
                        {
                            int x = Iso.RotateX(i, j, obj.orientation);
                            int y = Iso.RotateY(i, j, obj.orientation);
                            if (obj.x + x == position.X && obj.y + y == position.Y)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            foreach (MapObject obj in destructibles)
            {
                if (!obj.passable)
                {
                    for (int i = 0; i < obj.tileWidth; i++)
                    {
                        for (int j = 0; j < obj.tileHeight; j++)
                        {
                            int x = Iso.RotateX(i, j, obj.orientation);
                            int y = Iso.RotateY(i, j, obj.orientation);
                            if (obj.x + x == position.X && obj.y + y == position.Y)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            foreach (Alliance alliance in ((SceneBattle)scene).alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    foreach (Character character in party.characters)
                    {
                        // Buried characters do not occupy their cell.
                        if (character.MapPosition.X == position.X && character.MapPosition.Y == position.Y && !character.buried)
                        {
                            // looking for character on tile
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Check that the position is walkable & empty for the given character and alliance
        /// </summary>
        /// <param name="position"></param>
        /// <param name="battler"></param>
        /// <returns></returns>
        public bool IsPositionAvailable(Point position, Character battler)
        {
            // Requires the cell to be walkable for the battler's alliance, with no other unburied
            // character standing there, so the battler's own cell counts as available. Needs
            // battler.party and a SceneBattle scene.
            if (!IsPositionWalkable(position, battler.party.alliance))
            {
                return false;
            }

            foreach (Alliance alliance in ((SceneBattle)scene).alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    foreach (Character character in party.characters)
                    {
                        if (character != battler && character.MapPosition.X == position.X &&
                            character.MapPosition.Y == position.Y && !character.buried)
                        {
                            // looking for character on tile, excluding battler
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks that the position is available (no walls or characters) for the current alliance
        /// </summary>
        /// <param name="position"></param>
        /// <param name="alliance"></param>
        /// <returns></returns>
        public bool IsPositionWalkable(Point position, Alliance alliance)
        {
            // The path searches use this to decide reachability. Walls, impassable destructibles
            // and living characters of other alliances block, while allies do not, so paths may
            // cross allied cells. With a null alliance every alliance differs, so every living
            // character blocks. Outside a battle scene, characters are ignored.
            if (!IsPositionPassable(position))
            {
                return false;
            }

            foreach (MapObject obj in destructibles)
            {
                if (!obj.passable)
                {
                    for (int i = 0; i < obj.tileWidth; i++)
                    {
                        for (int j = 0; j < obj.tileHeight; j++)
                        {
                            int x = Iso.RotateX(i, j, obj.orientation);
                            int y = Iso.RotateY(i, j, obj.orientation);
                            if (obj.x + x == position.X && obj.y + y == position.Y)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // Uses is, so subclasses of SceneBattle also count, unlike the GetType checks
            // elsewhere in this class.
            if (scene is SceneBattle)
            {
                foreach (Alliance _alliance in ((SceneBattle)this.scene).alliances)
                {
                    if (_alliance != alliance)
                    {
                        foreach (Party party in _alliance.parties)
                        {
                            foreach (Character character in party.characters)
                            {
                                // Only IsAlive decides here; buried is not consulted, unlike in
                                // IsPositionEmpty and IsPositionAvailable.
                                if (character.MapPositionPoint == position && character.IsAlive)
                                {
                                    // looking for character on tile
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// check if a position is passable (walls only)
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsPositionPassable(Point position)
        {
            // test position within bounds
            if (!IsPositionInMap(position))
            {
                return false;
            }

            // test current position for tile obstruction
            foreach (MapObject obj in tiles)
            {
                // Checks run in order: map bounds, the tile's own passable flag, impassable object
                // footprints, then the forced unpassable list. Destructibles and characters are
                // left to the callers above. The tile is found by scanning every tile for matching
                // x and y rather than by indexing.
                if (obj.x == position.X && obj.y == position.Y)
                {
                    if (!obj.passable)
                    {
                        return false;
                    }
                }
            }

            // test current position for objects obstruction
            foreach (MapObject obj in objects)
            {
                if (!obj.passable)
                {
                    // In case some map objects are represented by a multi-tiles footprint
                    for (int i = 0; i < obj.tileWidth; i++)
                    {
                        for (int j = 0; j < obj.tileHeight; j++)
                        {
                            int x = Iso.RotateX(i, j, obj.orientation);
                            int y = Iso.RotateY(i, j, obj.orientation);

                            // 2 Ifs in one, otherwise you get Index out of range exceptions
                            if (obj.x + x == position.X && obj.y + y == position.Y)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // test current position for forced unpassable position
            if (unpassablePositions.Contains(position))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Valid cells run from 0 to width - 1 and from 0 to height - 1. On a 10x8 map, (9, 7) is
        /// inside, while (10, 0) and (0, -1) are outside.
        /// </summary>
        public bool IsPositionInMap(Point position)
        {
            if (position.X < 0 || position.X > width - 1 || position.Y < 0 || position.Y > height - 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// HP-weighted average cell of the alliance's living characters, truncated to integers. HP
        /// 30 at (2, 4) and HP 10 at (6, 0) give x = (60 + 60) / 40 = 3 and y = (120 + 0) / 40 = 3.
        /// </summary>
        public Point GetAllianceHpCenter(Alliance alliance)
        {
            // Only characters registered through AddCharacter are counted.
            double x = 0, y = 0, hp = 0;
            foreach (Character character in characters)
            {
                if (character.IsAlive && character.party.alliance == alliance)
                {
                    hp += character.HP;
                    x += character.HP * character.MapPosition.X;
                    y += character.HP * character.MapPosition.Y;
                }
            }

            return new Point((int)(x / hp), (int)(y / hp));
        }

        /// <summary>
        /// Computes a matrix contining distances (in tiles) between every point in the map and the start position
        /// according to the character's jump value.
        /// Forced reachable position can be given to avoid skipping tiles in internal dijkstra algorithm
        /// Forced unreachable position can explictatly preclude from reachable tiles
        /// </summary>
        /// <returns></returns>
        public DijkstraNode[,] GetDistanceMap(Character battler, Point origin, Point forcedReachable,
                                              List<Point> forcedUnreachable)
        {
            // setup the distance matrix from the current position of the battler
            InitializeDistanceMap(battler.party.alliance, forcedReachable, forcedUnreachable);

            // Dijkstra Algo
            int minDistance = 9999;
            // Full single-source search from origin over the four cardinal neighbours. A step
            // costs 1 and is allowed only into a reachable, unvisited cell whose height differs
            // from the current cell by at most battler.Jump, so heights 2 and 5 pass with Jump 3
            // while 2 and 6 do not. The result is the shared dmap itself, so the next search
            // overwrites what the caller holds.
            Point next = new Point();
            bool loop = true;
            // Origin gets distance 0 and is marked visited up front, even when it is not
            // reachable. The first loop pass still expands it.
            dmap[origin.X, origin.Y].distance = 0;
            dmap[origin.X, origin.Y].visited = true;
            Point currentCell = origin;
            // cells in Von Neumann neighborhood
            List<Point> list = new List<Point>();

            while (loop)
            {
                int i = currentCell.X;
                int j = currentCell.Y;

                // Von Neumann neighborhood inside the matrix
                list.Clear();
                foreach (int[] coordinates in offsets)
                {
                    Point current = new Point(currentCell.X + coordinates[0], currentCell.Y + coordinates[1]);
                    // Neighbours outside the map are dropped here, before dmap is indexed.
                    if (current.X > -1 && current.X < width && current.Y > -1 && current.Y < height)
                        list.Add(current);
                }

                // mise à jour des chemins disponibles
                foreach (Point point in list)
                {
                    // accepting upward tile on the Jump ability of the character
                    // reachable set to true only when is the right alliance owns it
                    if (Math.Abs(dmap[point.X, point.Y].height - dmap[i, j].height) <= battler.Jump
                        && dmap[point.X, point.Y].reachable == true
                        && dmap[point.X, point.Y].visited == false)
                    {
                        // Relaxation: keeps the smaller of the stored distance and the current
                        // cell's distance plus one.
                        dmap[point.X, point.Y].distance = Math.Min(dmap[point.X, point.Y].distance,
                            dmap[i, j].distance + 1);
                    }
                }

                // marquage de la position courante comme visitée, pas besoin d'y revenir
                dmap[i, j].visited = true;
                // loop stays false unless the scan below finds another reachable, unvisited cell.
                loop = false;

                // Minimum value search for the next iteration (!! in still unvisited cells)
                minDistance = 9999;
                // The next cell is found by scanning the whole matrix. Because of <=, the last of
                // several equal minima in x-then-y order wins. Reachable cells still at 9999 are
                // also picked, so the loop ends only when every reachable cell is visited, and
                // cells cut off from origin keep 9999.
                next.X = -1;
                next.Y = -1;

                // Each pass costs width * height, and the number of passes grows with the
                // reachable cell count, so one full search grows roughly with the square of the
                // cell count.
                for (i = 0; i < width; i++)
                {
                    for (j = 0; j < height; j++)
                    {
                        // Reachable?
                        // Not already visited?
                        // Distance smaller than previous we saw?
                        if (dmap[i, j].reachable && dmap[i, j].visited == false && dmap[i, j].distance <= minDistance)
                        {
                            next.X = i;
                            next.Y = j;

                            minDistance = dmap[i, j].distance;
                            loop = true;
                        }
                    }
                }

                // updating for iteration
                if (loop)
                {
                    currentCell = next;
                }
            }

            // Unreached cells hold 9999, which callers treat as unreachable.
            return dmap;
        }

        /// <summary>
        /// Computes the distance between a given startPosition and the current cursor Position
        /// Used to compute areas of effect that depends on selected tile 
        /// </summary>
        /// <returns></returns>
        public int GetDistance(Character battler, Point origin, Point stop, Point forcedReachable,
                               List<Point> forcedUnreachable)
        {
            // setup the distance matrix from the current position of the battler
            InitializeDistanceMap(battler.party.alliance, forcedReachable, forcedUnreachable);

            // Dijkstra Algo
            int cost;
            // Same search as GetDistanceMap, but it stops as soon as stop becomes the current cell
            // or nothing is left to expand. It returns 9999 when stop is never reached. Stop must
            // itself be reachable to get a distance, which is why PathToClosestEnemy passes the
            // enemy's own cell as forcedReachable.
            Point next = new Point();
            bool loop = true;
            // Local alias of the shared matrix; the search still writes into the field's array.
            DijkstraNode[,] dmap = this.dmap;
            dmap[origin.X, origin.Y].distance = 0;
            dmap[origin.X, origin.Y].visited = true;
            Point currentCell = origin;
            List<Point> list = new List<Point>(); // cells in Von Neumann neighborhood

            // Once stop is selected its distance is final, because selection takes the smallest
            // remaining distance and every step costs 1.
            while (currentCell != stop && loop != false)
            {
                int i = currentCell.X;
                int j = currentCell.Y;

                // Von Neumann neighborhood inside the matrix
                list.Clear();
                foreach (int[] coordinates in offsets)
                {
                    Point current = new Point(currentCell.X + coordinates[0], currentCell.Y + coordinates[1]);
                    if (current.X > -1 && current.X < width && current.Y > -1 && current.Y < height)
                        list.Add(current);
                }

                // mise à jour des chemins disponibles
                foreach (Point point in list)
                {
                    // accepting upward tile on the Jump ability of the character
                    // reachable set to true only when is the right alliance owns it
                    if (Math.Abs(dmap[point.X, point.Y].height - dmap[i, j].height) <= battler.Jump
                        && dmap[point.X, point.Y].reachable == true
                        && dmap[point.X, point.Y].visited == false)
                    {
                        dmap[point.X, point.Y].distance = Math.Min(dmap[point.X, point.Y].distance,
                                                                   dmap[i, j].distance + 1);
                    }
                }

                // marquage de la position courante comme visitée, il est inutile d'y revenir
                dmap[i, j].visited = true;
                loop = false;

                // minimum de la zone non explorée (i.e. non marquée comme visitée)
                cost = 9999;
                next.X = -1;
                next.Y = -1;

                for (i = 0; i < width; i++)
                {
                    for (j = 0; j < height; j++)
                    {
                        // Reachable?
                        // Not already visited?
                        // Distance smaller than previous we saw?
                        if (dmap[i, j].reachable && dmap[i, j].visited == false && dmap[i, j].distance <= cost)
                        {
                            next.X = i;
                            next.Y = j;

                            cost = dmap[i, j].distance;
                            loop = true;
                        }
                    }
                }

                // mise à jour de l'exploration
                if (loop)
                {
                    currentCell = next;
                }
            }

            // A stop equal to origin returns 0 without running the loop body.
            return dmap[stop.X, stop.Y].distance;
        }

        /// <summary>
        ///  Compute distance map (cost dijkstra) and then extract the path from the character origin to the cursor position
        /// </summary>
        /// <param name="start"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        public List<Point> PathFromTo(Character battler, Point start, Point destination, Point forcedReachable, List<Point> unavailablePositions)
        {
            // The search runs from the destination side. The cell of start's region closest to
            // destination by Iso.Distance becomes the search origin, and GetPath walks from start
            // down to it. The path therefore begins at start and ends at that cell, which is
            // destination itself when destination lies in start's region.
            List<Point> path = new List<Point>();
            // Regions are groups of cells that are mutually reachable for this battler. The height
            // test uses an absolute difference, so reachability works both ways and each cell
            // falls in one region.
            List<Point[]> regions = GetRegions(battler, forcedReachable, unavailablePositions);

            foreach (Point[] region in regions)
            {
                if (Array.IndexOf(region, start) > -1)
                {
                    // aim at the point of the start region which is the closest (iso) to the destination
                    Point point = GetMinIsoDistancePointWithinRegion(region, destination);
                    path = GetPath(battler, point, start, forcedReachable, unavailablePositions);
                    return path;
                }
            }

            // Case we cannot get inside the current region, no solution exists, no path is found so we wait
            Console.WriteLine("D'OH!");
            // Empty when start lies in no region, for example when start is neither walkable nor
            // forcedReachable, or is listed as unavailable.
            return path; // at least it remains valid, but Empty in this case
        }

        /// <summary>
        /// Compute distance map (cost dijkstra) and return every point whose distance from the origin
        /// is not greater than the given maximum distance
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="maxDistance"></param>
        /// <returns></returns>
        public List<Point> GetPointsWithinDistance(Character battler, Point origin, Point forcedReachable,
                                                   List<Point> forcedUnreachable, int maxDistance)
        {
            // Includes origin (distance 0) and every cell within maxDistance steps. Cells left at
            // 9999 are included only if maxDistance is 9999 or more. With maxDistance 2 on open,
            // flat ground, the result is the 13-cell diamond around origin.
            List<Point> path = new List<Point>();
            DijkstraNode[,] source = GetDistanceMap(battler, origin, forcedReachable, forcedUnreachable);

            // need to traverse the whole matrix because Dijkstra algo might have created shortcut toward start position
            // 0 <= length <= w*h
            for (int i = 0; i < source.GetLength(0); i++)
            {
                for (int j = 0; j < source.GetLength(1); j++)
                {
                    if (source[i, j].distance <= maxDistance)
                        path.Add(new Point(i, j));
                }
            }

            return path;
        }

        private List<Point> GetPath(Character battler, Point origin, Point stop, Point forcedReachable,
                                    List<Point> forcedUnreachable)
        {
            // setup the distance matrix from the current position of the battler
            InitializeDistanceMap(battler.party.alliance, forcedReachable, forcedUnreachable);

            // Dijkstra Algo
            int cost;
            // Same search from origin, stopping at stop. ExtractPathFromDistanceMap then walks
            // from stop back toward origin along falling distances, so the list runs from stop to
            // origin.
            Point next = new Point();
            bool loop = true;
            DijkstraNode[,] dmap = this.dmap;
            dmap[origin.X, origin.Y].distance = 0;
            dmap[origin.X, origin.Y].visited = true;

            Point currentCell = origin;
            List<Point> list = new List<Point>(); // cells in Von Neumann neighborhood
            while (currentCell != stop && loop != false)
            {
                // Von Neumann neighborhood inside the matrix
                list.Clear();
                foreach (int[] coordinates in offsets)
                {
                    Point current = new Point(currentCell.X + coordinates[0], currentCell.Y + coordinates[1]);
                    if (current.X > -1 && current.X < width && current.Y > -1 && current.Y < height)
                        list.Add(current);
                }

                // mise à jour des chemins disponibles
                foreach (Point point in list)
                {
                    // accepting upward tile on the Jump ability of the character
                    // reachable set to true only when is the right alliance owns it
                    if (Math.Abs(dmap[point.X, point.Y].height - dmap[currentCell.X, currentCell.Y].height) <=
                            battler.Jump
                        && dmap[point.X, point.Y].reachable == true
                        && dmap[point.X, point.Y].visited == false)
                        dmap[point.X, point.Y].distance = Math.Min(dmap[point.X, point.Y].distance,
                                                                   dmap[currentCell.X, currentCell.Y].distance + 1);
                }

                // marquage de la position courante comme visitée, il est inutile d'y revenir
                dmap[currentCell.X, currentCell.Y].visited = true;
                loop = false;

                // minimum de la zone non explorée (i.e. non marquée comme visitée)
                cost = 9999;
                next.X = -1;
                next.Y = -1;
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Reachable?
                        // Not already visited?
                        // Distance smaller than previous we saw?
                        if (dmap[x, y].reachable && dmap[x, y].visited == false && dmap[x, y].distance <= cost)
                        {
                            next.X = x;
                            next.Y = y;

                            cost = dmap[x, y].distance;
                            loop = true;
                        }
                    }
                }

                // mise à jour de l'exploration
                if (loop)
                    currentCell = next;
            }
            // If stop was never reached, its distance stays 9999 and no neighbour holds 9998, so
            // the path is just stop.
            return ExtractPathFromDistanceMap(stop, origin, battler);
        }

        #region Range Computation

        /// <summary>
        /// Helper Function to initialize a distance map (sets every reachable and distance and visited)
        /// </summary>
        /// <param name="forcedReachable">position forced as reachable</param>
        /// <param name="forcedUnreachable">positions forced as unreachable</param>
        /// <returns></returns>
        private void InitializeDistanceMap(Alliance alliance, Point forcedReachable, List<Point> forcedUnreachable)
        {
            // Resets every node: distance 9999, not visited, reachability from IsPositionWalkable
            // for the alliance, and height from the terrain. forcedReachable is applied before
            // forcedUnreachable, so a cell in both ends up unreachable. Passing (-1, -1) as
            // forcedReachable matches no cell.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    dmap[i, j].distance = 9999;
                    dmap[i, j].visited = false;
                    dmap[i, j].reachable = IsPositionWalkable(new Point(i, j), alliance);
                    dmap[i, j].height = TerrainHeight(new Point(i, j));

                    if (forcedReachable.X == i && forcedReachable.Y == j)
                    {
                        dmap[i, j].reachable = true;
                    }

                    foreach (Point position in forcedUnreachable)
                    {
                        if (position.X == i && position.Y == j)
                        {
                            dmap[i, j].reachable = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extract the path from the given start position to the given target Position
        /// </summary>
        /// <param name="start"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        private List<Point> ExtractPathFromDistanceMap(Point start, Point origin, Character battler)
        {
            // Walks downhill from start. At each step it takes the first cardinal neighbour, in
            // offsets order, whose distance is exactly one less and whose height stays within
            // battler.Jump. Distances 3, 2, 1, 0 give a path of four cells ending at origin.
            List<Point> path = new List<Point>();

            // incrémentation du chemin
            Point currentCell = start;
            path.Add(currentCell);
            Point next = new Point();
            // Reads the shared dmap, so the search that filled it must be the last one run.
            int cost = dmap[currentCell.X, currentCell.Y].distance;
            while (currentCell != origin)
            {
                next = currentCell;
                foreach (int[] coordinates in offsets)
                {
                    Point grad =
                        new Point(
                            currentCell.X + coordinates[0],
                            currentCell.Y + coordinates[1]
                            );

                    if (grad.X > -1 && grad.X < width &&
                        grad.Y > -1 && grad.Y < height &&
                        dmap[grad.X, grad.Y].distance == cost - 1)
                    {
                        // The height difference must stay within the character's jump
                        if (Math.Abs(dmap[grad.X, grad.Y].height - dmap[currentCell.X, currentCell.Y].height)
                            <= battler.Jump)
                        {
                            next = new Point(grad.X, grad.Y);
                            break;
                        }
                        else
                        {
                            Console.WriteLine("GOTCHA!");
                        }
                    }
                }

                // next unchanged means no downhill neighbour qualified. The partial path is
                // returned instead of looping on the same cell.
                if (next == currentCell)
                {
                    return path;
                }

                currentCell = next;
                cost = dmap[currentCell.X, currentCell.Y].distance;
                path.Add(currentCell);
            }
            return path;
        }

        /// <summary>
        /// Strict &lt; keeps the first of several equally close cells. An empty region, or one
        /// whose cells all lie 9999 or farther away, yields (-1, -1).
        /// </summary>
        private Point GetMinIsoDistancePointWithinRegion(Point[] region, Point destination)
        {
            // basic min search
            Point min = new Point(-1, -1);
            double minDist = 9999;
            double dist;
            foreach (Point p in region)
            {
                dist = Iso.Distance(p, destination);
                if (dist < minDist)
                {
                    minDist = dist;
                    min = p;
                }
            }
            return min;
        }

        /// <summary>
        /// Generates all inscribed connected subgraph of the character constrainted graph
        /// complement of the map graph
        /// Also the Map is divided into regions
        /// </summary>
        /// <param name="battler"></param>
        /// <returns></returns>
        private List<Point[]> GetRegions(Character battler, Point forcedReachable, List<Point> unavailablePositions)
        {
            // Splits cells into connected groups. Every walkable or forced-reachable cell that is
            // not unavailable and not yet in a region seeds a full GetDistanceMap, and all cells
            // it reaches (distance below 9999) form a new region. A map with two islands the
            // battler cannot jump between gives two arrays, each costing one complete search.
            List<Point[]> regions = new List<Point[]>();

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Point current = new Point(i, j);
                    if (IsPositionWalkable(current, battler.party.alliance) || forcedReachable == current)
                    {
                        if (unavailablePositions.Contains(current) == false)
                        {
                            bool alreadyVisited = false;
                            foreach (Point[] region in regions)
                            {
                                // Linear search through every existing region for each candidate
                                // cell.
                                if (Array.IndexOf(region, current) > -1)
                                {
                                    alreadyVisited = true;
                                }
                            }
                            if (alreadyVisited == false)
                            {
                                List<Point> newRegion = new List<Point>(width * height);
                                // unavailablePositions are passed as forced unreachable, so the
                                // regions exclude them too.
                                DijkstraNode[,] dmap = GetDistanceMap(battler, current, forcedReachable, unavailablePositions);
                                for (int x = 0; x < dmap.GetLength(0); x++)
                                {
                                    for (int y = 0; y < dmap.GetLength(1); y++)
                                    {
                                        if (dmap[x, y].distance < 9999)
                                        {
                                            newRegion.Add(new Point(x, y));
                                        }
                                    }
                                }
                                regions.Add(newRegion.ToArray());
                            }
                        }
                    }
                }
            }

            return regions;
        }

        /// <summary>
        /// HELPER FUNCTION deboggage de matrice, vraiment utile.
        /// </summary>
        /// <param name="matrix"></param>
        private void PrintMatrix(DijkstraNode[,] matrix)
        {
            // Console dump: first an R/U grid of reachability, then distances padded to four
            // columns. Each printed row is one x value, so the grid appears transposed relative to
            // the map.
            string line = "\nMatrix\n\n";
            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    if (matrix[i, j].reachable)
                    {
                        line += "R ";
                    }
                    else
                    {
                        line += "U ";
                    }
                }
                line += "\n";
            }
            Console.Write(line);

            line = "\n";
            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    line += string.Format("{0,4:D} ", (matrix[i, j].distance));
                }
                line += "\n\n";
            }
            Console.Write(line);
        }

        public List<Point> PathToClosestEnemy(Character battler, Point origin, Point[] unavailablePositions)
        {
            // Measures the step distance to every living character of other alliances, forcing
            // each enemy's own cell reachable because IsPositionWalkable would otherwise block it.
            // The strictly closest enemy, the first one on ties, becomes the destination. Enemies
            // never reached stay at 9999 and cannot be chosen, and if none qualifies the path is
            // empty.
            Character closestEnemy = null;
            int bestDist = 9999;

            List<Point> path = new List<Point>();
            // find closest character and then go to it
            foreach (Alliance a in ((SceneBattle)scene).alliances)
            {
                if (battler.party.alliance != a)
                {
                    foreach (Party b in a.parties)
                    {
                        foreach (Character c in b.characters)
                        {
                            if (c.IsAlive)
                            {
                                int dist = GetDistance(
                                    battler, origin, c.MapPositionPoint, c.MapPositionPoint, new List<Point>());
                                if (dist < bestDist)
                                {
                                    bestDist = dist;
                                    closestEnemy = c;
                                }
                            }
                        }
                    }
                }
            }

            if (closestEnemy != null)
            {
                Point point = closestEnemy.MapPositionPoint;
                // PathFromTo also gets the enemy cell as forcedReachable, so the path may end on
                // the enemy's own cell.
                path = PathFromTo(battler, origin, point, point, new List<Point>());
            }
            return path;
        }

        #endregion

        #region Map Validation

        private bool IsMapValid()
        {
            // Both checks must pass. IsMapConnected runs only when the walkable check succeeds.
            return IsMapWalkable() && IsMapConnected();
        }

        private bool IsMapWalkable()
        {
            // Counts walkable cells with a null alliance, so living characters on the map block
            // their cells. At least 24 walkable cells are required.
            int n = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Point current = new Point(i, j);
                    if (IsPositionWalkable(current, null))
                    {
                        n++;
                    }
                }
            }

            return n >= 24;
        }

        private bool IsMapConnected()
        {
            // Builds a throwaway alliance, party and generated character, only to drive
            // GetRegions. The map counts as connected when exactly one region exists for that
            // character's Jump; a map with no walkable cell gives zero regions and fails.
            Alliance alliance = new Alliance();
            Party party = new Party(new HTRandom(0), GameMode.Multiplayer, Game);
            alliance.AddParty(party);
            Character dummy = ((Hartacon)Game).db.GenerateCharacter(new HTRandom(0), -1, 0, 0, false, 0);
            party.AddCharacter(dummy);

            List<Point[]> regions = GetRegions(dummy, new Point(-1, -1), new List<Point>());
            return regions.Count == 1;
        }

        /// <summary>
        /// Most Basic validity check to be run before saving to file
        /// It manages all checks at once to ease their integration & interconnexion
        /// </summary>
        public void Validate()
        {
            // Stores the result in mapData.validated. UpdateMapData calls this after writing the
            // live map back.
            mapData.validated = IsMapValid();
        }

        #endregion

        /// <summary>
        /// Check if any battler from the same alliance is an the cardinal neighbord tile of the Cursor
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public List<Character> FindNeighborAllies(Character character, Point mapPosition)
        {
            // Collects living members of the character's own alliance, other than the character
            // itself, standing on one of Iso.AdjacentPositions(mapPosition). mapPosition may
            // differ from the character's own cell. Needs a SceneBattle scene.
            List<Character> neighbors = new List<Character>();

            foreach (Alliance alliance in ((SceneBattle)scene).alliances)
            {
                if (alliance == character.party.alliance)
                {
                    foreach (Party party in alliance.parties)
                    {
                        foreach (Character neighbor in party.characters)
                        {
                            if (neighbor != character && neighbor.IsAlive && Array.IndexOf(Iso.AdjacentPositions(mapPosition), neighbor.MapPositionPoint) > -1)
                                neighbors.Add(neighbor);
                        }
                    }
                }
            }

            return neighbors;
        }

        /// <summary>
        /// Same as heightCheckOk but with weapon instead of skill
        /// </summary>
        public bool AttackHeightCheckOk(Character character, Point start, Point target)
        {
            // The drop from start to target may be at most MinAttackHeight, and the rise at most
            // MaxAttackHeight plus Jump for characters with a jump attack. With start 4, target
            // 10, MaxAttackHeight 3 and Jump 3, a jump attacker's rise of 6 passes, while without
            // the jump attack it fails.
            int jumpMalus = 0;
            if (character.HasJumpAttack)
                jumpMalus = character.Jump;

            if ((TerrainHeight(start) - TerrainHeight(target)) > character.MinAttackHeight ||
                (TerrainHeight(target) - TerrainHeight(start)) > (character.MaxAttackHeight + jumpMalus))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check for obstacles between the character and its target.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="target"></param>
        /// <returns>True if unobstructed.</returns>
        public bool AttackObstacleCheckOk(Point start, Point target)
        {
            // close range attacks cannot be obstructed and would break algoritm
            if (Iso.Distance(start, target) > 1)
            {
                // Only the cell just before the target is tested: the target's eight neighbours
                // whose direction to the target equals start's direction to the target.
                Point[] adjacentPositions = Iso.AdjacentPositions8(target);

                foreach (Point p in adjacentPositions)
                {
                    //direction to target == direction from communicating point
                    if (Iso.GetDirection8(p, target) == Iso.GetDirection8(start, target))
                    {
                        // That cell blocks when it rises more than 6 above the target, so with the
                        // target at height 2 it blocks at 9 but not at 8.
                        if (TerrainHeight(p) > TerrainHeight(target) + 6)
                            return false;

                        // The cell also blocks when a footprint cell of any object or destructible
                        // that is both impassable and tall lands on it. Short impassable objects
                        // do not stop attacks.
                        foreach (MapObject obj in objects)
                        {
                            if (!obj.passable && obj.tall)
                            {
                                // In case some map objects are represented by a multi-tiles footprint
                                for (int i = 0; i < obj.tileWidth; i++)
                                {
                                    for (int j = 0; j < obj.tileHeight; j++)
                                    {
                                        int x = Iso.RotateX(i, j, obj.orientation);
                                        int y = Iso.RotateY(i, j, obj.orientation);

                                        // 2 Ifs in one, otherwise you get Index out of range exceptions
                                        if (obj.x + x == p.X && obj.y + y == p.Y)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        foreach (MapObject obj in destructibles)
                        {
                            if (!obj.passable && obj.tall)
                            {
                                // In case some map objects are represented by a multi-tiles footprint
                                for (int i = 0; i < obj.tileWidth; i++)
                                {
                                    for (int j = 0; j < obj.tileHeight; j++)
                                    {
                                        int x = Iso.RotateX(i, j, obj.orientation);
                                        int y = Iso.RotateY(i, j, obj.orientation);

                                        // 2 Ifs in one, otherwise you get Index out of range exceptions
                                        if (obj.x + x == p.X && obj.y + y == p.Y)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Targets within Iso.Distance 1 are never obstructed.
            return true;
        }

        /// <summary>
        /// Check if character is attacking a place on or away the map
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public bool AttackRangeCheckOk(Character character, Point start, Point target)
        {
            // Passes only when the Iso.Distance lies within the weapon's inclusive minimum and
            // maximum range and start and target share a row or a column, so a diagonal target in
            // range fails.
            double distance = Iso.Distance(start, target);

            if (distance >= ((Hartacon)Game).db.WeaponData(character.Weapon.id).minRange &&
                distance <= ((Hartacon)Game).db.WeaponData(character.Weapon.id).maxRange)
            {
                if ((start.X == target.X) || (start.Y == target.Y))
                {
                    return true;
                }
            }

            return false;
        }

        public bool SkillHeightCheckOk(Point origin, Point target, SkillData skill)
        {
            // Same direction rules as AttackHeightCheckOk: the drop from origin to target may be
            // at most minHeight and the rise at most maxHeight, both inclusive. With origin 6,
            // target 2 and minHeight 3, the drop of 4 fails.
            if ((TerrainHeight(origin) - TerrainHeight(target)) <= skill.minHeight &&
                (TerrainHeight(target) - TerrainHeight(origin)) <= skill.maxHeight)
            {
                return true;
            }
            return false;
        }

        public bool SkillObstacleCheckOk(Point origin, Point target, SkillData skill)
        {
            // Might be favorable towards attack skills
            if (skill.attackF <= 0)
                return true;
            else
            {
                // Skills with attackF above 0 use the same line test as weapon attacks. Skills
                // with attackF of 0 or below skip obstacles entirely.
                return AttackObstacleCheckOk(origin, target);
            }
        }

        public bool SkillRangeCheckOk(Point start, Point target, SkillData skill, WeaponData weapon)
        {
            // Single-area skills skip the range test.
            if (skill.areaType == AreaType.Single)
                return true;

            double distance = Iso.Distance(start, target);

            // weaponRange skills borrow the weapon's range instead of their own. Both bounds are
            // inclusive and, unlike AttackRangeCheckOk, there is no row-or-column requirement.
            int min = skill.weaponRange ? weapon.minRange : skill.minRange,
                max = skill.weaponRange ? weapon.maxRange : skill.maxRange;

            if (distance <= max && distance >= min)
                return true;

            return false;
        }

        /// <summary>
        /// Check that the height difference between two positions stays within the character's jump
        /// </summary>
        public bool MoveHeightCheckOk(Character character, Point start, Point target)
        {
            // Same rule the path searches apply to each step: the absolute height difference may
            // be at most Jump, in either direction.
            if (Math.Abs(TerrainHeight(start) - TerrainHeight(target)) > character.Jump)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is used to check for AIs position adequacy for attack.
        /// Outdated, inherited from the RPG Maker checks.
        /// THIS SHOULD NOT BE USED FOR GAMEPLAY DEVELOPMENT !
        /// </summary>
        /// <param name="weaponData"></param>
        /// <param name="start"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool AttackRangeCheckOk(WeaponData weaponData, Point start, Point target)
        {
            // Same rule as the instance overload, but it takes weapon data directly, so it needs
            // neither Game nor a character.
            double distance = Iso.Distance(start, target);
            int orientation = (int)Iso.GetDirection8(start, target);

            if (distance >= weaponData.minRange && distance <= weaponData.maxRange)
            {
                if ((start.X == target.X) || (start.Y == target.Y))
                {
                    return true;
                }
            }

            return false;
        }

        public void PointOnCharacter(Character target)
        {
            // The camera switches to following target and moves toward it on the following
            // UpdateCamera calls.
            cameraMode = CameraMode.Target;
            targetCharacter = target;
        }

        /// <summary>
        /// Tell if the camera is exactly on its target character
        /// </summary>
        public bool IsCameraOnTargetCharacter()
        {
            // Projects the target's realPosition at its cell's terrain height with the current
            // rotation and compares the result with PointedLocation exactly, so any pixel of
            // leftover camera movement gives false. targetCharacter must have been set.
            int x = Iso.toScreenX(
                targetCharacter.realPosition.X, targetCharacter.realPosition.Y,
                TerrainHeight(targetCharacter.MapPositionPoint),
                camera.rotation, width, height
                );
            int y = Iso.toScreenY(
                targetCharacter.realPosition.X, targetCharacter.realPosition.Y,
                TerrainHeight(targetCharacter.MapPositionPoint),
                camera.rotation, width, height
                );
            return new Point(x, y) == camera.PointedLocation;
        }

        /// <summary>
        /// Hard set the camera right on the target, not with a smooth movement
        /// </summary>
        public void InstantCameraUpdate()
        {
            // Writes PointedLocation directly, while UpdateCamera only sets TargetLocation and
            // leaves the movement to camera.Update.
            camera.PointedLocation = GetTargetForCamera();
        }

        /// <summary>
        /// Smoothly move the camera according to its mode
        /// </summary>
        /// <param name="gameTime"></param>
        public void UpdateCamera(GameTime gameTime)
        {
            camera.TargetLocation = GetTargetForCamera();
            camera.Update(gameTime);
        }

        public Point GetTargetForCamera()
        {
            // Returns the screen point the camera should center on; a mode not listed in the
            // switch leaves (0, 0). The ActiveBattler modes need a SceneBattle with an active
            // battler, and Target needs targetCharacter, or they throw.
            int x = 0, y = 0;

            switch (cameraMode)
            {
                case CameraMode.ActiveBattler:
                    x = Iso.toScreenX(
                        ActiveBattler.realPosition.X, ActiveBattler.realPosition.Y,
                        TerrainHeight(ActiveBattler.MapPositionPoint),
                        camera.rotation, width, height
                        );
                    y = Iso.toScreenY(
                        ActiveBattler.realPosition.X, ActiveBattler.realPosition.Y,
                        TerrainHeight(ActiveBattler.MapPositionPoint),
                        camera.rotation, width, height
                        );
                    break;
                // Like ActiveBattler, but projected at height 0, so terrain height does not shift
                // the view.
                case CameraMode.ActiveBattlerNoHeight:
                    x = Iso.toScreenX(
                        ActiveBattler.realPosition.X, ActiveBattler.realPosition.Y,
                        0,
                        camera.rotation, width, height
                        );
                    y = Iso.toScreenY(
                        ActiveBattler.realPosition.X, ActiveBattler.realPosition.Y,
                        0,
                        camera.rotation, width, height
                        );
                    break;
                case CameraMode.AreaCenter:
                    x = Iso.toScreenX(
                        AreaCenter().X, AreaCenter().Y,
                        TerrainHeight(AreaCenter()),
                        camera.rotation, width, height
                        );
                    y = Iso.toScreenY(
                        AreaCenter().X, AreaCenter().Y,
                        TerrainHeight(AreaCenter()),
                        camera.rotation, width, height
                        );
                    break;
                case CameraMode.Target:
                    x = Iso.toScreenX(
                        targetCharacter.realPosition.X, targetCharacter.realPosition.Y,
                        TerrainHeight(targetCharacter.MapPositionPoint),
                        camera.rotation, width, height
                        );
                    y = Iso.toScreenY(
                        targetCharacter.realPosition.X, targetCharacter.realPosition.Y,
                        TerrainHeight(targetCharacter.MapPositionPoint),
                        camera.rotation, width, height
                        );
                    break;
                case CameraMode.Free:
                    x = Iso.toScreenX(
                        width / 2, height / 2,
                        0,
                        camera.rotation, width, height
                        );
                    y = Iso.toScreenY(
                        height / 2, height / 2,
                        0,
                        camera.rotation, width, height
                        );
                    break;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Find center point of AoE in battle and in editor scenes
        /// </summary>
        /// <returns></returns>
        private Point AreaCenter()
        {
            // Any scene that is not exactly a SceneBattle is cast to SceneMapEditor, so other
            // scene types throw here.
            if (scene.GetType() == typeof(SceneBattle))
            {
                return ((SceneBattle)scene).AreaCenter;
            }
            else
            {
                return ((SceneMapEditor)scene).AreaCenter;
            }
        }

        /// <summary>
        /// Update events are triggered each Frame (60 times per second)
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // The order matters. Input may change the rotation, the camera target is then computed
            // for it, every sprite's screen properties are recomputed for that camera, and only
            // then are components updated. CheckObstruction runs last, so it compares the Z values
            // and bounds just produced.
            base.Update(gameTime);
            UpdateInput();
            UpdateCamera(gameTime);
            UpdateAnimations(gameTime);
            UpdateTilesAndObjects(gameTime);
            UpdateDestructibles(gameTime);
            UpdateProjectiles(gameTime);
            UpdatePivots(gameTime);
            UpdateAreaIndicators(gameTime);
            UpdateRangeIndicators(gameTime);
            UpdateSpawnPositionIndicators(gameTime);
            UpdateUnpassablePositionIndicators(gameTime);
            UpdatePointedTileIndicators(gameTime);

            // The indexed loop reads Count on each pass. Null entries and disabled components are
            // skipped.
            for (int i = 0; i < Components.Count; i++)
            {
                if (Components[i] != null && Components[i].Enabled)
                {
                    Components[i].Update(gameTime);
                }
            }

            CheckObstruction();
        }

        private void CheckObstruction()
        {
            // SeeThrough 0 keeps everything at opacity 255. Value 1 halves what overlaps, 2 also
            // halves every tall object in battle, and 3 hides overlapping sprites completely.
            // Opacity is recomputed from scratch every frame, so nothing stays faded once the
            // overlap ends.
            foreach (Character character in characters)
            {
                bool display = false;

                if (options.SeeThrough > 0)
                {
                    foreach (Character target in characters)
                    {
                        // A life indicator counts as covered when its character's Z is greater
                        // than another character's pose Z and its bounds meet that pose's bounds.
                        // A character never covers itself, since its Z is not greater than its
                        // own.
                        if (character.characterPose.Z > target.characterPose.Z &&
                            !Rectangle.
                            Intersect(character.lifeIndicator.Bounds, target.characterPose.bounds).IsEmpty)
                        {
                            display = true;
                        }
                    }
                }

                if (display)
                {
                    if (options.SeeThrough == 1 || options.SeeThrough == 2)
                        character.lifeIndicator.Opacity.Value = 128;
                    if (options.SeeThrough == 3)
                        character.lifeIndicator.Opacity.Value = 0;
                }
                else
                {
                    character.lifeIndicator.Opacity.Value = 255;
                }
            }

            foreach (MapObject obj in objects)
            {
                bool display = false;
                // Objects fade only in battle scenes. In any other scene they are drawn fully
                // opaque.
                if (scene != null && scene.GetType() == typeof(SceneBattle))
                {
                    if (options.SeeThrough == 2 && obj.tall)
                        display = true;
                    else if (options.SeeThrough > 0)
                    {
                        foreach (Character character in characters)
                        {
                            if (!character.buried && obj.sprite.Z > character.characterPose.Z)
                            {
                                // The overlap area must exceed 400 / Zoom square pixels, so at
                                // Zoom 2 it must be larger than 200. Buried characters never fade
                                // objects.
                                Rectangle intersection = Utils.ShrinkToChar(character.characterPose.bounds, camera.Zoom);
                                Rectangle.Intersect(ref obj.sprite.bounds, ref intersection, out intersection);
                                // if charactere pose takes up less than 20x20 pixels, don't bother
                                if (!intersection.IsEmpty && intersection.Width * intersection.Height > 400 / camera.Zoom)
                                {
                                    display = true;
                                }
                            }
                        }
                    }
                }

                if (display)
                {
                    if (options.SeeThrough == 1 || options.SeeThrough == 2)
                        obj.sprite.Opacity.Value = 128;
                    if (options.SeeThrough == 3)
                        obj.sprite.Opacity.Value = 0;
                }
                else
                {
                    obj.sprite.Opacity.Value = 255;
                }
            }
        }

        /// <summary>
        /// Update animation playback, and remove finished animations,
        /// Play on Map animations, hit splashes and damage notifications among others
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateAnimations(GameTime gameTime)
        {
            // Walks backwards, so removing a finished animation does not skip the one after it.
            for (int i = animations.Count; i > 0; i--)
            {
                animations[i - 1].Update(gameTime);

                if (animations[i - 1].ended)
                {
                    animations.Remove(animations[i - 1]);
                }
            }
        }

        private void UpdateInput()
        {
            if (Input.Trigger(Command.Left2))
            {
                // Rotation stays in the range 0 to 3. Left2 adds 1, so 3 becomes 0; Right2 adds 3
                // instead of subtracting 1, so 0 becomes 3 without going negative. After each turn
                // the camera jumps straight to its target.
                camera.rotation = (camera.rotation + 1) % 4;
                InstantCameraUpdate();
            }

            if (Input.Trigger(Command.Right2))
            {
                camera.rotation = (camera.rotation + 3) % 4;
                InstantCameraUpdate();
            }

            if (Input.Trigger(Command.Down2))
            {
                camera.ZoomOut();
            }

            if (Input.Trigger(Command.Up2))
            {
                camera.ZoomIn();
            }
        }

        /// <summary>
        /// Tiles and scene objects might need update if map is in mid-editing phase (Height manipulation)
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateTilesAndObjects(GameTime gameTime)
        {
            // Every tile and object gets fresh screen properties each frame, so height edits and
            // camera changes show up immediately.
            foreach (MapObject tile in tiles)
            {
                tile.UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
            }
            foreach (MapObject obj in objects)
            {
                obj.UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
            }
        }

        /// <summary>
        /// Projectiles must always be refreshed because they are displaced and rotated (Projectile.cs)
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateProjectiles(GameTime gameTime)
        {
            // Walks backwards, so removals are safe. An arrived projectile leaves both Components
            // and projectiles in the same frame.
            for (int i = projectiles.Count; i > 0; i--)
            {
                projectiles[i - 1].UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
                if (projectiles[i - 1].Arrived == true)
                {
                    Components.Remove(projectiles[i - 1]);
                    projectiles.Remove(projectiles[i - 1]);
                }
            }
        }

        /// <summary>
        /// Objects and Barrels used as obstacles may also be destroyed during battle,
        /// they need to appear/disappear of the battle and to update their visual.
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateDestructibles(GameTime gameTime)
        {
            // Only refreshes screen positions. Destroyed destructibles are removed by
            // RemoveDestructibles, not here.
            foreach (MapObject obj in destructibles)
            {
                obj.UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
            }
        }

        /// <summary>
        /// Used to play animations on the ground, sometimes indicating something
        /// once finished the animation is deleted from the map
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdatePivots(GameTime gameTime)
        {
            // Walks backwards, so removals are safe. An ended pivot leaves this list, which stops
            // its screen refresh here.
            for (int i = pivots.Count; i > 0; i--)
            {
                pivots[i - 1].UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
                // Pivots are ony used for animation so far
                if (pivots[i - 1].sprite.ended)
                {
                    pivots.Remove(pivots[i - 1]);
                }
            }
        }

        /// <summary>
        /// When skill are selected, their area can be computed first 
        /// As this computation is just dependant on the point the cursor is pointing at
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateAreaIndicators(GameTime gameTime)
        {
            // Area indicators are refreshed every frame because the camera may have moved or
            // rotated.
            for (int i = 0; i < areaIndicators.Count; i++)
            {
                areaIndicators[i].UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
            }
        }

        /// <summary>
        /// When skill are selected, their range can be computed first 
        /// As this computation is just dependant on the character position and its skills
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateRangeIndicators(GameTime gameTime)
        {
            // Refreshed every frame for the same camera reasons as the area indicators.
            for (int i = 0; i < rangeIndicators.Count; i++)
            {
                rangeIndicators[i].UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
            }
        }

        private void UpdateSpawnPositionIndicators(GameTime gameTime)
        {
            // Keeps spawn markers aligned with the current camera offset, rotation and zoom.
            for (int i = 0; i < spawnPositionIndicators.Count; i++)
            {
                spawnPositionIndicators[i].UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
            }
        }

        private void UpdateUnpassablePositionIndicators(GameTime gameTime)
        {
            // Keeps unpassable markers aligned with the current camera offset, rotation and zoom.
            for (int i = 0; i < unpassablePositionIndicators.Count; i++)
            {
                unpassablePositionIndicators[i].UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
            }
        }

        // PointTileIndicator

        private void UpdatePointedTileIndicators(GameTime gameTime)
        {
            // When no tile is under the mouse, the highlight keeps its previous cell but is still
            // updated and repositioned for the camera.
            if (ShouldDrawPointedTileIndicator)
            {
                MapObject tile = PointedTile;
                if (tile != null)
                {
                    pointedTileInficatorBack.x = tile.x;
                    pointedTileInficatorBack.y = tile.y;
                    pointedTileInficatorBack.height = TerrainHeight(new Point(tile.x, tile.y));

                    pointedTileInficatorFront.x = tile.x;
                    pointedTileInficatorFront.y = tile.y;
                    pointedTileInficatorFront.height = TerrainHeight(new Point(tile.x, tile.y));
                }

                pointedTileInficatorBack.Update(gameTime);
                pointedTileInficatorFront.Update(gameTime);

                pointedTileInficatorBack.UpdateScreenProperties(width, height, camera.offset, camera.rotation,
                    camera.Zoom);
                pointedTileInficatorFront.UpdateScreenProperties(width, height, camera.offset, camera.rotation,
                    camera.Zoom);
            }
        }

        public MapObject PointedTile
        {
            get
            {
                // Tests every tile's diamond against the mouse. The diamond is 100 by 50 pixels
                // divided by Zoom, so 50 by 25 at Zoom 2. Of the tiles hit, the one with the
                // greatest sprite z wins, and the result is null when the mouse position is
                // invalid or no tile is hit.
                if (Input.IsMousePositionValid())
                {
                    MapObject pointedTile = null;

                    foreach (MapObject tile in tiles)
                    {
                        Rectangle rect = new Rectangle(
                            tile.sprite.x,
                            tile.sprite.y,
                            (int)(100f / camera.Zoom),
                            (int)(50f / camera.Zoom));

                        if (Utils.IsInsideIso(rect, Input.MousePosition()))
                        {
                            // Resolve ambiguity with Isometric visual overlap: prioritize the most visible/accessible tile
                            if (pointedTile == null || (tile.sprite.z > pointedTile.sprite.z))
                            {
                                pointedTile = tile;
                            }
                        }
                    }

                    return pointedTile; // may be null but must be careful to not Update with a null value;
                }

                return null; // cursor outside map
            }
        }

        #region Drawing

        public override void Draw(GameTime gameTime)
        {
            // The caller must have begun spriteBatch, as GetMapPreview does. Animations are drawn
            // first, then the text labels, then every component, and the pointed-tile highlight
            // comes last.
            base.Draw(gameTime);

            foreach (Animation a in animations)
            {
                a.Draw(spriteBatch);
            }

            // Shows the active battler's terrain height, for example "4h".
            if (ActiveBattler != null)
            {
                sb.Length = 0;
                sb.AppendNumber(TerrainHeight(ActiveBattler.MapPositionPoint));
                sb.Append("h");
                Utils.DrawTextBordered(
                    spriteBatch,
                    new Rectangle(1140, 596, 60, 36),
                    sb.ToString(),
                    font,
                    Color.White,
                    Color.Black,
                    0.02f);
            }

            // Shows the terrain height of the area center in the same format, next to the
            // battler's label.
            if (ShouldDrawAreaCenterHeight)
            {
                sb.Length = 0;
                sb.AppendNumber(TerrainHeight(AreaCenter()));
                sb.Append("h");
                Utils.DrawTextBordered(
                    spriteBatch,
                    new Rectangle(1200, 596, 48, 26),
                    sb.ToString(),
                    font,
                    Color.LightCoral,
                    Color.Black,
                    0.025f);
            }

            if (scene != null && scene.GetType() == typeof(SceneBattle) &&
                ((SceneBattle)scene).turn > 0)
            {
                sb.Length = 0;
                sb.Append("Turn ");
                sb.AppendNumber(((SceneBattle)scene).turn);
                sb.Append("/");
                // The label reads "Turn 5/" followed by the first three characters of battle
                // option 2's view text.
                sb.Append(((SceneBattle)scene).battleOptions.options[2].StringValueView.Substring(0, 3));
                Utils.DrawTextBordered(
                    spriteBatch,
                    new Rectangle(1140, 656, 120, 26),
                    sb.ToString(),
                    font,
                    Color.Ivory,
                    Color.Black,
                    0.23f);
            }

            if (scene != null && scene.GetType() == typeof(SceneBattle) &&
                ((SceneBattle)scene).turnTimeoutActive)
            {
                // turnTimeout is multiplied by 0.001 and rounded up, so 2500 shows 3 and 2001 also
                // shows 3.
                Utils.DrawTextBordered(spriteBatch, new Rectangle(600, 24, 80, 24), "Time",
                   font, Color.White, Color.Black, 0.23f, TextAlign.Center);
                Utils.DrawTextBordered(spriteBatch, new Rectangle(600, 44, 80, 48),
                    Math.Ceiling(0.001 * ((SceneBattle)scene).turnTimeout).ToString(),
                    font, Color.White, Color.Black, 0.23f, TextAlign.Center);
            }

            if (scene != null && scene.GetType() == typeof(SceneMapEditor))
            {
                Utils.DrawTextBordered(spriteBatch, new Rectangle(1040, 632, 220, 24), mapData.name,
                      font, Color.Ivory, Color.Black, 0.025f, TextAlign.Right);
            }

            // bounds restarts as (0, 0, 0, 0) and grows by union with every MapObject component's
            // sprite bounds. The empty start sits at the origin, so the union always includes (0,
            // 0).
            bounds = new Rectangle(0, 0, 0, 0);
            for (int i = 0; i < Components.Count; i++)
            {
                GameComponent component = Components[i];
                if (component is DrawableGameComponent && ((DrawableGameComponent)component).Visible)
                {
                    ((DrawableGameComponent)component).Draw(gameTime);
                }

                if (component is MapObject)
                {
                    ((MapObject)component).Draw(gameTime);
                    bounds = Rectangle.Union(
                        bounds,
                        ((MapObject)component).sprite.bounds);
                }
            }

            // skillName is drawn on every Draw, centered in this rectangle. An empty string draws
            // nothing visible.
            Utils.DrawTextBordered(spriteBatch, new Rectangle(344, 360, 640, 48), skillName,
                font, Color.White, Color.Black, 0.23f, TextAlign.Center);

            if (ShouldDrawPointedTileIndicator)
            {
                pointedTileInficatorBack.Draw(gameTime);
                pointedTileInficatorFront.Draw(gameTime);
            }
        }

        #endregion

        #region Overlaying method

        internal void Overlay()
        {
            // Applies Overlay to destructibles, animations, tiles and objects. Characters,
            // projectiles and indicators are not included, and HideOverlay undoes the same set.
            foreach (MapObject obj in destructibles)
            {
                obj.sprite.Overlay();
            }
            foreach (Animation animation in animations)
            {
                animation.Overlay();
            }
            foreach (MapObject tile in tiles)
            {
                tile.sprite.Overlay();
            }
            foreach (MapObject obj in objects)
            {
                obj.sprite.Overlay();
            }
        }

        internal void HideOverlay()
        {
            foreach (MapObject obj in destructibles)
            {
                obj.sprite.HideOverlay();
            }
            foreach (Animation animation in animations)
            {
                animation.HideOverlay();
            }
            foreach (MapObject tile in tiles)
            {
                tile.sprite.HideOverlay();
            }
            foreach (MapObject obj in objects)
            {
                obj.sprite.HideOverlay();
            }
        }

        #endregion

        /// <summary>
        /// Text that Draw shows centered at (344, 360) each frame. Callers set it, and set it back
        /// to an empty string to hide it.
        /// </summary>
        public string skillName = "";
    }
}

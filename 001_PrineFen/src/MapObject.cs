/*
 * Represents one placed tile object on an isometric map and wraps an Animation configured from the
 * tile's data. Construction copies tile properties and optionally a map position, Initialize
 * resolves the texture path and loads the sprite, and UpdateScreenProperties must run whenever the
 * view changes to project the position to screen coordinates and compute draw depth. Draw renders
 * one or several tiles depending on footprint, and Compare gives an x-then-y order for sorting.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IsoMapEditor.Classes;

namespace PrineFen
{
    public class MapObject : GameComponent
    {
    #region Params
        public int x, y, height;
        public int tileWidth, tileHeight;
        public Animation sprite;
        string textureName;
        public MapObjectType type;

        public bool passable, tall;
        public bool ceiling;

        string contentPath;

        public int id;
        public int hp;
        public int orientation = 0;

        SpriteBatch spriteBatch;
    #endregion
    #region Init

        public MapObject(Microsoft.Xna.Framework.Game game, MapTile mt, TileData tileData, MapObjectType type, string tilesetId, int id, SpriteBatch spriteBatch) : base(game)
        {
            this.spriteBatch = spriteBatch;

            // The tileset folder is only known here; the other constructor leaves contentPath
            // null, which produces "Tiles/" plus the texture name unless SetContentPath is called
            // before Initialize.
            Init(tileData, type, id);
            
            InitPosition(mt.X, mt.Y, mt.Height, mt.Orientation);
            
            contentPath = tilesetId + "/";
            
            
        }

        public MapObject(Microsoft.Xna.Framework.Game game, TileData tileData, MapObjectType type, SpriteBatch spriteBatch) : base(game)
        {
            this.spriteBatch = spriteBatch;

            Init(tileData, type, -1);
        }

        void Init(TileData tileData, MapObjectType type, int id)
        {
            passable = tileData.passable;
            tall = tileData.tall;
            ceiling = tileData.ceiling;
            tileWidth = tileData.width;
            tileHeight = tileData.height;

            sprite = new Animation(Game);
            sprite.ox = tileData.ox;
            sprite.oy = tileData.oy;
            sprite.frames = tileData.frames;
            // Integer division: 8 frames in 2 rows gives 4 columns.
            sprite.columns = tileData.frames / tileData.animationRows;
            sprite.rows = tileData.animationRows;
            sprite.orientations = tileData.orientations;
            sprite.animationTic = tileData.animationSpeed;

            this.type = type;

            // Keeps the file name up to its first dot, e.g. "rock.png" becomes "rock".
            textureName = tileData.filename.Split('.')[0];

            this.id = id;
        }
        
        public void InitPosition(int x, int y, int height, int orientation)
        {
            this.x = x; this.y = y; this.height = height;
            this.orientation = orientation;
            // Staggers animations by column, e.g. with 4 frames an object at x 5 starts at frame
            // 1.
            sprite.frameOffset = x % sprite.frames;
        }

        public void SetContentPath(string path)
        {
            this.contentPath = path;
        }
        #endregion

        // Most important methods

        public override void Initialize()
        {
            base.Initialize();

            // Must follow any SetContentPath call, because the path is fixed here when the sprite
            // initializes.
            sprite.textureName = "Tiles/" + contentPath + textureName;
            sprite.Initialize();

            if (type == MapObjectType.Object || type == MapObjectType.Destructible || type == MapObjectType.ObjectPreview)
            {
                sprite.InitObjectOffsets();
            }
        }

        public void UpdateScreenProperties(int mapwidth, int mapheight, Point offset, int rotation, float zoom)
        {
            // Map coordinates are projected for the current rotation, scaled by zoom, then shifted
            // by the scroll offset.
            sprite.x = (int)(Iso.toScreenX(x, y, height, rotation, mapwidth, mapheight) / zoom) - offset.X;
            sprite.y = (int)(Iso.toScreenY(x, y, height, rotation, mapwidth, mapheight) / zoom) - offset.Y;
            // The small 1e-6 times screen x term breaks depth ties between objects at the same
            // isometric depth.
            sprite.Z = Iso.toScreenZ(x, y, rotation, mapwidth, mapheight) + 0.000001f * sprite.x;
            sprite.Zoom = zoom;
            // Combines the object's facing with the view rotation, e.g. orientation 3 and rotation
            // 2 gives 1.
            sprite.orientation = (this.orientation + rotation) % 4;

            // Each type adds its own fixed bias to depth, from 0.1 for tile previews up to 9 for
            // front area indicators, keeping those types in a fixed order relative to one another;
            // only one type branch can match, while ceiling adds 3 on top.
            if (type == MapObjectType.TilePreview)
            {
                sprite.Z += 0.1f;
            }
            if (type == MapObjectType.RangeIndicator)
            {
                sprite.Z += 2.0f;
            }
            if (type == MapObjectType.AreaIndicator)
            {
                sprite.Z += 4.0f;
            }
            if (type == MapObjectType.UnpassablePosition)
            {
                sprite.Z += 4.1f;
            }
            if (type == MapObjectType.SpawnPosition)
            {
                sprite.Z += 4.1f;
            }
            if (type == MapObjectType.AreaIndicatorFront)
            {
                sprite.Z += 9.0f;
            }
            if (type == MapObjectType.SupportIndicator)
            {
                sprite.Z += 5;
            }
            if (type == MapObjectType.Object)
            {
                sprite.Z += 6;
            }
            if (type == MapObjectType.ObjectPreview)
            {
                sprite.Z += 6.1f;
            }
            if (type == MapObjectType.Destructible)
            {
                sprite.Z += 6;
            }
            if (type == MapObjectType.Cover)
            {
                // Cover with orientation 0 or 1 gets the lower bias of 3 and otherwise 9, matching
                // the front area indicators.
                if (sprite.orientation < 2)
                {
                    sprite.Z += 3;
                }
                else
                {
                    sprite.Z += 9;
                }
            }
            if (ceiling)
            {
                sprite.Z += 3.0f;
            }
        }

        public override void Update(GameTime gameTime)
        {
            sprite.Update(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            // Objects larger than one tile use DrawMulti, which takes height before width.
            if (tileWidth > 1 || tileHeight > 1)
            {
                sprite.DrawMulti(spriteBatch, tileHeight, tileWidth);
            }
            else
            {
                sprite.Draw(spriteBatch);
            }
        }
        /// <summary>
        /// Orders ascending by x, then by y, returning 0 only for equal positions; suitable for
        /// List.Sort.
        /// </summary>
        public static int Compare(MapObject a, MapObject b)
        {
            if (a.x < b.x)
            {
                return -1;
            }
            else if (a.x > b.x)
            {
                return 1;
            }
            else
            {
                if (a.y < b.y)
                {
                    return -1;
                }
                else if (a.y > b.y)
                {
                    return 1;
                }
                else return 0;
            }
        }
    }
}

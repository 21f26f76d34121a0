/*
 * Shows a grid of map-editor palette entries filtered by the selected MapObjectType, and draws an
 * animated sprite for each entry. LoadContent builds one master list from the tileset, skipping
 * its first entry, then adds four generated spawn circles and one unpassable marker. It builds an
 * Animation for each entry and groups the sprites into lists by kind. RefreshData filters the
 * master list by layer into tileData, which drives ItemCount, row layout and SelectedTileData.
 * Setting Type retitles the window and reruns the filter, and DrawItemOnContents picks a sprite
 * list by the same type and indexes it by item position.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PrineFen
{
    class WindowTileSelect : WindowSelectable
    {
        /// <summary>
        /// Pixel width and height of each drawn cell; it is also passed to the base constructor.
        /// </summary>
        const int size = 76;

        private IsoMapEditor.Classes.TilesetData tilesetData;
        /// <summary>
        /// Every selectable entry of every kind, in load order; tileData is a filtered view of it
        /// that RefreshData rebuilds.
        /// </summary>
        private List<IsoMapEditor.Classes.TileData> allTiles;
        private List<IsoMapEditor.Classes.TileData> tileData;

        private List<Animation> tileSprites;
        private List<Animation> objectSprites;
        private List<Animation> teamSprites;
        private Animation unpassableSprite;

        private MapObjectType type;
        public IsoMapEditor.Classes.TileData SelectedTileData
        {
            // Index points into the filtered tileData list, so the result depends on the current
            // Type; an empty list throws.
            get { return tileData[Index]; }
        }

        public MapObjectType Type
        {
            get { return type; }
            set
            {
                // The field is assigned before RefreshData so that the layer filter uses the new
                // type.
                type = value;

                if (type == MapObjectType.Tile)
                    title = "TERRAIN";
                else if (type == MapObjectType.Object)
                    title = "OBJECTS";
                else if (type == MapObjectType.SpawnPosition)
                    title = "SPAWN";
                else
                    title = "TOOLS";

                RefreshData();
            }
        }

        public WindowTileSelect(Microsoft.Xna.Framework.Game game, int x, int y, IsoMapEditor.Classes.TilesetData tilesetData)
            : base(game, x, y, 228, 456, size, size,3,0,0)
        {
            this.tilesetData = tilesetData;
            tileData = new List<IsoMapEditor.Classes.TileData>();
            allTiles = new List<IsoMapEditor.Classes.TileData>();
            tileSprites = new List<Animation>();
            objectSprites = new List<Animation>();
            teamSprites = new List<Animation>();

            indicatorSize = 0;

            title = "TERRAIN";
            // The field is set directly rather than through Type, so no filtering runs before
            // LoadContent has filled allTiles.
            type = MapObjectType.Tile;
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Starts at 1, so tileset entry 0 is never offered. Layer 0 entries go to tileSprites
            // and every other layer goes to objectSprites, both in tileset order.
            for (int i = 1; i < tilesetData.tiles.Count; ++i)
            {
                IsoMapEditor.Classes.TileData tile = tilesetData.tiles[i];
                allTiles.Add(tile);

                Animation animation = new Animation(Game);
                animation.frames = tile.frames;
                // All frames sit in one row of the sheet, so columns equals the frame count.
                animation.columns = tile.frames;
                animation.rows = 1;
                animation.orientations = tile.orientations;
                animation.animationTic = tile.animationSpeed;
                char[] splitter = { '.' };
                // Drops everything from the first dot in the file name, so a file named grass.png
                // loads the texture Tiles/<tileset id>/grass.
                animation.textureName = "Tiles/" + tilesetData.id + "/" + tile.filename.Split(splitter)[0];
                animation.Initialize();

                if (tile.layer == 0)
                    tileSprites.Add(animation);
                else
                    objectSprites.Add(animation);
            }

            // Builds four spawn entries with ids 0 to 3. Each loads its own circle texture
            // straight from Tiles rather than from the tileset folder, and frames / animationRows
            // gives 4 columns.
            for (int i = 0; i < 4; ++i)
            {
                IsoMapEditor.Classes.TileData tile = new IsoMapEditor.Classes.TileData();
                tile.id = i;
                tile.width = 1;
                tile.height = 1;
                tile.orientations = 1;
                tile.frames = 4;
                tile.animationRows = 1;
                tile.animationSpeed = 150;
                tile.layer = (int)MapObjectType.SpawnPosition;
                tile.filename = "Circle-"+i;

                allTiles.Add(tile);

                Animation animation = new Animation(Game);
                animation.frames = tile.frames;
                animation.columns = tile.frames / tile.animationRows;
                animation.rows = tile.animationRows;
                animation.orientations = tile.orientations;
                animation.animationTic = tile.animationSpeed;
                animation.textureName = "Tiles/" + tile.filename;
                animation.Initialize();

                teamSprites.Add(animation);
            }

            {//Unpassable square
                // A single unpassable entry with id -1. It joins allTiles, but its sprite is kept
                // on its own rather than in a list.
                IsoMapEditor.Classes.TileData tile = new IsoMapEditor.Classes.TileData();
                tile.id = -1;
                tile.width = 1;
                tile.height = 1;
                tile.orientations = 1;
                tile.frames = 4;
                tile.animationRows = 1;
                tile.animationSpeed = 150;
                tile.layer = (int)MapObjectType.Unpassable;
                tile.filename = "Unpassable";

                allTiles.Add(tile);

                Animation animation = new Animation(Game);
                animation.frames = tile.frames;
                animation.columns = tile.frames / tile.animationRows;
                animation.rows = tile.animationRows;
                animation.orientations = tile.orientations;
                animation.animationTic = tile.animationSpeed;
                animation.textureName = "Tiles/" + tile.filename;
                animation.Initialize();

                unpassableSprite = animation;
            }

            RefreshData();
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Cell position comes from the item index in row-major order: with ColumnCount 3, item
            // 4 lands at column 1, row 1.
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);

            Rectangle rect = new Rectangle(x, y, size, size);

            if (type == MapObjectType.Tile)
            {
                // i indexes the sprite list directly, so the sprite list must hold the same
                // entries in the same order as the filtered tileData.
                tileSprites[i].x = x;
                tileSprites[i].y = y;
                tileSprites[i].z = 0.1f;
                tileSprites[i].Draw(spriteBatch, rect);
            }
            else if (type == MapObjectType.Object)
            {
                objectSprites[i].x = x;
                objectSprites[i].y = y;
                objectSprites[i].z = 0.1f;
                objectSprites[i].Draw(spriteBatch, rect);
            }
            else if (type == MapObjectType.SpawnPosition)
            {
                teamSprites[i].x = x;
                teamSprites[i].y = y;
                teamSprites[i].z = 0.1f;
                teamSprites[i].Draw(spriteBatch, rect);
            }
            else
            {
                // Any other type, Unpassable included, draws the one shared unpassable sprite for
                // every item.
                unpassableSprite.x = x;
                unpassableSprite.y = y;
                unpassableSprite.z = 0.1f;
                unpassableSprite.Draw(spriteBatch, rect);
            }
        }

        #region ItemManagment
        protected override int ItemCount()
        {
            // Counts only the entries that match the current Type, so changing Type changes the
            // number of selectable items.
            return tileData.Count;
        }

        private void RefreshData()
        {
            tileData.Clear();

            foreach (IsoMapEditor.Classes.TileData tile in allTiles)
            {
                if (tile.layer == (int)type)
                    tileData.Add(tile);
            }

            // Integer ceiling of count / columns: 7 items in 3 columns gives 1 + 6 / 3 = 3 rows.
            // With no items, (0 - 1) / columns truncates toward zero, so rows is 1, not 0.
            if (columns == 0)
                rows = 0;
            else
                rows = 1 + (tileData.Count - 1) / columns;

            // tileData and rows are both updated before these two calls run.
            NewRenderTarget();
            Refresh();
        }
        #endregion
    }
}

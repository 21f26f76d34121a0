/*
 * Names a tileset and holds its tiles; Tile scans them in list order and returns the first tile
 * with a matching id, or null when none matches.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace IsoMapEditor.Classes
{
    public class TilesetData
    {
        public List<TileData> tiles;
        public string name;
        public int id;

        public TileData Tile(int id)
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].id == id)
                {
                    return tiles[i];
                }
            }
            return null;
        }

    }
}

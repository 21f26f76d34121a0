/*
 * Holds one isometric map (header fields, tile array and online metadata) and writes or reads the
 * header and tiles on a NetMessage. Serialize and Deserialize use the same order: id, name,
 * tilesetId, width, height, then the tiles.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using BelveVik;

namespace IsoMapEditor.Classes
{
    [Serializable()]
    public class MapData
    {

        public int id;
        public string name;
        public int tilesetId;
        public int width;
        public int height;

        [ContentSerializerIgnore]
        public bool export;

        public MapTile[] maptiles;
        public bool validated;
        public string author;
        public bool network;
        public int downloads;
        /// <summary>
        /// Optional, so content files without an authorId still load.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public UInt64 authorId;
        /// <summary>
        /// Excluded from both content and XML serialization; ReadMapsDataUpdate2 builds it from the
        /// author fields.
        /// </summary>
        [ContentSerializerIgnore]
        [XmlIgnore]
        public Player player;
        /// <summary>
        /// Writes every element of maptiles, however many there are, while Deserialize reads
        /// exactly width × height tiles, so the array must have that length.
        /// </summary>
        public void Serialize(NetMessage msg)
        {
            msg.Write(id);
            msg.Write(name);
            msg.Write(tilesetId);
            msg.Write(width);
            msg.Write(height);

            foreach(MapTile mt in maptiles)
                mt.Serialize(msg);
        }
        public void Deserialize(NetMessage inc)
        {
            id = inc.ReadInt32();
            name = inc.ReadString();
            tilesetId = inc.ReadInt32();
            width = inc.ReadInt32();
            height = inc.ReadInt32();
            // The long multiplication keeps this check from overflowing: 50000 × 50000 exceeds
            // int.MaxValue and is rejected before any tile is read.
            if (width < 0 || height < 0 || (long)width * height > int.MaxValue)
                throw new FormatException("Invalid map dimensions.");
            // Example: a 40 × 30 map reads 1200 tiles.
            int count = width * height;
            List<MapTile> tiles = new List<MapTile>();
            for (int i = 0; i < count; i++)
            {
                MapTile mt = new MapTile();
                mt.Deserialize(inc);
                tiles.Add(mt);
            }
            maptiles = tiles.ToArray();
        }
    }

}

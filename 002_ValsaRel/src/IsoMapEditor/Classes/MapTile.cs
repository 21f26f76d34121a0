/*
 * Stores one editor map cell's position, height, tile, object, team, orientation and
 * forced-unpassable flag, and raises per-attribute change flags whenever a property is set. Every
 * flag starts true, so a new tile counts as fully changed, and the flags are left out of both XML
 * and content serialization. Serialize and Deserialize copy seven int32 values through a
 * NetMessage in a fixed order. Deserialize sets the fields directly, so it raises no flags.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using BelveVik;

namespace IsoMapEditor.Classes
{
    public class MapTile
    {
        #region --- Properties ---

        private int x;
        private int y;
        private int height;
        private int tileId;
        private int objectId;
        private int teamId;
        private int orientation;
        private bool forcedUnpassable;

        public int X
        {
            get { return x; }
            set 
            {
                // A position change raises the tile, object and height flags together; the team
                // and unpassable flags are left as they are.
                x = value;
                TileIdChanged = true;
                ObjectIdChanged = true;
                HeightChanged = true;
            }
        }

        public int Y
        {
            get { return y; }
            set 
            {
                y = value;
                TileIdChanged = true;
                ObjectIdChanged = true;
                HeightChanged = true;
            }
        }

        public int Height
        {
            get { return height; }
            set 
            { 
                height = value;
                HeightChanged = true;
            }
        }

        public int TileId
        {
            get { return tileId; }
            set 
            { 
                tileId = value;
                TileIdChanged = true;
            }
        }

        public int ObjectId
        {
            get { return objectId; }
            set 
            {
                objectId = value;
                ObjectIdChanged = true;
            }
        }

        public int TeamId
        {
            get { return teamId; }
            set 
            { 
                teamId = value;
                TeamIdChanged = true;
            }
        }

        public int Orientation
        {
            get { return orientation; }
            set 
            {
                // Orientation has no flag of its own and raises the object flag instead.
                orientation = value;
                ObjectIdChanged = true;
            }
        }

        public bool ForcedUnpassable
        {
            get { return forcedUnpassable; }
            set 
            { 
                forcedUnpassable = value;
                ForcedUnpassableChanged = true;
            }
        }

        /// <summary>
        /// Nothing in this class sets these flags false.
        /// </summary>
        [XmlIgnore]
        [ContentSerializerIgnore]
        public bool HeightChanged = true;
        [XmlIgnore]
        [ContentSerializerIgnore]
        public bool TileIdChanged = true;
        [XmlIgnore]
        [ContentSerializerIgnore]
        public bool ObjectIdChanged = true;
        [XmlIgnore]
        [ContentSerializerIgnore]
        public bool TeamIdChanged = true;
        [XmlIgnore]
        [ContentSerializerIgnore]
        public bool ForcedUnpassableChanged = true;

        #endregion

        /// <summary>
        /// Keeps every field at its default, so TeamId is 0 here but -1 from the other constructor.
        /// </summary>
        public MapTile()
        {

        }

        public MapTile(int x, int y)
        {
            this.x = x;
            this.y = y;
            this.height = 0;
            // These three go through their properties and raise their flags, although every flag
            // is already true.
            this.TileId = 0;
            this.ObjectId = 0;
            this.TeamId = -1;
            this.orientation = 0;
        }

        /// <summary>
        /// Writes 28 bytes: x, y, height, tileId, objectId, teamId, orientation; forcedUnpassable
        /// is not sent.
        /// </summary>
        public void Serialize(NetMessage msg)
        {
            msg.Write(this.x);
            msg.Write(this.y);
            msg.Write(this.height);
            msg.Write(this.tileId);
            msg.Write(this.objectId);
            msg.Write(this.teamId);
            msg.Write(this.orientation);
        }

        /// <summary>
        /// Has to read in the same order that Serialize wrote, starting at the tile's first value
        /// in the stream.
        /// </summary>
        public void Deserialize(NetMessage inc)
        {
            this.x = inc.ReadInt32();
            this.y = inc.ReadInt32();
            this.height = inc.ReadInt32();
            this.tileId = inc.ReadInt32();
            this.objectId = inc.ReadInt32();
            this.teamId = inc.ReadInt32();
            this.orientation = inc.ReadInt32();
        }

    }
}

/*
 * Describes one tile image for the content pipeline: its frames, orientations, animation, offsets,
 * passability, size and layer, with some fields that may be absent.
 */
using Microsoft.Xna.Framework.Content;

namespace IsoMapEditor.Classes
{
    public class TileData
    {
        public string filename;
        public int frames;
        public int orientations;
        public int animationSpeed;
        [ContentSerializer(Optional = true)]
        public int animationRows;
        public int ox;
        public int oy;
        public bool passable;
        [ContentSerializer(Optional = true)]
        public bool tall;
        [ContentSerializer(Optional = true)]
        public bool ceiling;
        public int width;
        public int height;
        [ContentSerializer(Optional = true)]
        public int layer;	// < 0 LAYER_SPRITES, = LAYER_MOVE, > 0 LAYER_LABELS
        [ContentSerializer(Optional = true)]
        public int id;

        /// <summary>
        /// animationRows starts at 1, and an entry that omits this optional field keeps that value.
        /// </summary>
        public TileData()
        {
            // Defaults
            animationRows = 1;
        }
    }
}

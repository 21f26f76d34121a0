/*
 * Content record for one animation: its id, offset, frame and orientation counts, optional
 * columns, tick, looping flag and texture name.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace ValsaRel
{
    public class AnimationData
    {
        
        public int id;	
        public int ox;
        public int oy;
        public int frames;
        public int orientations;
        [ContentSerializer(Optional = true)]
        public int columns;
        public float animationTic;
        public bool isLooping;
        public String textureName;
    }
}

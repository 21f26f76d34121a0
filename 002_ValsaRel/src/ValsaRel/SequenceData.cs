/*
 * Groups an ordered list of events under a sequence id.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class SequenceData
    {
        public int id;
        public List<EventData> events;
    }
}

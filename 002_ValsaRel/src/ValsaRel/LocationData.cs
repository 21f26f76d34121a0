/*
 * Describes one location: its identity, coordinates, type and stages.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ValsaRel
{
    public class LocationData
    {
        public int id;
        public string name;
        public Point coordinates;
        public LocationType locationType;
        public List<StageData> stages;
    }
}

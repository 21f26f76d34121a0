/*
 * Groups a project's name with its maps; Map scans the list in order and returns the first map
 * whose id matches, or null.
 */
using System.Collections.Generic;

namespace IsoMapEditor.Classes
{
    public class ProjectData
    {
        public List<MapData> maps;
        public string name;

        public MapData Map(int id)
        {
            foreach (MapData map in maps)
            {
                if (map.id == id)
                {
                    return map;
                }
            }

            return null;
        }
    }
}

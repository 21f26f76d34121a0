/*
 * Campaign record: id, name, location ids and links stored as integer arrays.
 */
using System.Collections.Generic;

namespace ValsaRel
{
    public class CampaignData
    {
        public int id;
        public string name;
        public List<int> locationsIds;
        public List<int[]> links;
    }
}

/*
 * Describes one achievement as loaded from content; achieved and the two icon textures are
 * excluded from content loading and keep their default values until they are assigned.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class AchievementData
    {
        public string id;
        public string name;
        public string description;
        public string iconName1;
        public string iconName2;
        public bool hidden;
        [ContentSerializerIgnore]
        public bool achieved;
        [ContentSerializerIgnore]
        public Texture2D icon1;
        [ContentSerializerIgnore]
        public Texture2D icon2;
    }
}

/*
 * Names an element and its icon; the icon texture is skipped by the content serializer and so is
 * not loaded with the other fields.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class ElementData
    {
        public Element element;
        public string name;
        public string iconName;
        [ContentSerializerIgnore]
        public Texture2D icon;
    }
}

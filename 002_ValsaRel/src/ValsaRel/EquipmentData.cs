/*
 * Defines the equipment categories and the basic shop item record.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public enum EquipmentType { Weapon, Shield, Armor, Helmet, Boots, Accessory, NoProtection, AllProtections,
        /// <summary>
        /// Aliases share values: WEAPON and NONE both equal Weapon, so NONE cannot be told apart
        /// from Weapon.
        /// </summary>
        WEAPON = Weapon, NONE = Weapon, ChestPiece = Armor, ACCESSORY = Accessory, Auto = AllProtections };

    public class ItemData
    {
        public int id;
        public string name;
        public string iconName;
        [ContentSerializerIgnore]
        public Texture2D icon;
        public string description;
        public int price;

    }
}

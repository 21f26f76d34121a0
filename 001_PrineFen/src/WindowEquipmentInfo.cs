/*
 * Draws one equipment item in the DETAILS window. The header holds the icon, name, type name,
 * price and description. Below it are two columns: the weapon or protection values on the left,
 * and the non-zero stat bonuses on the right. The EquipmentData and ClassId setters each store
 * their value and call Refresh. DrawOnContents reads both, and it looks up the class in the game
 * database only to mark a weapon.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Details of one weapon or protection: name, type, price, description, what it adds to each
    /// stat, and its attack and range or its defences. With ClassId set, a weapon the class
    /// cannot use is marked.
    /// </summary>
    class WindowEquipmentInfo : Window
    {
        private const int LINE = 20;

        /// <summary>
        /// A null item leaves the contents blank.
        /// </summary>
        private EquipmentItemData equipmentData;
        /// <summary>
        /// -1 until a scene sets it: no class check then.
        /// </summary>
        private int classId = -1;

        /// <summary>
        /// A WeaponData, a ProtectionData, or null for an empty window.
        /// </summary>
        public EquipmentItemData EquipmentData { set { equipmentData = value; Refresh(); } }
        /// <summary>
        /// Refreshes so that the Cannot equip mark follows the new class.
        /// </summary>
        public int ClassId { set { classId = value; Refresh(); } }

        public WindowEquipmentInfo(Game game, int x, int y)
            : base(game, x, y, 384, 9 * LINE + 4)
        {
            title = "DETAILS";
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (equipmentData == null)
                return;
            // The icon is optional; the name keeps its place at x 28 either way.
            if (equipmentData.icon != null)
                spriteBatch.Draw(equipmentData.icon, new Rectangle(0, 0, 24, 24), equipmentData.icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, equipmentData.name, new Rectangle(28, 2, 220, 20), textColor, textBorderColor, 0.1f);
            // The enum value is cast to int to index EquipmentTypeNames, so that array must follow
            // the enum's order.
            DrawText(spriteBatch, systemFont, EquipmentItemData.EquipmentTypeNames[(int)equipmentData.type], new Rectangle(252, 4, 80, 16), systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(equipmentData.price);
            DrawText(spriteBatch, numbersFont, sb.ToString(), new Rectangle(300, 0, 60, 24), textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, GameValues.GP_NAME, new Rectangle(362, 4, 22, 16), Color.Gold, systemBorderColor, 0.1f);
            // A null description is drawn as an empty line.
            DrawText(spriteBatch, font, equipmentData.description ?? "", new Rectangle(0, 26, innerWidth, 18), textColor, textBorderColor, 0.1f);
            DrawHLine(spriteBatch, 46);

            // Left column: the item's own values. Right column: what it adds to the stats.
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            // Each cast gives null when the item is not of that type. An item that is neither gets
            // no left column.
            WeaponData weapon = equipmentData as WeaponData;
            ProtectionData protection = equipmentData as ProtectionData;
            if (weapon != null)
            {
                names.AddRange(new string[] { "ATK", "RANGE", "HANDS" });
                // The range is written as min-max; minRange 1 and maxRange 3 give "1-3". HANDS
                // shows 2 for a two-handed weapon.
                values.AddRange(new string[] { weapon.attack.ToString(), weapon.minRange + "-" + weapon.maxRange, weapon.twoHands ? "2" : "1" });
            }
            if (protection != null)
            {
                names.AddRange(new string[] { "PDEF", "MDEF", "EVA" });
                values.AddRange(new string[] { protection.pdef.ToString(), protection.mdef.ToString(), protection.eva.ToString() });
            }
            // Labels sit two pixels lower than their values, at y 52 + i * 20 against 50 + i * 20.
            for (int i = 0; i < names.Count; i++)
            {
                DrawText(spriteBatch, systemFont, names[i], new Rectangle(4, 52 + i * LINE, 60, LINE - 4), systemColor, systemBorderColor, 0.1f);
                DrawText(spriteBatch, numbersFont, values[i], new Rectangle(64, 50 + i * LINE, 80, LINE), textColor, textBorderColor, 0.1f, TextAlign.Right);
            }
            // The mark goes on the fourth left row, y 112, below the three weapon rows. It appears
            // only when a class is set, the weapon id is not 0, and the class's usableWeapons
            // lacks the weapon's category.
            if (weapon != null && classId >= 0 && weapon.id != 0 && !((Hartacon)Game).db.CharacterClassData(classId).usableWeapons.Contains(weapon.category))
                DrawText(spriteBatch, font, "Cannot equip", new Rectangle(4, 52 + 3 * LINE, 140, LINE - 2), Color.Tomato, textBorderColor, 0.1f);

            // Same order as GameValues.STAT_SHORT_NAMES; only the stats the item changes are listed.
            int[] pluses = new int[] {
                equipmentData.maxHPPlus, equipmentData.maxMPPlus, equipmentData.strenghtPlus, equipmentData.intelligencePlus, equipmentData.accuracyPlus, equipmentData.dexterityPlus, equipmentData.vitalityPlus, equipmentData.resistPlus, equipmentData.speedPlus, equipmentData.walkRangePlus, equipmentData.jumpPlus
            };
            // line counts drawn rows, so the rows pack upward with no gaps. At most seven fit, and
            // the seventh ends at y 190.
            int line = 0;
            for (int i = 0; i < pluses.Length && line < 7; i++)
            {
                if (pluses[i] == 0)
                    continue;
                int y = 50 + line * LINE;
                DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], new Rectangle(200, y + 2, 80, LINE - 4), systemColor, systemBorderColor, 0.1f);
                // Zeros were skipped above, so only positives need a "+"; negatives already carry
                // "-". For +5 at index 0 and -2 at index 8, two rows are drawn at y 50 and 70,
                // green then red.
                DrawText(spriteBatch, numbersFont, (pluses[i] > 0 ? "+" : "") + pluses[i], new Rectangle(284, y, 96, LINE), pluses[i] > 0 ? Color.PaleGreen : Color.Tomato, textBorderColor, 0.1f, TextAlign.Right);
                line++;
            }
        }
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// A character's face, name, class, level and stats. In the equip and shop scenes
    /// (comparison set) RefreshData may also get an item and the slot it would go to, and each
    /// stat then shows the value it would have with that item instead of the slot's current one.
    /// </summary>
    class WindowCharacterStatus : Window
    {
        private const int LINE = 20;

        private bool comparison;
        private Character character;
        private EquipmentItemData equipmentData;
        private EquipmentSlot slot;

        public WindowCharacterStatus(Game game, int x, int y, bool comparison)
            : base(game, x, y, 192, 56 + 11 * LINE)
        {
            title = "STATUS";
            this.comparison = comparison;
        }

        /// <summary>
        /// equipmentData is the item to compare (null for none); accessoryIndex is the accessory
        /// slot number it would take (-1 otherwise), and slot that slot itself, whose current item
        /// the comparison takes away.
        /// </summary>
        public void RefreshData(Character c, EquipmentItemData equipmentData = null, int accessoryIndex = -1, EquipmentSlot slot = null)
        {
            character = c;
            this.equipmentData = equipmentData;
            this.slot = slot;
            Refresh();
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (character == null)
                return;
            spriteBatch.Draw(character.Face, new Rectangle(0, 0, 48, 48), character.Face.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, character.name, new Rectangle(52, 2, 140, 20), textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, character.characterClass.name, new Rectangle(52, 26, 100, 18), textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, systemFont, "Lv", new Rectangle(152, 28, 16, 16), systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(character.level);
            DrawText(spriteBatch, numbersFont, sb.ToString(), new Rectangle(168, 24, 24, 22), textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawHLine(spriteBatch, 50);

            // Same order as GameValues.STAT_SHORT_NAMES.
            int[] stats = new int[] {
                character.MaxHP, character.MaxMP, character.Strength, character.Intelligence, character.Accuracy, character.Dexterity, character.Vitality, character.Resist, character.Speed, character.WalkRange, character.Jump
            };
            int[] changes = Changes();
            for (int i = 0; i < stats.Length; i++)
            {
                int y = 56 + i * LINE;
                DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], new Rectangle(4, y + 2, 60, LINE - 4), systemColor, systemBorderColor, 0.1f);
                DrawText(spriteBatch, numbersFont, stats[i].ToString(), new Rectangle(64, y, 48, LINE), textColor, textBorderColor, 0.1f, TextAlign.Right);
                if (changes != null && changes[i] != 0)
                {
                    Color color = changes[i] > 0 ? Color.PaleGreen : Color.Tomato;
                    DrawText(spriteBatch, font, "->", new Rectangle(116, y + 2, 24, LINE - 4), color, textBorderColor, 0.1f, TextAlign.Center);
                    DrawText(spriteBatch, numbersFont, Math.Max(0, stats[i] + changes[i]).ToString(), new Rectangle(140, y, 48, LINE), color, textBorderColor, 0.1f, TextAlign.Right);
                }
            }
        }

        /// <summary>
        /// What each stat gains or loses when the compared item replaces the slot's item; null
        /// when there is nothing to compare.
        /// </summary>
        private int[] Changes()
        {
            if (!comparison || equipmentData == null)
                return null;
            EquipmentItem current = slot != null ? slot.equippedObject : null;
            Protection currentProtection = current as Protection;
            return new int[] {
                equipmentData.maxHPPlus - (current != null ? current.MaxHpPlus() : 0),
                equipmentData.maxMPPlus - (current != null ? current.MaxMpPlus() : 0),
                equipmentData.strenghtPlus - (current != null ? current.StrenghtPlus() : 0),
                equipmentData.intelligencePlus - (current != null ? current.IntelligencePlus() : 0),
                equipmentData.accuracyPlus - (current != null ? current.AccuracyPlus() : 0),
                equipmentData.dexterityPlus - (current != null ? current.DexterityPlus() : 0),
                equipmentData.vitalityPlus - (current != null ? current.VitalityPlus() : 0),
                equipmentData.resistPlus - (current != null ? current.ResistPlus() : 0),
                equipmentData.speedPlus - (current != null ? current.SpeedPlus() : 0),
                equipmentData.walkRangePlus - (currentProtection != null ? currentProtection.WalkRangePlus() : 0),
                equipmentData.jumpPlus - (currentProtection != null ? currentProtection.JumpPlus() : 0)
            };
        }
    }
}

/*
 * Draws a battle-screen status panel for one character: name, alliance flag, face, level, HP and
 * MP bars with numbers, move and jump ranges, speed, ten stat ratings and the icons of equipped
 * items. The constructor stores the character and zeroes the window's skin and back opacities,
 * LoadContent loads the bar and icon textures, and DrawOnContents lays everything out in fixed
 * pixel positions inside the window's inner area. Assigning the Character property swaps the shown
 * character and calls Refresh. With no character, only the brown panel frame is drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowCharacterStatusBattle : Window
    {
        /// <summary>
        /// Character being shown; may be null, in which case DrawOnContents stops after the frame.
        /// </summary>
        private Character character;

        /// <summary>
        /// Fill texture for the HP bar; DrawOnContents crops its source width by the HP ratio.
        /// </summary>
        private Texture2D barHP;
        /// <summary>
        /// Fill texture for the MP bar, cropped the same way by the MP ratio.
        /// </summary>
        private Texture2D barMP;
        /// <summary>
        /// Background strip drawn at full width under both bars, so the uncovered part shows how
        /// much is missing.
        /// </summary>
        private Texture2D barBG;

        /// <summary>
        /// Icon placed before the move-range number.
        /// </summary>
        private Texture2D walk;
        /// <summary>
        /// Icon placed before the jump number.
        /// </summary>
        private Texture2D jump;

        // property

        public Character Character { set { character = value; Refresh(); } }

        /****
         * コンストラクタ
         ****/
        public WindowCharacterStatusBattle(Game game, int x, int y, Character character) : base(game, x, y, 216, 238) 
        {
            // The size passed to the base window is fixed at 216 by 238, and every offset in
            // DrawOnContents is laid out for that size.
            this.character = character;
            title = "ACTIVE";
            skinOpacity = 0;
            backOpacity = 0;
        }






        /*****
         * グラフィックロード
         *****/
        protected override void LoadContent()
        {
            // Called first so the base window's own assets, such as the fonts and panel skin used
            // by DrawOnContents, are loaded before the bar textures.
            base.LoadContent();

            barHP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_hp");
            barMP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_mp");
            barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");
            walk = Game.Content.Load<Texture2D>("Resources/Pictures/walk");
            jump = Game.Content.Load<Texture2D>("Resources/Pictures/jump");
        }




        /// <summary>
        /// Draws one frame of the panel. Vertically, from top to bottom, it holds the header (y 12
        /// to 84), a rule at 86, the move/jump/speed row at 88, a rule at 106, ATK/EVA and
        /// PDEF/MDEF at 108 to 144, a rule at 144, the six base stats at 146 to 200, a rule at 200
        /// and equipment icons from 202. The code draws the blocks in a different order from that.
        /// </summary>
        protected override void DrawOnContents (SpriteBatch spriteBatch, GameTime gameTime)
        {
            // base
            Rectangle rect = new Rectangle(0, 0, innerWidth, innerHeight);
            DrawFrame(spriteBatch, rect, skinBrownPanel);
            // Without a character there is nothing to read, so every later step is skipped.
            if (character == null) return;

            // name
            
            int offsetX = 12;
            // Header origin; flag, name, face and level are all placed relative to this point.
            int offsetY = 12;
            Rectangle flagDest = new Rectangle(offsetX, offsetY, 24, 24);
            Rectangle nameDest = new Rectangle(offsetX + 26, offsetY, 96, 24);

            Rectangle faceDest = new Rectangle(offsetX, offsetY + 24, 48, 48);

            // Level box at (40, 64), 20 by 20, sits over the lower-right corner of the 48 by 48
            // face at (12, 36), so the number overlays the portrait.
            Rectangle levelDest = new Rectangle(offsetX + 28, offsetY + 24 + 28, 20, 20);

            DrawText(spriteBatch, font, character.name, nameDest, Window.textColor, Window.textBorderColor, 0.1f);
            // The flag texture is picked by indexing allianceFlags with the alliance id of the
            // character's party.
            spriteBatch.Draw(allianceFlags[character.party.alliance.id], flagDest, allianceFlags[character.party.alliance.id].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            spriteBatch.Draw(character.Face, faceDest, character.Face.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

            // Clearing the shared builder before each number keeps digits from the previous value
            // out of the new text.
            sb.Length = 0;
            sb.AppendNumber(character.level);
            DrawText(spriteBatch, numbersFont, sb.ToString(), levelDest, Window.textColor, Window.textBorderColor, 0.15f, TextAlign.Right);

            offsetX = 12;
            offsetY = 12;
            // The HP and MP boxes are 90 by 24, placed to the right of the face at y 36 and y 60.
            // Each one holds both a bar and its right-aligned number.
            Rectangle hpTextDest = new Rectangle(offsetX + 102, offsetY + 24, 90, 24);
            Rectangle mpTextDest = new Rectangle(offsetX + 102, offsetY + 48, 90, 24);

            
            // HP
            Rectangle fillHPdest = hpTextDest;
            Rectangle fillHPsrc = barHP.Bounds;
            // Crops the fill texture's source rectangle by HP/MaxHP, so the texture is cut rather
            // than squashed. For example, HP 30 of 120 on a 200-pixel texture gives a source width
            // of 50.
            fillHPsrc.Width = (int)((float)fillHPsrc.Width * ((float)character.HP / (float)character.MaxHP));
            // The bar takes the lower half of the text box: height 24 becomes 12 and y moves down
            // 10, so the 36-to-48 box becomes a bar from 46 to 58.
            fillHPdest.Height /= 2; fillHPdest.Y += 10;
            spriteBatch.Draw(barBG, fillHPdest, barBG.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.04f);
            // The destination width shrinks by the same ratio. With HP 30 of 120, 90 × 0.25 =
            // 22.5, which truncates to 22 pixels.
            fillHPdest.Width = (int)((float)fillHPdest.Width * ((float)character.HP / (float)character.MaxHP));
            spriteBatch.Draw(barHP, fillHPdest, fillHPsrc, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.05f);

            Color color;
            // A dead character's HP number is drawn in the dimmed disabled color instead of
            // orange.
            if (character.IsDead) color = disabledColor128;
            else color = Color.Orange;
            sb.Length = 0;
            sb.AppendNumber(character.HP);
            DrawText(spriteBatch, numbersFont, sb.ToString(), hpTextDest, color, textBorderColor, 0.1f, TextAlign.Right);
            
            // MP
            Rectangle fillMPdest = mpTextDest;
            Rectangle fillMPsrc = barMP.Bounds;
            // Same cropping rule as HP, scaled by MP/MaxMP; a character with MaxMP of zero gets
            // an empty bar.
            fillMPsrc.Width = character.MaxMP > 0 ? (int)((float)fillMPsrc.Width * ((float)character.MP / (float)character.MaxMP)) : 0;
            // Same half-height placement as the HP bar, 24 pixels lower.
            fillMPdest.Height /= 2; fillMPdest.Y += 10;
            spriteBatch.Draw(barBG, fillMPdest, barBG.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.04f);            
            // The destination width is zeroed the same way when MaxMP is 0, matching the cropped
            // source.
            fillMPdest.Width = character.MaxMP > 0 ? (int)((float)fillMPdest.Width * ((float)character.MP / (float)character.MaxMP)) : 0;
            spriteBatch.Draw(barMP, fillMPdest, fillMPsrc, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.05f);
            // MP uses the same dead-dimming rule, with sky blue as the normal color.
            if (character.IsDead) color = disabledColor128;
            else color = Color.DeepSkyBlue;
            sb.Length = 0;
            sb.AppendNumber(character.MP);
            DrawText(spriteBatch, numbersFont, sb.ToString(), mpTextDest, color, textBorderColor, 0.1f, TextAlign.Right);
            
            // in-detail status

            int[] statusValue = new int[]
            {
                character.Strength,
                character.Intelligence,
                character.Accuracy,
                character.Dexterity,
                character.Vitality,
                character.Resist,
                character.Attack,
                character.Evasion,
                character.PDef,
                character.MDef
            };

            // Labels line up by index with statusValue, so both arrays must stay in the same
            // order. The first six labels come from STAT_SHORT_NAMES indices 2 through 7, and the
            // last four are literals.
            string[] statusText = new string[] 
            {
                GameValues.STAT_SHORT_NAMES[2],
                GameValues.STAT_SHORT_NAMES[3],
                GameValues.STAT_SHORT_NAMES[4],
                GameValues.STAT_SHORT_NAMES[5],
                GameValues.STAT_SHORT_NAMES[6],
                GameValues.STAT_SHORT_NAMES[7],
                "ATK",
                "EVA",
                "PDEF",
                "MDEF"
            };

            // Only element 0 of each array is used. It is rebuilt at the top of each column and
            // moved down 18 pixels per row.
            Rectangle[] statusNameDest = new Rectangle[10];
            Rectangle[] statusValueDest = new Rectangle[10];            
            
            // Rule under the header at y 86, spanning the inner width minus a 12-pixel margin on
            // each side.
            offsetX = 12; int offsetYForRatingBeg = 12 + 74;
            spriteBatch.Draw(pixel, new Rectangle(offsetX, offsetYForRatingBeg, innerWidth - (2 * offsetX), 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);

            // info
            offsetYForRatingBeg += 2;
            // Move icon and number occupy x 12 to 50, and jump icon and number occupy x 64 to 102.
            // All four boxes are 18 pixels square on the row at y 88.
            Rectangle moveIconDest      = new Rectangle(offsetX,      offsetYForRatingBeg, 18, 18);
            Rectangle moveTextDest      = new Rectangle(offsetX + 20, offsetYForRatingBeg, 18, 18);
            Rectangle jumpIconDest      = new Rectangle(offsetX + 52, offsetYForRatingBeg, 18, 18);
            Rectangle jumpTextDest      = new Rectangle(offsetX + 72, offsetYForRatingBeg, 18, 18);
            spriteBatch.Draw(walk, moveIconDest, walk.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            spriteBatch.Draw(jump, jumpIconDest, jump.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

            sb.Length = 0;
            sb.AppendNumber(character.WalkRange);
            DrawText(spriteBatch, numbersFont, sb.ToString(), moveTextDest, Color.LightGoldenrodYellow, textBorderColor, 0.1f, TextAlign.Right);
            sb.Length = 0;
            sb.AppendNumber(character.Jump);
            DrawText(spriteBatch, numbersFont, sb.ToString(), jumpTextDest, Color.LightSteelBlue, textBorderColor, 0.1f, TextAlign.Right);

            // The speed label and value start at x 114, the same right-column origin the stat
            // grids use below.
            offsetX = 114;
            Rectangle speedNameDest = new Rectangle(offsetX, offsetYForRatingBeg, 
                                                    32,
                                                    18);
            Rectangle speedValueDest = new Rectangle(offsetX + 36,
                                                     offsetYForRatingBeg,
                                                     54,
                                                     18);
            // The speed label is STAT_SHORT_NAMES[8], which follows the six labels taken for
            // statusText.
            DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[8], speedNameDest, systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(character.Speed);
            DrawText(spriteBatch, numbersFont, sb.ToString(), speedValueDest, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

            // line.
            offsetX = 12;
            // Rule at y 144 separates the ATK/EVA/PDEF/MDEF block from the six base stats below
            // it.
            offsetYForRatingBeg = 144;
            spriteBatch.Draw(pixel, new Rectangle(offsetX, offsetYForRatingBeg, innerWidth - (2 * offsetX), 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);

            // rating-1-1
            // rating-1-2
            // rating-1-3
            offsetYForRatingBeg += 2;
            // Left column of the base stats has the label at x 12 (32 wide) and the value
            // right-aligned in x 48 to 102.
            statusNameDest[0] = new Rectangle(offsetX,
                                              offsetYForRatingBeg,
                                              32,
                                              18);
            statusValueDest[0] = new Rectangle(offsetX + 36,
                                               offsetYForRatingBeg,
                                               54,
                                               18);
            // Draws statusValue 0 to 2 in rows at y 146, 164 and 182.
            for (int i = 0; i < 3; i++)
            {
                DrawText(spriteBatch, systemFont, statusText[i], statusNameDest[0], systemColor, systemBorderColor, 0.1f);
                sb.Length = 0;
                sb.AppendNumber(statusValue[i]);
                DrawText(spriteBatch, numbersFont, sb.ToString(), statusValueDest[0], Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

                // Each row moves both boxes down by the row height of 18.
                statusNameDest[0].Y += 18;
                statusValueDest[0].Y += 18;
            }

            // The right column restarts at the same top y, so statusValue 3 to 5 sit beside 0 to
            // 2.
            offsetX = 114;
            statusNameDest[0] = new Rectangle(offsetX,
                                              offsetYForRatingBeg,
                                              32,
                                              18);
            statusValueDest[0] = new Rectangle(offsetX + 36,
                                               offsetYForRatingBeg,
                                               54,
                                               18);

            // Draws statusValue 3 to 5, filling rows at y 146, 164 and 182 in the right column.
            for (int i = 3; i < 6; i++)
            {
               
                DrawText(spriteBatch, systemFont, statusText[i], statusNameDest[0], systemColor, systemBorderColor, 0.1f);
                sb.Length = 0;
                sb.AppendNumber(statusValue[i]);
                DrawText(spriteBatch, numbersFont, sb.ToString(), statusValueDest[0], Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

                statusNameDest[0].Y += 18;
                statusValueDest[0].Y += 18;
            }

            // line.
            offsetX = 12;
            // This rule sits at y 106, above the block drawn next, even though that block is drawn
            // later than the y 144 block.
            offsetYForRatingBeg = 106;
            spriteBatch.Draw(pixel, new Rectangle(offsetX, offsetYForRatingBeg, innerWidth - (2 * offsetX), 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);

            // rating-2-1
            // rating-2-2
            offsetYForRatingBeg += 2;
            statusNameDest[0] = new Rectangle(offsetX,
                                              offsetYForRatingBeg,
                                              32,
                                              18);
            statusValueDest[0] = new Rectangle(offsetX + 36,
                                               offsetYForRatingBeg,
                                               54,
                                               18);
            // ATK and EVA are drawn at y 108 and 126 in the left column.
            for (int i = 6; i < 8; i++)
            {
                DrawText(spriteBatch, systemFont, statusText[i], statusNameDest[0], systemColor, systemBorderColor, 0.1f);
                sb.Length = 0;
                sb.AppendNumber(statusValue[i]);
                DrawText(spriteBatch, numbersFont, sb.ToString(), statusValueDest[0], Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

                statusNameDest[0].Y += 18;
                statusValueDest[0].Y += 18;
            }

            // rating-2-3
            offsetX = 114;
            // The right column repeats from y 108 for the last pair of stats.
            statusNameDest[0] = new Rectangle(offsetX,
                              offsetYForRatingBeg,
                              32,
                              18);
            statusValueDest[0] = new Rectangle(offsetX + 36,
                                               offsetYForRatingBeg,
                                               54,
                                               18);
            // PDEF and MDEF are drawn beside ATK and EVA.
            for (int i = 8; i < 10; i++)
            {
               
                DrawText(spriteBatch, systemFont, statusText[i], statusNameDest[0], systemColor, systemBorderColor, 0.1f);
                sb.Length = 0;
                sb.AppendNumber(statusValue[i]);
                DrawText(spriteBatch, numbersFont, sb.ToString(), statusValueDest[0], Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

                statusNameDest[0].Y += 18;
                statusValueDest[0].Y += 18;
            }

            offsetX = 12;
            // Equipment row starts below the rule that closes the base-stat grid, at y 200.
            offsetY = 200; // <- Equipment Slot部分

            spriteBatch.Draw(pixel, new Rectangle(offsetX, offsetY, innerWidth - (2 * offsetX), 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);

            offsetY = 202;
            Rectangle itemDest;
            Rectangle equipHealthDest;
            Rectangle healthSrc;
            // Icons are packed left to right from x 12.
            foreach(EquipmentSlot equipmentSlot in character.equipmentSlots)
            {
                itemDest = new Rectangle(offsetX, offsetY, 24, 24);
                equipHealthDest = new Rectangle(offsetX + 2, offsetY + 12, 20, 20);
                // Empty slots are skipped and take up no horizontal space, so equipped items stay
                // contiguous whatever their slot.
                if (equipmentSlot.equippedObject != null)
                {
                    healthSrc = new Rectangle(0, 0, equipmentSlot.equippedObject.Icon.Width, equipmentSlot.equippedObject.Icon.Height);
                    spriteBatch.Draw(equipmentSlot.equippedObject.Icon, itemDest, healthSrc, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    // The equipped object's health value picks the badge from equipHealthIcons.
                    // The 20-pixel badge is drawn 2 pixels in and 12 pixels down, so it overlaps
                    // the lower half of the 24-pixel item icon.
                    spriteBatch.Draw(equipHealthIcons[equipmentSlot.equippedObject.health], equipHealthDest, equipHealthIcons[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.15f);

                    // Advances by exactly one icon width, so items sit edge to edge with no gap.
                    offsetX += 24;
                }
            }

        }
    }
}

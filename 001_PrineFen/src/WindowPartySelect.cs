/*
 * A selectable window that shows parties side by side as panels, each with the party's name, gold,
 * unit count and up to five characters; in Edit mode one extra "<New>" panel follows the parties.
 * Setting Parties or WindowMode recomputes the column count, capped at 8, rebuilds the render
 * target and refreshes. The base class then draws each item through DrawItemOnContents, with
 * ItemCount saying how many items there are. Party maps the base selection Index back to a party.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    class WindowPartySelect : WindowSelectable
    {
        /// <summary>
        /// Only Edit adds the extra New panel; Selection and EditDynamic are handled alike here.
        /// </summary>
        public enum Mode { Edit, Selection, EditDynamic }

        private List<Party> parties;

        protected Texture2D skinSelectedPanel;

        private Mode mode;

        /// <summary>
        /// Four 248x296 party panels are visible at a time; Parties sets the real column count.
        /// </summary>
        public WindowPartySelect(Game game, int x, int y, Mode mode)
            : base(game, x, y, 4 * 248, 296, 248, 296, 1, 1, 0)
        {
            this.mode = mode;
            // Starting with an empty list lets ItemCount and Party work before Parties is first
            // assigned.
            parties = new List<Party>();
            title = "PARTIES";
        }

        public Party Party
        {
            get
            {
                // An Index past the last party, such as 3 with three parties in Edit mode, is the
                // New panel and gives null.
                if (Index > -1 && Index < parties.Count)
                    return parties[Index];
                return null;
            }
        }

        public List<Party> Parties
        {
            set
            {
                parties = value;
                // With 3 parties in Edit mode this gives 4 columns; with 10 parties it is capped
                // at 8.
                columns = Math.Min(8, parties.Count + (mode == Mode.Edit ? 1 : 0));
                // The render target is rebuilt after columns change, before Refresh redraws the
                // contents.
                NewRenderTarget();
                Refresh();
            }
        }

        public Mode WindowMode
        {
            set
            {
                mode = value;
                // Switching into or out of Edit mode adds or removes the New panel, so the columns
                // must be recounted the same way as in Parties.
                columns = Math.Min(8, parties.Count + (mode == Mode.Edit ? 1 : 0));
                NewRenderTarget();
                Refresh();
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            skinSelectedPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/selected");
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Items fill rows of columns panels; with 4 columns, item 5 lands at x = 248 and y =
            // 296.
            int x = ((i % columns)) * columnWidth;
            int y = ((i / columns)) * rowHeight;

            Rectangle destination;

            // Party basic info
            if ( i < parties.Count ) // If it's a party's panel...
            {
                // Draw panel
                if (disabledItems[i])
                    DrawFrame(spriteBatch, new Rectangle(x + indicatorSize, y, columnWidth - indicatorSize, rowHeight), skinSelectedPanel, 0.50f);
                else
                    DrawFrame(spriteBatch, new Rectangle(x + indicatorSize, y, columnWidth - indicatorSize, rowHeight), (Active && i == Index) ? skinTransparentBluePanel : skinTransparentBrownPanel, 0.05f);

                // Only reached for i below parties.Count, so the index is in range.
                Party party = parties[i];

                // Name
                destination = new Rectangle(x + indicatorSize + 12, y + 12, columnWidth - (indicatorSize + 24), 24);
                DrawText(spriteBatch, font, party.name, destination, textColor, textBorderColor, 0.1f);

                // Gold
                destination = new Rectangle(x + indicatorSize + 12, y + 12 + 24, 30, 24);
                DrawText(spriteBatch, font, GameValues.GP_NAME, destination, Color.Gold, textBorderColor, 0.1f); // "GP"

                destination = new Rectangle(x + indicatorSize + 12 + 30, y + 12 + 24, 160, 24);
                // Gold is right-aligned in the 160-pixel box after the 30-pixel label.
                DrawText(spriteBatch, numbersFont, party.gold.ToString(), destination, textColor, textBorderColor, 0.1f, TextAlign.Right);

                // Units
                destination = new Rectangle(x + indicatorSize + 12, y + 12 + 48, 100, 24);
                DrawText(spriteBatch, systemFont, "UNITS", destination, systemColor, systemBorderColor, 0.1f);

                destination = new Rectangle(x + indicatorSize + 12 + 100, y + 12 + 48, 90, 24);
                // The unit count shows every character, even though at most five are drawn below.
                DrawText(spriteBatch, numbersFont, party.characters.Count.ToString(), destination, textColor, textBorderColor, 0.1f, TextAlign.Right);

                // Characters    
                for (int pC = 0; pC < party.characters.Count; pC++)
                {
                    // Stops after five characters; at 86 + 4 * 40 the fifth row ends at 286,
                    // inside the 296-pixel panel. Returning is harmless because nothing follows
                    // the loop for this item.
                    if (pC >= 5) return;

                    Character character = party.characters[pC];

                    //Create default values
                    Rectangle facePhotoPos = new Rectangle(24, 0, 40, 40);
                    Rectangle characterPos = new Rectangle(66, 0, 118, 20);
                    Rectangle classPos = new Rectangle(66, 20, 110, 16);
                    Rectangle levelPos = new Rectangle(178, 20, 16, 16);
                    Rectangle levelVarPos = new Rectangle(194, 20, 20, 16);

                    // Each character row sits 86 pixels below the panel top and 40 pixels under
                    // the previous one. The x and y locals are overwritten here, which is safe
                    // because the New panel branch does not run for this item.
                    y = ((i / columns)) * rowHeight + 86 + pC * 40;
                    x = ((i % columns)) * columnWidth + 12;

                    destination = new Rectangle(x + facePhotoPos.X, y + facePhotoPos.Y, facePhotoPos.Width, facePhotoPos.Height);
                    // The whole face texture is used as the source and scaled into the 40x40
                    // destination.
                    Rectangle source = new Rectangle(0, 0, character.Face.Width, character.Face.Height);
                    spriteBatch.Draw(character.Face, destination, source, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

                    destination = new Rectangle(x + characterPos.X, y + characterPos.Y, characterPos.Width, characterPos.Height);
                    DrawText(spriteBatch, font, character.name, destination, textColor, textBorderColor, 0.1f);

                    destination = new Rectangle(x + classPos.X, y + classPos.Y, classPos.Width, classPos.Height);
                    DrawText(spriteBatch, font, character.characterClass.name , destination, textColor, textBorderColor, 0.1f);

                    destination = new Rectangle(x + levelPos.X, y + levelPos.Y, levelPos.Width, levelPos.Height);
                    DrawText(spriteBatch, font, "Lv", destination, systemColor, systemBorderColor, 0.1f);

                    destination = new Rectangle(x + levelVarPos.X, y + levelVarPos.Y, levelVarPos.Width, levelVarPos.Height);
                    DrawText(spriteBatch, numbersFont, character.level.ToString(), destination, textColor, textBorderColor, 0.1f, TextAlign.Right);
                }
            }
            // If it's a panel for the New party option...
            else
            {
                // Reached only when i is at least parties.Count, which ItemCount allows only in
                // Edit mode.
                Rectangle panelRect = new Rectangle(x + indicatorSize, y, columnWidth - indicatorSize, rowHeight);
                DrawFrame(spriteBatch, panelRect, (Active && i == Index) ? skinTransparentBluePanel : skinTransparentBrownPanel, 0.05f);

                // Label
                DrawText(spriteBatch, titleFont, "<New>", panelRect, (i == Index ? selectedTextColor : textColor), textBorderColor, 0.1f, TextAlign.Center);
            }
        }

        protected override int ItemCount()
        {
            // Uses the same count as the columns formula but without the cap, so 9 parties in Edit
            // mode give 10 items on 8 columns, with items 8 and 9 on a second row.
            return parties.Count + (mode == Mode.Edit ? 1 : 0);
        }
    }
}

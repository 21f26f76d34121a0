/*
 * Shows a single-column selectable list of game modes, one 600 by 84 panel per mode. Each panel
 * shows the mode name and how many parties the game has for that mode. Modes listed in
 * GameValues.unavailablePartyTypes get a picture badge and are disabled. GameMode returns the mode
 * under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    class WindowPartyTypeSelect : WindowSelectable
    {
        const int COLUMN_WIDTH = 600;
        const int ROW_HEIGHT = 84;

        private Texture2D fullGame;

        private List<GameMode> partyTypes;

        /// <summary>
        /// Valid only while Index stays between 0 and partyTypes.Count - 1.
        /// </summary>
        public GameMode GameMode { get { return partyTypes[Index]; } }

        public WindowPartyTypeSelect(Game game, int x, int y, List<GameMode> partyTypes) : base(game, x, y, 600, 84 * partyTypes.Count, 600, 84, 1, partyTypes.Count, 0) {
            title = "SELECT TYPE";
            hideCursor = true;
            this.partyTypes = new List<GameMode>(partyTypes);
            Refresh();
        }

        protected override void LoadContent() {
            base.LoadContent();
            fullGame = Game.Content.Load<Texture2D>("Resources/Pictures/full game");
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
            // With one column x is always 0 and y is i * 84, so item 2 starts at y = 168.
            int x = (i % ColumnCount) * columnWidth;
            int y = (i / ColumnCount) * rowHeight;
            
            int key = (int)partyTypes[i];
            Color textColor = IsItemEnabled(i) ? Color.White : disabledColor128;
            // The panel starts after the indicator area and is blue only for the selected item
            // while the window is active.
            DrawFrame(spriteBatch, new Rectangle(x + indicatorSize, y, columnWidth - indicatorSize, rowHeight), Active && i == Index ? skinTransparentBluePanel : skinTransparentBrownPanel);
            Rectangle rectTitle = new Rectangle(x + indicatorSize + 6, y + 12, columnWidth - indicatorSize - 12, 32);
            DrawText(spriteBatch, titleFont, Party.partyTypeNames[key], rectTitle, i == Index ? selectedTextColor : textColor, textBorderColor, 0.1f, TextAlign.Center);
            Rectangle rectDescr = new Rectangle(x + indicatorSize + 6, y + 12 + 32, columnWidth - indicatorSize - 12, 24);
            // The shared builder is emptied before it builds text such as "3 parties".
            sb.Length = 0;
            sb.AppendNumber(((Hartacon)Game).GetParties((GameMode)key).Count);
            sb.Append(" parties");
            DrawText(spriteBatch, font, sb.ToString(), rectDescr, textColor, textBorderColor, 0.1f, TextAlign.Center);
            if (GameValues.unavailablePartyTypes.Contains(key)) {
                // The badge sits 406 pixels past the indicator and is 412 pixels narrower than the
                // column minus the indicator.
                Rectangle pRect = new Rectangle(x + indicatorSize + 406, y + 12, columnWidth - indicatorSize - 12 - 400, 40);
                spriteBatch.Draw(fullGame, pRect, fullGame.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.2f);
            }
        }

        protected override int ItemCount() {
            // rows was set from partyTypes.Count in the base constructor call.
            return rows;
        }

        public override void Refresh() {
            base.Refresh();
            // Runs after base.Refresh, so the unavailable modes end up disabled whatever the base
            // call set.
            for (int i = 0; i < partyTypes.Count; i++) {
                if (GameValues.unavailablePartyTypes.Contains((int)partyTypes[i]))
                    DisableItem(i);
            }
        }
    }
}

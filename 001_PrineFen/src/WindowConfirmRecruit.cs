/*
 * Shows a confirmation window for recruiting a character. Its header holds the current funds and
 * the recruit's cost, and below are two choices, Confirm at index 0 and Cancel at index 1. The
 * overrides supply the header, each item's text and the item count of 2 to the WindowSelectable
 * base.
 */
using ValsaRel;
namespace PrineFen {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;

    class WindowConfirmRecruit : WindowSelectable
    {
        private Character recruit;
        private int gold;
        private Texture2D rankIcon;

        private int textMargin = 4;

        public WindowConfirmRecruit(Game game, int x, int y, Character recruit, int gold) :
            base(game, x, y, 240, 140, 240, 30, 1, 2, 52)
        {
            this.recruit = recruit;
            this.gold = gold;
            this.Z += 10000;
        }

        #region Overriden Methods
        protected override void LoadContent()
        {
            base.LoadContent();
            rankIcon = Game.Content.Load<Texture2D>("Resources/Pictures/star");
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            // Two header rows 24 pixels high, each split into a 60-wide label, a 156-wide
            // right-aligned number and a 24-wide currency name, 240 in all.
            Rectangle r1 = new Rectangle(0, 0, 60, 24);
            Rectangle r2 = new Rectangle(60, 0, 156, 24);
            Rectangle r3 = new Rectangle(216, 0, 24, 24);

            Rectangle r4 = new Rectangle(0, 24, 60, 24);
            Rectangle r5 = new Rectangle(60, 24, 156, 24);
            Rectangle r6 = new Rectangle(216, 24, 24, 24);

            DrawText(spriteBatch, systemFont, "Funds", r1, systemColor, systemBorderColor, 0.1f);
            // The shared StringBuilder is cleared before each number so the previous text is not
            // kept.
            sb.Length = 0;
StringBuilderExtensions.AppendNumber(sb, gold);
            DrawText(spriteBatch, numbersFont, sb.ToString(), r2, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, GameValues.GP_NAME, r3, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);

            DrawText(spriteBatch, systemFont, "Cost", r4, systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
StringBuilderExtensions.AppendNumber(sb, recruit.Cost);
            DrawText(spriteBatch, numbersFont, sb.ToString(), r5, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, GameValues.GP_NAME, r6, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);

            // The line at 48 sits just under the two 24-high rows.
            DrawHLine(spriteBatch, 48);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Grid position from the index: column i % columns, row i / columns.
            int x = (i % columns) * columnWidth;
            int y = (i / columns) * rowHeight;

            // Command
            string command;
            if (i == 0)
            {
                command = "Confirm";
            }
            else
            {
                command = "Cancel";
            }

            // Text starts past the selection indicator and margin and is narrowed by the cursor
            // margins.
            Rectangle r1 = new Rectangle(x + indicatorSize + textMargin, y, columnWidth - indicatorSize - textMargin - cursorLeftMargin, rowHeight - cursorBottomMargin);
            DrawText(spriteBatch, font, command, r1, textColor, textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            return 2;
        }
        #endregion
    }
}

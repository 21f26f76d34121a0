using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// Stat training: one row for each stat that can be raised (Index indexes
    /// GameValues.STAT_COSTS), with the current value, the pending increase and the cost. The
    /// header shows the UP and GUP still free after the pending increases.
    /// </summary>
    class WindowDevelopmentS : WindowSelectable
    {
        private const int ROW_HEIGHT = 28;
        private const int HEADER_HEIGHT = 52;

        private Character character;
        private int gup;
        private int[] increments;
        private int usedUP;
        private int usedGUP;

        public WindowDevelopmentS(Game game, int x, int y)
            : base(game, x, y, 360, HEADER_HEIGHT + ROW_HEIGHT * GameValues.STAT_COSTS.Length, 360, ROW_HEIGHT, 1, GameValues.STAT_COSTS.Length, HEADER_HEIGHT)
        {
            title = "DEVELOPMENT";
        }

        /// <summary>
        /// increments holds the pending gain of each stat; usedUP and usedGUP what they cost so
        /// far from the character's UP and the campaign's GUP.
        /// </summary>
        public void RefreshData(Character c, int gup, int[] increments, int usedUP, int usedGUP)
        {
            character = c;
            this.gup = gup;
            this.increments = increments;
            this.usedUP = usedUP;
            this.usedGUP = usedGUP;
            Refresh();
        }

        protected override int ItemCount()
        {
            return GameValues.STAT_COSTS.Length;
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            if (character == null)
                return;
            DrawText(spriteBatch, font, "UP", new Rectangle(4, 4, 40, 20), Color.Khaki, textBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, (character.up - usedUP).ToString(), new Rectangle(44, 0, 100, 24), textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, font, "GUP", new Rectangle(184, 4, 40, 20), Color.Khaki, textBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, (gup - usedGUP).ToString(), new Rectangle(224, 0, 100, 24), textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, "Stat", new Rectangle(indicatorSize + 4, 30, 80, 18), systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, systemFont, "Cost", new Rectangle(280, 30, 76, 18), systemColor, systemBorderColor, 0.1f, TextAlign.Right);
            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            if (character == null)
                return;
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);
            int cost = GameValues.STAT_COSTS[i];
            // Dimmed when the free UP and GUP together cannot pay for another increase.
            bool affordable = character.up + gup - usedUP - usedGUP >= cost;
            Color color = affordable ? (i == Index && Active ? selectedTextColor : textColor) : disabledColor;
            DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], new Rectangle(x + indicatorSize + 4, y + 6, 80, 16), systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, character.GetStat(i).ToString(), new Rectangle(x + 120, y, 64, ROW_HEIGHT - 4), color, textBorderColor, 0.1f, TextAlign.Right);
            if (increments[i] > 0)
                DrawText(spriteBatch, numbersFont, "+" + increments[i], new Rectangle(x + 188, y, 60, ROW_HEIGHT - 4), Color.PaleGreen, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, numbersFont, cost.ToString(), new Rectangle(x + 256, y, 64, ROW_HEIGHT - 4), color, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, font, "UP", new Rectangle(x + 324, y + 4, 32, 18), Color.Khaki, textBorderColor, 0.1f);
        }
    }
}

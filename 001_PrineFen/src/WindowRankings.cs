/*
 * Draws one page of the online rankings as a list with a column header and no visible cursor. The
 * Rankings setter copies the list, sets rows to its count, moves the cursor to the first row,
 * rebuilds the contents target for that many rows and refreshes. Refresh writes page and numPages
 * into the title before the base redraw, and each row's place is counted from page.
 */
using System.Collections.Generic;
using BelveVik;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// One page of the online rankings, ten players a page: place, avatar, name, rating and
    /// results. The scene asks the server for the pages and sets page, numPages and Rankings.
    /// </summary>
    class WindowRankings : WindowSelectable
    {
        private const int PAGE_SIZE = 10;
        private const int ROW_HEIGHT = 36;

        private List<Ranking> rankings = new List<Ranking>();

        /// <summary>
        /// Zero-based, as the offsets the scene asks for (10 * page).
        /// </summary>
        public int page;
        public int numPages;

        public List<Ranking> Rankings
        {
            set
            {
                // Copying means later changes to the caller's list do not reach the drawn rows; a
                // null value throws here.
                rankings = new List<Ranking>(value);
                // rows has to be set before NewRenderTarget, which sizes the contents target and
                // clamps the scroll position from it.
                rows = rankings.Count;
                Index = 0;
                NewRenderTarget();
                Refresh();
            }
        }

        public WindowRankings(Game game, int x, int y)
            : base(game, x, y, 488, 24 + ROW_HEIGHT * PAGE_SIZE, 488, ROW_HEIGHT, 1, PAGE_SIZE, 24)
        {
            // With no indicator the cursor rectangle starts at the left edge of the row.
            indicatorSize = 0;
            HideCursor();
            title = "RANKINGS";
        }

        protected override int ItemCount()
        {
            return rankings.Count;
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            DrawText(spriteBatch, systemFont, "Player", new Rectangle(84, 2, 160, 18), systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, systemFont, "Rating", new Rectangle(248, 2, 72, 18), systemColor, systemBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, "W / L / D", new Rectangle(328, 2, 156, 18), systemColor, systemBorderColor, 0.1f, TextAlign.Right);
            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            Ranking ranking = rankings[i];
            int y = rowHeight * i;
            // The place continues across pages: page 2, row 3 gives 2 * 10 + 3 + 1 = 24.
            DrawText(spriteBatch, numbersFont, (page * PAGE_SIZE + i + 1).ToString(), new Rectangle(0, y + 4, 40, 28), selectedTextColor, textBorderColor, 0.1f, TextAlign.Right);
            if (ranking.player != null && ranking.player.Avatar != null)
                spriteBatch.Draw(ranking.player.Avatar, new Rectangle(46, y + 2, 32, 32), ranking.player.Avatar.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            string name = ranking.player != null ? ranking.player.Username : "";
            DrawText(spriteBatch, font, name ?? "", new Rectangle(84, y + 8, 160, 20), textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, ranking.rating.ToString(), new Rectangle(248, y + 4, 72, 28), textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, font, ranking.won + " / " + ranking.lost + " / " + ranking.drawn, new Rectangle(328, y + 8, 156, 20), textColor, textBorderColor, 0.1f, TextAlign.Right);
        }

        public override void Refresh()
        {
            // page is zero-based, so page 0 of 5 reads "RANKINGS (1/5)"; the title is set first so
            // the base redraw shows it.
            title = "RANKINGS (" + (page + 1) + "/" + numPages + ")";
            base.Refresh();
        }
    }
}

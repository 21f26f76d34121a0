/*
 * Shows a paged list of stat names, each with a one-line description. The two parallel full lists
 * are cut into pages of maxRows entries. Refresh copies the current page's slice into statsNames
 * and statsDescriptions, and ItemCount and DrawItemOnContents read only those. Left and Right
 * cycle through pages with wrap-around, and each page change calls Refresh, which also rewrites
 * the title.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace PrineFen
{
    class WindowStatsInfo : WindowSelectable
    {
        private const int maxRows = 6;
        private int page;
        private int numPages;
        private List<string> statsNames;
        private List<string> statsDescriptions;
        /// <summary>
        /// This list runs parallel to allStatsDescriptions: name i goes with description i. Refresh
        /// indexes both with the same i, so they must keep equal length and order. Seven names come
        /// from STAT_SHORT_NAMES entries 2 to 8, and four are literals.
        /// </summary>
        private List<string> allStatsNames = new List<string>() {
                GameValues.STAT_SHORT_NAMES[2],
                GameValues.STAT_SHORT_NAMES[3],
                GameValues.STAT_SHORT_NAMES[4],
                GameValues.STAT_SHORT_NAMES[5],
                GameValues.STAT_SHORT_NAMES[6],
                GameValues.STAT_SHORT_NAMES[7],
                GameValues.STAT_SHORT_NAMES[8],
                "ATK",
                "PDEF",
                "MDEF",
                "EVA"
            };
        private List<string> allStatsDescriptions = new List<string>() {
                    "It affects the power of all physical attacks and skills.",
                    "It affects the power of magic skills.",
                    "It affects the power of ranged physical attacks and skills.",
                    "It affects the power of most melee physical attacks and skills.",
                    "It reduces the damage inflicted by physical attacks and skills.",
                    "It reduces the damage inflicted by magic skills.",
                    "It affects the delay after actions.",
                    "It affects the power of all physical attacks and skills.",
                    "It reduces the damage inflicted by physical attacks and skills.",
                    "It reduces the damage inflicted by magic skills.",
                    "It affects the possibility to evade physical attacks and skills."
                };

        public WindowStatsInfo(Game game, int x, int y) : base(game, x, y, 864, 315, 864, 48, 1, 6, 27)
        {
            // The cursor is hidden, so the rows act as a read-only listing.
            hideCursor = true;
            statsNames = new List<string>();
            statsDescriptions = new List<string>();

            // This is ceiling division. With 11 stats, 1 + 10/6 gives 2 pages. With 12 it is still
            // 2, and with 13 it becomes 3. An empty list gives 1 + (-1)/6 = 1 because of
            // truncation toward zero.
            numPages = 1 + (allStatsNames.Count - 1) / maxRows;
            page = 0;
            // Refresh reads page, numPages and both page lists, so it must come after they are
            // initialised.
            Refresh();
        }

        protected override void UpdateInput()
        {
            if (Active && !DisabledInput)
            {
                // Each paging key returns early, so base input handling is skipped for that frame.
                if (Input.Repeat(Command.Left, playerIndex))
                {
                    PrevPage();
                    return;
                }
                if (Input.Repeat(Command.Right, playerIndex))
                {
                    NextPage();
                    return;
                }
                base.UpdateInput();
            }
        }

        public void PrevPage()
        {
            // Adding numPages before subtracting keeps the result non-negative. For example, page
            // 0 of 2 gives (0+2-1)%2 = 1, wrapping to the last page.
            page = (page + numPages - 1) % numPages;
            Refresh();
        }

        public void NextPage()
        {
            // On the last page, the modulo wraps back to page 0.
            page = (page + 1) % numPages;
            Refresh();
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            Rectangle nameLabelRect = new Rectangle(74, 0, 400, headerHeight);
            DrawText(spriteBatch, systemFont, "Name/Description", nameLabelRect, systemColor, systemBorderColor, 0.1f);

            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // i is the index within the current page, not within the full lists. A separator line
            // is drawn 3 px above each row.
            int itemX = i % columns * columnWidth;
            int itemY = i / columns * rowHeight;
            Rectangle nameRect = new Rectangle(itemX + 74, itemY, 110, 24);
            Rectangle descRect = new Rectangle(itemX + 74, itemY + 24, 600, 20);

            DrawHLine(spriteBatch, itemY - 3);
            DrawText(spriteBatch, font, statsNames[i], nameRect, textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, statsDescriptions[i], descRect, Color.LightGray, textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            return statsNames.Count;
        }

        protected override void DrawButtons(SpriteBatch spriteBatch)
        {
            if (Active)
            {
                // Buttons are drawn only while the window is active.
                base.DrawButtons(spriteBatch);
            }
        }

        public override void Refresh()
        {
            statsNames.Clear();
            statsDescriptions.Clear();

            // This copies the current page's slice. For example, page 1 with 11 stats copies
            // indices 6 to 10 (min(12, 11) stops the loop), giving 5 rows.
            for (int i = page * maxRows; i < Math.Min((page + 1) * maxRows, allStatsNames.Count); i++)
            {
                statsNames.Add(allStatsNames[i]);
                statsDescriptions.Add(allStatsDescriptions[i]);
            }

            // For example, on the second of two pages the title reads "STATS 2/2".
            title = "STATS " + (1 + page) + "/" + numPages;

            // The base refresh runs last, after the page lists are filled, so it sees the new item
            // count.
            base.Refresh();
        }
    }
}

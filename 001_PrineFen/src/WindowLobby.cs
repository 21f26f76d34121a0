/*
 * Shows the lobby's players in pages of twelve rows per column, with an avatar, name, rating and
 * status in each row. The Players setter copies the full list, recomputes the page count and
 * clamps the current page. Refresh then copies only the current page's slice into the displayed
 * list, which ItemCount and the row drawing read. LB and RB step the page with wrap-around before
 * any other input is handled.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BelveVik;

namespace PrineFen
{
    class WindowLobby : WindowSelectable
    {
        const int maxRows = 12;
        int page;
        int numPages = 1;
        List<Player> players;
        List<Player> allPlayers;

        public List<Player> Players { set { 
            allPlayers.Clear();
            for (int i = 0; i < value.Count; i++)
                allPlayers.Add(value[i]);
            // Page count by integer division, with 12 slots per page: 12 players give 1 page, 13
            // give 2, and an empty list still gives 1 because (0 - 1) / 12 truncates to 0.
            numPages = 1 + (allPlayers.Count - 1) / (maxRows * columns);
            // Keeps the current page valid when the list shrinks.
            page = Math.Min(page, numPages - 1);
            Refresh();
        } }

        public WindowLobby(Game game, int x, int y)
            : base(game, x, y, 360, 472, 360, 36, 1, 12, 40)
        {
            allPlayers = new List<Player>();
            players = new List<Player>();
            title = "PLAYERS";
            HideSelectionWhenNotActive();
            HideIndicatorWhenNotActive();
            Refresh();
        }

        protected override void UpdateInput()
        {
            if (Active && !DisabledInput)
            {
                if (Input.Repeat(Command.LB, playerIndex))
                {
                    // Adding numPages before the modulo keeps the result non-negative: from page 0
                    // of 3, LB goes to page 2.
                    page = (page + numPages - 1) % numPages;
                    Refresh();
                }
                else if (Input.Repeat(Command.RB, playerIndex))
                {
                    page = (page + 1) % numPages;
                    Refresh();
                }
                else
                {
                    // Selection movement runs only when neither paging button fired this frame.
                    base.UpdateInput();
                }
            }
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);
            Rectangle whereDrawPlayer = new Rectangle(2, 0, 32 + 32 + 4 + 100, 36);
            DrawText(spriteBatch, font, "Player", whereDrawPlayer, systemColor, systemBorderColor, 0.1f);
            Rectangle whereDrawRating = new Rectangle(206, 0, 68, 36);
            DrawText(spriteBatch, font, "Rating", whereDrawRating, systemColor, systemBorderColor, 0.1f);
            Rectangle whereDrawState = new Rectangle(276, 0, 82, 36);
            DrawText(spriteBatch, font, "Status", whereDrawState, systemColor, systemBorderColor, 0.1f);

            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int posX = (i % columns) * columnWidth;
            int posY = (i / columns) * rowHeight;

            Rectangle whereDrawAvatar = new Rectangle(posX + 2, posY + 2, 32, 32);
            Rectangle whereDrawPlayer = new Rectangle(posX + 36, posY, 32 + 32 + 4 + 100, 36);
            Rectangle whereDrawRating = new Rectangle(posX + 206, posY + 2, 68, 32);
            Rectangle whereDrawState = new Rectangle(posX + 276, posY + 2, 82, 32);

            Player player = players[i];
            // The whole avatar texture is scaled into the 32 by 32 slot.
            Rectangle wholeRectangle = new Rectangle(0, 0, player.Avatar.Width, player.Avatar.Height);
            spriteBatch.Draw(player.Avatar, whereDrawAvatar, wholeRectangle, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, player.Username, whereDrawPlayer, Window.textColor, Window.textBorderColor, 0.1f);
            sb.Length = 0;
            // A rating of zero or less leaves the column blank.
            if (player.Ranking.rating > 0)
                sb.AppendNumber(player.Ranking.rating);
            DrawText(spriteBatch, font, sb.ToString(), whereDrawRating, Window.textColor, Window.textBorderColor, 0.1f);
            DrawText(spriteBatch, font, player.PlayerState.ToString(), whereDrawState, Window.textColor, Window.textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            return players.Count;
        }

        /// <summary>
        /// Rebuilds the visible slice before the base refresh so that it draws the current page.
        /// With 12 slots, page 1 takes entries 12 to 23, or fewer on the last page.
        /// </summary>
        public override void Refresh()
        {
            players.Clear();
            for (int i = page * maxRows * columns; i < Math.Min((page + 1) * maxRows * columns, allPlayers.Count); i++)
                players.Add(allPlayers[i]);
            base.Refresh();
            // The title shows the page number counting from 1, for example "PLAYERS (2/3)".
            title = "PLAYERS (" + (page + 1) + "/" + numPages + ")";
        }
    }
}

using System.Collections.Generic;
using BelveVik;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// The players in the online room, one row each with avatar and name; the host is marked and
    /// the others show whether they are ready.
    /// </summary>
    class WindowPlayers : Window
    {
        private const int ROW_HEIGHT = 32;
        private const int MAX_ROWS = 4;

        private Player host;
        private List<Player> players = new List<Player>();

        public Player Host { set { host = value; Refresh(); } }
        public List<Player> Players { set { players = value ?? new List<Player>(); Refresh(); } }

        public WindowPlayers(Game game, int x, int y)
            : base(game, x, y, 320, ROW_HEIGHT * MAX_ROWS)
        {
            title = "PLAYERS";
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The room keeps its host apart from its guests: the host heads the list.
            List<Player> shown = new List<Player>(players);
            if (host != null)
                shown.Insert(0, host);
            for (int i = 0; i < shown.Count && i < MAX_ROWS; i++)
            {
                Player player = shown[i];
                int y = i * ROW_HEIGHT;
                if (player.Avatar != null)
                    spriteBatch.Draw(player.Avatar, new Rectangle(2, y + 2, ROW_HEIGHT - 4, ROW_HEIGHT - 4), player.Avatar.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                DrawText(spriteBatch, font, player.Username ?? "", new Rectangle(ROW_HEIGHT + 4, y + 4, innerWidth - ROW_HEIGHT - 84, ROW_HEIGHT - 8), textColor, textBorderColor, 0.1f);
                bool isHost = host != null && player.Id == host.Id;
                string state = isHost ? "Host" : (player.Ready ? "Ready" : "");
                DrawText(spriteBatch, systemFont, state, new Rectangle(innerWidth - 76, y + 6, 72, ROW_HEIGHT - 12), isHost ? Color.Khaki : selectedTextColor, systemBorderColor, 0.1f, TextAlign.Right);
            }
        }
    }
}

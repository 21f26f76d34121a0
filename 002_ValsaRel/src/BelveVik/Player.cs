/*
 * Holds one participant's identity, readiness, connection state, avatar texture and ranking; with
 * no arguments it is a local placeholder with id 0, Disconnected and an empty Ranking.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;
using Steamworks;


namespace BelveVik
{
    public class Player
    {
        public Boolean Ready{get;set;}
        public ulong Id { get; set; }
        public string Username { get; set; }
        public PlayerState PlayerState { get; set; }
        public Texture2D Avatar { get; set; }

        public Ranking Ranking { get; set; }

        public Player()
        {
            this.Username = "local";
            this.Id = 0;
            this.PlayerState = PlayerState.Disconnected;
            this.Ranking = new Ranking();
        }

        /// <summary>
        /// Returns only the name, so lists and string concatenation show the username.
        /// </summary>
        public override string ToString()
        {
            return Username;
        }
    }
}

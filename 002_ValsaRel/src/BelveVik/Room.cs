/*
 * Holds a room's players, id, state, host and type; the constructor calls Reset, so new and reset
 * rooms start alike.
 */
using System;
using System.Collections.Generic;

namespace BelveVik
{
    public class Room
    {
        public List<Player> Players { get; set; }
        public int Id { get; set; }
        public RoomState State { get; set; }
        public Player Host { get; set; }
        public int Type { get; set; }

        public Room()
        {
            this.Reset();
        }

        public void Reset()
        {
            // A new empty list replaces the old one instead of clearing it.
            Players = new List<Player>();
            Id = -1;
            State = RoomState.Setup;
            Host = null;
            Type = -1;
        }
    }
}

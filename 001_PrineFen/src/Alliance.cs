using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// Parties that fight on the same side; id (0 to 3) picks the colour, flag and icon.
    /// </summary>
    public class Alliance
    {
        public static Color[] allianceColors = new Color[]
        {
            Color.Blue,
            Color.Red,
            Color.Green,
            Color.Yellow
        };

        public int id;
        public string name;
        public Texture2D icon;
        public List<Party> parties = new List<Party>();

        /// <summary>
        /// Sets the party's back-reference, as Party.AddCharacter does for characters.
        /// </summary>
        public void AddParty(Party party)
        {
            parties.Add(party);
            party.alliance = this;
        }

        /// <summary>
        /// An alliance is defeated once every one of its parties is.
        /// </summary>
        public bool IsDefeated()
        {
            foreach (Party party in parties)
            {
                if (!party.IsDefeated())
                    return false;
            }
            return true;
        }

        public void BattleEnd(BattleOptions battleOptions)
        {
            foreach (Party party in parties)
            {
                party.BattleEnd(battleOptions);
            }
        }

        public int TotalHP()
        {
            int total = 0;
            foreach (Party party in parties)
                foreach (Character character in party.characters)
                    total += character.HP;
            return total;
        }

        /// <summary>
        /// Higher total HP sorts first, giving descending order.
        /// </summary>
        public static int SortByTotalHP(Alliance a, Alliance b)
        {
            return b.TotalHP().CompareTo(a.TotalHP());
        }
    }
}

using BelveVik;

namespace PrineFen
{
    /// <summary>
    /// One slot of a battle room: the party in it, the player who owns it and its alliance.
    /// </summary>
    public class PartyBattleInfo
    {
        public Party party;
        public Player player;
        public int allianceId;
    }
}

/*
 * Plain record of a player's rating and of the games played, won, lost and drawn.
 */
namespace BelveVik
{
    public class Ranking
    {
        public Player player;
        public int rating;
        public int played;
        public int won;
        public int lost;
        public int drawn;
    }
}

/*
 * Links a destructible object's id to the id of its animation.
 */
namespace ValsaRel
{
    public class DestructibleData
    {
        public int id;
        public int animationId;
    }
}

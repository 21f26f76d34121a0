/*
 * Plain data for a projectile: speed, arrow flag and animation id.
 */
namespace ValsaRel
{
    public class ProjectileData
    {
        public int id;
        public float speed;
        public bool isArrow;
        public int animationId;
    }
}

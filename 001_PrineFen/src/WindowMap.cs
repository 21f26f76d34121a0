using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// Preview of the battle map, stretched over the inner area. Map takes a stored preview or a
    /// render target drawn from the map data.
    /// </summary>
    class WindowMap : Window
    {
        private Texture2D map;

        public Texture2D Map { set { map = value; Refresh(); } }

        public WindowMap(Game game, int x, int y, int width, int height, Texture2D map)
            : base(game, x, y, width, height)
        {
            title = "MAP";
            this.map = map;
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (map == null)
                return;
            Rectangle rect = new Rectangle(0, 0, innerWidth, innerHeight);
            spriteBatch.Draw(map, rect, map.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
        }
    }
}

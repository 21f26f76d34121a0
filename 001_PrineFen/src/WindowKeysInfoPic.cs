/*
 * Shows a window titled CONTROLS/KEYS that loads one picture and draws it over the window's whole
 * inner area.
 */
namespace PrineFen {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
    class WindowKeysInfoPic : Window
    {
        private Texture2D pic;
        public WindowKeysInfoPic(Game game, int x, int y) : 
            base(game, x, y, 816, 459)
        {
            title = "CONTROLS/KEYS";
        }

        #region Overriden Methods
        protected override void LoadContent()
        {
            base.LoadContent();
            pic = Game.Content.Load<Texture2D>("Resources/Pictures/key mappings");
        }
        
        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The picture is scaled to innerWidth by innerHeight whatever its own size, with its
            // full bounds as the source.
            Rectangle r2 = new Rectangle(0, 0, innerWidth, innerHeight);
            spriteBatch.Draw(pic, r2, pic.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
        }
        #endregion
    }
}

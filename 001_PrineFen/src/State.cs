/*
 * Represents one status effect shown on a battle unit, built from a state id. Its animation, icon,
 * duration and doom flag are looked up in the game database each time they are needed. LoadContent
 * must run before UpdateScreenProperties or Draw, because both use the animation it creates.
 * UpdateScreenProperties positions the animation, and Draw shows it plus, for doom states, the
 * turns left.
 */
namespace PrineFen
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework.Storage;
    using ValsaRel;

    public class State : DrawableGameComponent
    {
        /// <summary>
        /// Compared with the state's duration for fading and for the doom countdown.
        /// </summary>
        public int turns;
        public int fill;
        public int id;
        public Animation animation;
        public Texture2D icon;
        private SpriteFont font;

        public State(Game game, StateData data)
            : base(game)
        {
            this.id = data.id;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            this.animation = new Animation(this.Game, ((Hartacon)this.Game).db.StateAnimationData(((Hartacon)this.Game).db.StateData(this.id).animationId));
            this.animation.Initialize();
            this.icon = this.Game.Content.Load<Texture2D>("Resources/Icons/States - Battle/" + ((Hartacon)this.Game).db.StateData(this.id).iconName);
            this.font = this.Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
            // Characters missing from the font draw as a space instead of raising an exception.
            this.font.DefaultCharacter = ' ';
        }

        public void UpdateScreenProperties(int x, int y, int Z, int orientation, float zoom, int oy, int nameOffset)
        {
            this.animation.x = x;
            this.animation.y = y;
            // The offsets scale inversely with zoom. At zoom 1, ox is -33 and oy is 33; at zoom
            // 0.5, ox is -58 and oy is 58. The animation's own Zoom stays fixed at 1.
            this.animation.ox = -8 + (int)(-25f / zoom);
            this.animation.oy = 8 + (int)(25f / zoom);
            this.animation.Z = Z;
            this.animation.Zoom = 1.0f;
            // The animation drops to half opacity once turns reaches the duration and stays fully
            // opaque before that.
            this.animation.Opacity.Set(turns >= ((Hartacon)this.Game).db.StateData(this.id).duration ? 128 : 255);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            this.animation.Draw(spriteBatch);

            if (((Hartacon)this.Game).db.StateData(this.id).doom)
            {
                // The text depth sits just above the animation's, so the number draws over it.
                float layerZ = this.animation.z + 0.000001f;

                // With Zoom at 1, this rectangle is the frame inset by one pixel on every side.
                Rectangle rectangle = new Rectangle(
                    (int)(animation.x - animation.ox / animation.Zoom + 1),
                    (int)(animation.y - animation.oy / animation.Zoom + 1),
                    (int)(animation.Width / animation.Zoom - 2),
                    (int)(animation.Height / animation.Zoom - 2));

                // Shows duration minus turns, so a duration of 3 after 1 turn shows 2.
                Utils.DrawTextBordered(
                    spriteBatch,
                    rectangle,
                    (((Hartacon)this.Game).db.StateData(this.id).duration - turns).ToString(),
                    this.font,
                    Color.White,
                    Color.Black,
                    layerZ,
                    TextAlign.Center);

            }
        }
    }
}

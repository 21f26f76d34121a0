/*
 * Draws a character's HUD above it in world space: an HP meter tinted with the alliance colour,
 * the alliance symbol, and the name. The owner pushes position, depth and zoom through
 * UpdateScreenProperties, then calls Draw with its own SpriteBatch. Update advances the Opacity
 * and overlay Transitions. Overlay and HideOverlay change the overlay level that Utils.MixOverlay
 * blends into every colour drawn. Map options decide which parts are drawn and how strongly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    //HP meter, alliance symbol and name shown above a character
    public class LifeIndicator : DrawableGameComponent
    {
        private Character character;

        private int x;
        private int y;
        private int ox;
        private int oy;
        private float z;
        private float zoom;

        public Transition Opacity = new Transition(255);

        Texture2D pixel;
        Texture2D symbol;
        Texture2D[] lifemeter;
        SpriteFont font;

        protected Transition overlayOpacity;

        /// <summary>
        /// The int Z is the float layer depth scaled by 1,000,000. For example, setting Z = 500000
        /// stores z = 0.5, and reading it back gives 500000 again, truncated to an int.
        /// </summary>
        public float Z { get { return (int)(z * 1000000); } set { z = value / 1000000f; } }
        public Rectangle Bounds { get { return new Rectangle(); } }

        public LifeIndicator(Game game, Character character) : base(game)
        {
            this.character = character;

            overlayOpacity = new Transition(0);
        }

        protected override void LoadContent()
        {
            pixel = Game.Content.Load<Texture2D>("Resources/Pictures/pixel");
            symbol = Game.Content.Load<Texture2D>("Resources/Pictures/Lifebar/symbol-" + (character.party.alliance.id + 1) + "-lifebar");
            font = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFont");
            font.DefaultCharacter = ' ';
            // There are 17 frames, life_0 to life_16, so the index 16*HP/MaxHP used in Draw
            // reaches frame 0 at zero HP and frame 16 at full HP.
            lifemeter = new Texture2D[17];
            for (int i = 0; i < 17; i++)
            {
                lifemeter[i] = Game.Content.Load<Texture2D>("Resources/Pictures/Lifebar/life_" + i);
            }
        }

        public void Overlay()
        {
            // Sets the overlay level to 192. Draw casts this value to a byte and passes it to
            // Utils.MixOverlay for every element.
            overlayOpacity.Value = 192;
        }

        public void HideOverlay()
        {
            overlayOpacity.Set(0);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Opacity.Update(gameTime);
            overlayOpacity.Update(gameTime);
        }

        public void UpdateScreenProperties(int x, int y, int Z, float zoom)
        {
            this.x = x;
            this.y = y;
            this.Z = Z;
            this.zoom = zoom;
            // The offsets shrink or grow with 1/zoom and are truncated to ints. For example, zoom
            // 0.5 gives ox = -50 and oy = 50, so the symbol lands at x+41, y-82.
            this.ox = (int)(-25 / zoom);
            this.oy = (int)(25 / zoom);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // CharacterHud sets alpha to 1 + 127*CharacterHud: a value of 1 gives 128, and 2 gives
            // 255. Zero hides both the meter and the symbol.
            if (character.map.options.CharacterHud > 0)
            {
                //Lifemeter
                Color tempColor = Alliance.allianceColors[character.party.alliance.id];
                tempColor.A = (byte)(1 + 127 * character.map.options.CharacterHud);
                Color mixColor = Utils.MixOverlay(tempColor, (byte)overlayOpacity.Value);
                // Integer division picks the frame. For example, HP 30 of MaxHP 100 gives 480/100
                // = 4, so life_4 is used. MaxHP must be above 0 and HP must stay between 0 and
                // MaxHP for the index to fall within the 17 frames.
                int life = 16 * character.HP / character.MaxHP;
                // The meter's size and offset scale with 1/zoom, while the symbol and name keep a
                // fixed pixel size and are only moved by ox and oy.
                Rectangle lifeRect = new Rectangle(x + (int)(14 / zoom), y + (int)(7 / zoom), (int)(72 / zoom), (int)(36 / zoom));
                spriteBatch.Draw(lifemeter[life], lifeRect, lifemeter[life].Bounds, mixColor, 0, Vector2.Zero, SpriteEffects.None, z);

                //Symbol
                Rectangle symbolRect = new Rectangle(x - ox - 9, y - oy - 32, 24, 32);
                tempColor = Color.White;
                tempColor.A = (byte)(1 + 127 * character.map.options.CharacterHud);
                mixColor = Utils.MixOverlay(tempColor, (byte)overlayOpacity.Value);
                // The symbol is drawn at depth z + 0.218, above the meter's depth z.
                spriteBatch.Draw(symbol, symbolRect, symbol.Bounds, mixColor, 0, Vector2.Zero, SpriteEffects.None, z + 0.218f);
            }

            if (character.map.options.Names > 0)
            {
                //Name
                Rectangle nameRect = new Rectangle(x - ox - 50, y - oy - 42, 150, 12 + 3 * character.map.options.Names);
                Color mixColor = Utils.MixOverlay(Color.White, (byte)overlayOpacity.Value);
                Color mixBorderColor = Utils.MixOverlay(Color.Black, (byte)overlayOpacity.Value);
                // The name's depth is the symbol's depth plus 0.000006, so it sorts apart from the
                // symbol in depth-sorted batches.
                Utils.DrawTextBordered(spriteBatch, nameRect, character.name, font, mixColor, mixBorderColor, z + 6f * 0.000001f + 0.218f, TextAlign.Center);
            }
        }
    }
}

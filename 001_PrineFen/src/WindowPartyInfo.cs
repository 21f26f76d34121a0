/*
 * Draws a fixed info panel for one party: its icon, name, gold and number of characters, at
 * hard-coded positions in a 144 by 192 window. The party is given at construction and read on
 * every draw, so changes to its gold or roster appear on the next draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    public class WindowPartyInfo : Window
    {
        Party party;
        Texture2D rankIcon;

        public WindowPartyInfo(Microsoft.Xna.Framework.Game game, int x, int y, Party party)
            : base(game, x, y, 144, 192)
        {
            this.title = "INFO";
            this.party = party;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            this.rankIcon = Game.Content.Load<Texture2D>("Resources/Pictures/star");
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Without a party no contents are drawn.
            if (this.party == null)
            {
                return;
            }

            Rectangle rectAux = new Rectangle(12, 12, 68, 68);
            // The whole icon texture is scaled into the 68 by 68 box, whatever its own size.
            Rectangle sourceRect = new Rectangle(0, 0, party.icon.Width, party.icon.Height);
            spriteBatch.Draw(this.party.icon, rectAux, sourceRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

            rectAux = new Rectangle(12, 82, 120, 24);
            Utils.DrawTextBordered(spriteBatch, rectAux, this.party.name, this.font, Window.textColor, Window.textBorderColor, 0.1f);

            rectAux = new Rectangle(12, 114, 24, 24);
            // Each stat row pairs a label at x 12 with a value right-aligned in a 72-wide column
            // at x 60.
            DrawText(spriteBatch, this.systemFont, GameValues.GP_NAME, rectAux, Color.Gold, Window.textBorderColor, 0.1f);
            rectAux = new Rectangle(60, 114, 72, 24);
            DrawText(spriteBatch, this.numbersFont, party.gold.ToString(), rectAux, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

            rectAux = new Rectangle(12, 138, 48, 24);
            DrawText(spriteBatch, this.systemFont, "UNITS", rectAux,this.systemColor, this.systemBorderColor, 0.1f);
            rectAux = new Rectangle(60, 138, 72, 24);
            DrawText(spriteBatch, this.numbersFont, this.party.characters.Count.ToString(), rectAux, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
        }
    }
}

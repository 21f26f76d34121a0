/*
 * Shows a fixed-size funds window, with the gold label on the left and the amount right-aligned
 * beside it.
 */
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace PrineFen
{
    public class WindowGold : Window
    {
        /// <summary>
        /// Redraws only when the amount actually changes.
        /// </summary>
        public int Gold { set { if (value != gold) { gold = value; Refresh(); } } }

        private int gold;

        public WindowGold(Game game, int x, int y, int gold)
            : base(game, x, y, 144, 24)
        {
            title = "FUNDS";
            this.gold = gold;
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle nameRectangle = new Rectangle(4, 0, 24, 24);
            DrawText(spriteBatch, systemFont, GameValues.GP_NAME, nameRectangle, Color.Gold, Window.textBorderColor, 0.1f);

            Rectangle goldRectangle = new Rectangle(32, 0, 108, 24);
            // The shared builder is emptied before reuse so that text from the previous draw is
            // not carried into this one.
            sb.Length = 0;
            sb.AppendNumber(gold);
            DrawText(spriteBatch, numbersFont, sb.ToString(), goldRectangle, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
        }
    }
}

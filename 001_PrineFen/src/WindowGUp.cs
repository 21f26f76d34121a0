/*
 * Keeps a GUP balance and draws the label and the right-aligned number. The setter refreshes only
 * when the number changes.
 */
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// The party's GUP balance, shown like WindowGold shows the funds.
    /// </summary>
    public class WindowGUp : Window
    {
        /// <summary>
        /// Setting 30 twice in a row refreshes once.
        /// </summary>
        public int GUp { set { if (value != gUp) { gUp = value; Refresh(); } } }

        private int gUp;

        public WindowGUp(Game game, int x, int y, int gUp)
            : base(game, x, y, 144, 24)
        {
            title = "GUP";
            this.gUp = gUp;
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle nameRectangle = new Rectangle(4, 0, 36, 24);
            DrawText(spriteBatch, systemFont, "GUP", nameRectangle, Color.Khaki, Window.textBorderColor, 0.1f);

            Rectangle gUpRectangle = new Rectangle(44, 0, 96, 24);
            // The shared text buffer is emptied first so the number is not appended after earlier
            // text.
            sb.Length = 0;
            sb.AppendNumber(gUp);
            DrawText(spriteBatch, numbersFont, sb.ToString(), gUpRectangle, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
        }
    }
}

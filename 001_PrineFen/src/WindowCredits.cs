/*
 * Draws a list of credit lines, each centered in its own 28-pixel row; the window height is fixed
 * from the line count when it is built.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    class WindowCredits : Window
    {
        List<string> text;

        public WindowCredits(Game game, int x, int y, int width, List<string> text)
            : base(game, x, y, width, text.Count * 28) {
            // A copy keeps the drawn lines matched to that height if the caller's list changes
            // later.
            this.text = new List<string>(text);
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime) {
            for (int i = 0; i < text.Count; i++) {
                    Rectangle rect = new Rectangle(0, i * 28, innerWidth, 28);
                    DrawText(spriteBatch, font, text[i], rect, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Center);
            }
        }
    }
}

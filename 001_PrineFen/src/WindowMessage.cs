/*
 * Shows a list of text lines as centered rows of fixed height, in a window that starts hidden and
 * sits 10000 above its base Z. Assigning Text resizes the contents and the window to fit the new
 * line count, then redraws.
 */
namespace PrineFen
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class WindowMessage : Window
    {
        private List<string> text;
        private int rowHeight;

        public List<string> Text
        {
            set
            {
                this.text.Clear();
                this.text.AddRange(value);
                // For 3 lines at rowHeight 24, the contents and innerHeight become 72 and height
                // becomes 120.
                this.contents = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, width, this.text.Count * this.rowHeight);
                this.innerHeight = this.text.Count * this.rowHeight;
                this.height = this.innerHeight + 48;
                this.Refresh();
            }
        }

        public WindowMessage(Game game, int x, int y, int width, int rowHeight, List<string> text)
            : base(game, x, y, width, text.Count * rowHeight)
        {
            // The list is copied, so later changes to the caller's list do not alter the window.
            this.text = new List<string>(text);
            this.rowHeight = rowHeight;
            this.Visible = false;
            this.Z += 10000;
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            for (int i = 0; i < this.text.Count; i++)
            {
                Rectangle rectangle;
                rectangle = new Rectangle(
                    0,
                    i * this.rowHeight,
                    this.innerWidth,
                    this.rowHeight);
                DrawText(spriteBatch, this.font, this.text[i], rectangle, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Center);
            }
        }
    }
}

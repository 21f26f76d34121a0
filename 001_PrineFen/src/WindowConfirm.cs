/*
 * A confirmation dialog that shows centred text lines in a header above one row of options laid
 * side by side. The constructor copies both lists, sizes each option column as the width divided
 * by the option count, and starts hidden with Z raised by 10000. Setting Text rebuilds the header
 * render target and every height for the new line count, then redraws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	class WindowConfirm : WindowSelectable
	{
		List<string> text;
		List<string> options;
		private int textMargin = 4;

		public List<string> Text
		{
			set {
				text.Clear();
				text.AddRange(value);

				headerContents = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, width, text.Count * rowHeight);
				this.headerHeight = text.Count * rowHeight;

				// The inner height holds one row per text line plus one for the options. For
				// example, 2 lines at rowHeight 30 give 90, so the window height becomes 138.
				this.innerHeight = (text.Count+1) * rowHeight;

				this.height = innerHeight + 48;

				Refresh();
			}
		}

		/// <summary>
		/// The base arguments use a 30-pixel row and a header of text.Count × 30. With width 300
		/// and 3 options, each column is 100 wide.
		/// </summary>
		public WindowConfirm(Game game, int x, int y, int width,
							List<string> text, List<string> options)
			: base(game,
				x, y,
				width, (text.Count+1)*30,
				width/options.Count, 30,
				options.Count, 1,
				text.Count * 30)
		{
			this.text = new List<string>(text);
			this.options = new List<string>(options);

			this.Visible = false;

			this.Z += 10000;
		}

		#region Drawing

		protected override void LoadContent()
		{
			base.LoadContent();
			skinBackground = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_half_bg_vertical_light");
		}

		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
			base.DrawOnHeaderContents(spriteBatch);

			for (int i = 0; i < text.Count; ++i) {
				Rectangle SourceRect = new Rectangle(0, i * rowHeight, innerWidth, rowHeight);
				DrawText(spriteBatch, this.font, text[i], SourceRect, textColor, textBorderColor, 0.1F, TextAlign.Center);
			}
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			int x = i % this.columns * columnWidth;
			int y = i / this.columns * rowHeight;

			Color color = IsItemEnabled(i) ? textColor : disabledColor;
			// The text box starts after the indicator and margin and shrinks by the same amount,
			// so the label centres in the space beside the indicator.
			Rectangle rectText = new Rectangle(x + indicatorSize + textMargin, y, columnWidth - (indicatorSize + textMargin), rowHeight);
			DrawText(spriteBatch, this.font, options[i], rectText, color, textBorderColor, 0.1F, TextAlign.Center);
		}

		#endregion

		protected override int ItemCount()
		{
			return options.Count;
		}
	}
}

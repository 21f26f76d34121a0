/*
 * Pages through a list of help textures, one per page, wrapping in both directions. Arrow input is
 * read only while the public `active` flag is set. The title shows the page position when there is
 * more than one page. The HelpPages setter replaces the pages and returns to the first.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	public class WindowHelp : Window
	{
		private List<Texture2D> helpPages;
		private int page;

		private int numPages;

		public bool active;
		
		public List<Texture2D> HelpPages
		{
			set
			{
				// The pages are copied into the window's own list. Unlike the constructor, a null
				// value is not checked and AddRange throws.
				helpPages.Clear();
				helpPages.AddRange(value);
				numPages = helpPages.Count;
				page = 0;
				Refresh();
			}
		}

		public WindowHelp(Game game, int x, int y, int width, int height, List<Texture2D> helpPages) : base(game, x, y, width, height)
		{
			this.helpPages = new List<Texture2D>();
			if (helpPages != null)
			{
				this.helpPages.AddRange(helpPages);
			}
			numPages = this.helpPages.Count;
			page = 0;
			Refresh();
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (active)
			{
				UpdateInput();
			}
		}

		protected void UpdateInput()
		{
			// Left wins when both directions repeat in the same update.
			if (Input.Repeat(Command.Left, playerIndex))
			{
				PrevPage();
			}
			else if (Input.Repeat(Command.Right, playerIndex))
			{
				NextPage();
			}
		}

		public void PrevPage()
		{
			if (numPages == 0)
			{
				return;
			}
			// Adding numPages keeps the result non-negative: page 0 of 3 gives (0 + 3 − 1) % 3 =
			// 2.
			page = (page + numPages - 1) % numPages;
			Refresh();
		}

		public void NextPage()
		{
			if (numPages == 0)
			{
				return;
			}
			page = (page + 1) % numPages;
			Refresh();
		}

		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			if (helpPages.Count > 0)
			{
				// The page texture is stretched to fill the contents bounds.
				spriteBatch.Draw(helpPages[page], ((Texture2D)contents).Bounds, helpPages[page].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
			}
		}

		protected override void DrawButtons(SpriteBatch spriteBatch)
		{
			// Page buttons are drawn only when there is more than one page.
			if (numPages > 1) {
				base.DrawButtons(spriteBatch);
			}
		}

		public override void Refresh()
		{
			// Page 0 of 3 gives "HELP 1/3"; with a single page the title is just "HELP".
			title = "HELP" + (numPages > 1 ? " " + (1 + page) + "/" + numPages : "");
			base.Refresh();
		}
	}
}

namespace PrineFen
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using ValsaRel;

	internal class WindowAchievements : WindowSelectable
	{
		const int maxRows = 1;  // 1 row for each page

		// all achievements in the current column
		List<AchievementData> allAchievements = new List<AchievementData>();

		// achievements displayed in current page
		List<AchievementData> achievements = new List<AchievementData>();

		int page = 0;
		int numPages;

		Texture2D hiddenAchievementIcon;

		public AchievementData SelectedAchievement
		{
			// Throws when the page is empty, so callers must check ItemCount first.
			get { return achievements[Index]; }
		}

		public WindowAchievements(Game game, int x, int y) : base(game, x,y, 544,68, 68,68, 8, maxRows)
		{
			title = "ACHIEVEMENTS";
			indicatorSize = 0;

			Refresh();
		}

		// load the menu's content separately from Game1's
		protected override void LoadContent()
		{
			base.LoadContent();

			hiddenAchievementIcon = Game.Content.Load<Texture2D>("Resources/Icons/Achievements/hidden");
		}

		protected override int ItemCount()
		{
			if (achievements == null) return 0;
			return achievements.Count;
		}

		protected override void UpdateInput()
		{
			if (Active && !DisabledInput)
			{
				if (Input.Repeat(Command.LB, playerIndex))
				{
					PrevPage();
				}
				else if (Input.Repeat(Command.RB, playerIndex))
				{
					NextPage();
				}
				else
				{
					base.UpdateInput();
				}
			}
		}

		public void PrevPage()
		{
			// Adding numPages-1 instead of subtracting 1 keeps the result non-negative, since % in
			// C# keeps the sign of the left operand; page 0 wraps to the last page.
			page = (page + numPages-1) % numPages;
			Refresh();
		}

		public void NextPage()
		{
			page = (page + 1) % numPages;
			Refresh();
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			int x = (i%columns) * columnWidth;
			int y = (i/columns) * rowHeight;

			Rectangle r = new Rectangle(x + 2,y + 2, columnWidth-4, rowHeight-4);

			Color c = Color.White;

			// Earned achievements show icon2 even when hidden, so this check must stay before the
			// hidden one.
			if (achievements[i].achieved)
			{
				// draw icon
				spriteBatch.Draw(achievements[i].icon2, r, achievements[i].icon2.Bounds, c, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				return;
			}
			
			if (achievements[i].hidden)
			{
				// draw '?' icon
				spriteBatch.Draw(hiddenAchievementIcon, r, hiddenAchievementIcon.Bounds, c, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				return;
			}

			// draw icon
			spriteBatch.Draw(achievements[i].icon1, r, achievements[i].icon1.Bounds, c, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
		}

		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			base.DrawOnContents(spriteBatch, gameTime);	// will call DrawItem()

			// no achievements
			if (achievements.Count == 0)
			{
				Rectangle r = new Rectangle(0,innerHeight/2-12, innerWidth, 24);
				DrawText(spriteBatch, font, "no achievements", r, textColor, textBorderColor, 0.15f, TextAlign.Center);
			}
		}

		public override void Refresh()
		{
			allAchievements = ((Hartacon)Game).db.achievements;
			
			// Ceiling division of the achievement count by columns (8), e.g. 17 achievements give
			// 1 + 16/8 = 3 pages; with 0 achievements it gives 1 + (-1)/8 = 1, so numPages is
			// never zero and the modulo in PrevPage/NextPage stays defined.
			numPages = 1 + (allAchievements.Count-1)/columns;
			// Clamps the page when the list has shrunk since the last Refresh, so the slice below
			// never starts past the end.
			page = Math.Min(page, numPages-1);

			achievements.Clear();
			for (int i = page*columns; i < Math.Min((page+1)*columns, allAchievements.Count); ++i)
			{
				achievements.Add(allAchievements[i]);
			}

			// Only 0 or 1 row here, since a page holds at most columns items; 0 rows means the
			// page is empty.
			rows = (achievements.Count+columns-1)/columns;

			NewRenderTarget();

			base.Refresh();
		}

		// reuse the same RenderTarget which changes size every time there are a different number of rows
		// that renders all the items.
		// this is overridden because we want a RenderTarget even when there are no items (to show "No achievements" in its contents).
		protected override void NewRenderTarget()
		{
			// With no rows there are no items to size the target from, but the "no achievements"
			// notice still needs a surface the size of the window.
			if (rows == 0)
			{
				contents = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, innerWidth, innerHeight);
				SetContentsTopRowNow(0);
			}
			else
			{
				base.NewRenderTarget();
			}
		}

		public void First()
		{
			page = 0;
			Index = 0;
			Refresh();
		}

		public void Last()
		{
			page = numPages-1;
			// Set before Refresh; with no achievements this is -1.
			Index = achievements.Count-1;
			Refresh();
		}
	}
}

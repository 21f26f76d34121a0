/*
 * A three-row selectable window where each row is a difficulty level whose index is the level
 * (0–2). Each row is a panel with fixed label and rule text. Levels listed in
 * GameValues.unavailableCampaignDifficultyLevels are disabled at construction and overlaid with
 * the picture that LoadContent loads. There is no text cursor; the selected row is marked by a
 * blue panel and the selected-text color.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace PrineFen
{
	class WindowCampaignDifficultySelect : WindowSelectable
	{
		private const int COLUMN_WIDTH = 600;
		private const int ROW_HEIGHT = 84;

		private Texture2D fullGame;

		public WindowCampaignDifficultySelect(Game game, int x, int y)
			: base(game, x, y, COLUMN_WIDTH, 252, COLUMN_WIDTH, ROW_HEIGHT, 1, 3, 0)
		{
			title = "SELECT DIFFICULTY";
			hideCursor = true;

			// Disabling is by row index, so the entries in the unavailable list must be level
			// numbers.
			for (int i = 0; i < rows; i++)
			{
				if (GameValues.unavailableCampaignDifficultyLevels.Contains(i))
				{
					DisableItem(i);
				}
			}
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			fullGame = Game.Content.Load<Texture2D>("Resources/Pictures/full game");
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			// With one column x stays 0 and y steps by 84; row 2 starts at y 168.
			int x = columnWidth * (i % ColumnCount);
			int y = rowHeight * (i / ColumnCount);

			Color color = IsItemEnabled(i) ? Color.White : disabledColor128;

			// The blue panel appears only when the window is Active and the row is selected;
			// otherwise the panel is brown.
			DrawFrame(spriteBatch, new Rectangle(x + indicatorSize, y, columnWidth - indicatorSize, rowHeight), (Active && i == Index) ? skinTransparentBluePanel : skinTransparentBrownPanel);

			// Labels sit in a 120 px left column. The level name and two rule lines fill the rest
			// at 24 px steps from y + 6.
			Rectangle levelLabelRectangle = new Rectangle(x + indicatorSize + 6, y + 8, 120, 18);
			Rectangle conditionsLabelRectangle = new Rectangle(x + indicatorSize + 6, y + 8 + 24, 120, 18);

			Rectangle levelRectangle = new Rectangle(x + indicatorSize + 6 + 120, y + 6, columnWidth - indicatorSize - 6 - 120, 24);
			Rectangle rule0Rectangle = new Rectangle(x + indicatorSize + 6 + 120, y + 6 + 24, columnWidth - indicatorSize - 6 - 120, 24);
			Rectangle rule1Rectangle = new Rectangle(x + indicatorSize + 6 + 120, y + 6 + 48, columnWidth - indicatorSize - 6 - 120, 24);

			DrawText(spriteBatch, systemFont, "Level", levelLabelRectangle, systemColor, textBorderColor, 0.1f);
			DrawText(spriteBatch, systemFont, "Conditions", conditionsLabelRectangle, systemColor, textBorderColor, 0.1f);

			switch (i)
			{
				case 0:
					// The selected row's name uses selectedTextColor even when disabled or
					// inactive.
					DrawText(spriteBatch, titleFont, "EASY", levelRectangle, i == Index ? selectedTextColor : color, textBorderColor, 0.1f);
					DrawText(spriteBatch, font, "Enemies' strength is static.", rule0Rectangle, color, textBorderColor, 0.1f);
					DrawText(spriteBatch, font, "Low ambush probability. Shallow dungeons.", rule1Rectangle, color, textBorderColor, 0.1f);
					break;

				case 1:
					DrawText(spriteBatch, titleFont, "MEDIUM", levelRectangle, i == Index ? selectedTextColor : color, textBorderColor, 0.1f);
					DrawText(spriteBatch, font, "Enemies get stronger with time.", rule0Rectangle, color, textBorderColor, 0.1f);
					DrawText(spriteBatch, font, "Medium ambush probability.", rule1Rectangle, color, textBorderColor, 0.1f);
					break;

				case 2:
					DrawText(spriteBatch, titleFont, "HARD", levelRectangle, i == Index ? selectedTextColor : color, textBorderColor, 0.1f);
					DrawText(spriteBatch, font, "Enemies get stronger with time. High ambush probability.", rule0Rectangle, color, textBorderColor, 0.1f);
					DrawText(spriteBatch, font, "Deep dungeons. Permanent death.", rule1Rectangle, color, textBorderColor, 0.1f);
					break;

				// Indices past 2 draw only the frame and labels.
				default:
					break;
			}

			if (GameValues.unavailableCampaignDifficultyLevels.Contains(i))
			{
				// The picture sits 340 px into the text area, 60 px tall, and is drawn with the
				// same index check as the constructor's disabling.
				Rectangle fullGameRectangle = new Rectangle(x + indicatorSize + 6 + 340, y + 12, columnWidth - indicatorSize - 12 - 340, 60);
				spriteBatch.Draw(fullGame, fullGameRectangle, fullGame.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.2f);
			}
		}

		protected override int ItemCount()
		{
			// This count must match the three rows passed to the base constructor.
			return 3;
		}
	}
}

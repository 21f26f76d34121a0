/*
 * Shows a one-column list of category names in a window and exposes the chosen name through
 * Category. The item at Index is drawn on a blue panel and every other item on a brown one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	class WindowCategorySelect : WindowSelectable
	{
		private List<string> categories;
		
		public List<string> Categories
		{
			get { return categories; }
		}
		
		public string Category
		{
			// An Index below zero means nothing is selected, so callers get null instead of an
			// out-of-range lookup.
			get { return Index < 0 ? null : categories[Index]; }
		}
		
		private int textMargin = 4;
		
		public WindowCategorySelect(Game game, int x, int y, int rows, List<string> categories)
			: base(game, x, y, 144, 24*rows, 144, 24, 1, categories.Count, 0)
		{
			// Copies the list, so later changes to the caller's list do not alter the shown items.
			this.categories = new List<string>(categories);
			
			indicatorSize = 0;
			HideCursor();
			
			title = "CATEGORIES";
		}
		
		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			int x = columnWidth * (i % ColumnCount);
			int y = rowHeight * (i / ColumnCount);
			
			DrawFrame(spriteBatch, new Rectangle(x, y, columnWidth, rowHeight),
				i == Index ? skinTransparentBluePanel : skinTransparentBrownPanel);
			
			Rectangle textRect = new Rectangle(x + textMargin, y, columnWidth - textMargin, rowHeight);
			
			DrawText(spriteBatch, font, categories[i], textRect, textColor, textBorderColor, 0.1f);
		}
		
		protected override int ItemCount()
		{
			return categories.Count;
		}
	}
}

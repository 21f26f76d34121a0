/*
 * Shows recruitable characters a page at a time in a grid, with LB and RB cycling pages and
 * Refresh rebuilding the visible slice. Refresh disables recruits who are neither in the party nor
 * selected when their class is unavailable, when they cost more than the gold left after the
 * selected recruits, or when the party plus selections already total eight. The selectedCharacters
 * list is held by reference from the caller, so enabled states reflect its changes only after
 * Refresh runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	class WindowRecruitSelect : WindowSelectable
	{
		private const int maxRows = 6;
		
		List<Character> allRecruits;
		List<Character> recruits;
		List<Character> selectedCharacters;
		int page;
		int numPages;
		
		Texture2D[] rank;
		Party party;
		Texture2D selected;
		Texture2D selectedW;
		Texture2D fullGame;
		
		public Character Recruit
		{
			// Index must be a valid position on the current page, since no range check is made
			// here.
			get { return recruits[Index]; }
		}
		
		public WindowRecruitSelect(Game game, int x, int y, List<Character> allRecruits, Party party, List<Character> selectedCharacters)
			: base(game, x, y, 448, 432, 224, 72, 2, maxRows, 0)
		{
			this.allRecruits = allRecruits;
			this.party = party;
			this.selectedCharacters = selectedCharacters;
			recruits = new List<Character>();
			
			indicatorSize = 0;
			HideCursor();
			
			// Integer division rounds up the page count: with 12 items per page, 13 recruits give
			// 1 + 12/12 = 2 pages, 12 give 1 + 11/12 = 1, and 0 give 1 + (-1)/12 = 1.
			numPages = 1 + (allRecruits.Count - 1) / (maxRows * columns);
			page = 0;
			
			// Fills recruits from page 0 and applies the disable rules before the first draw.
			Refresh();
		}
		
		protected override void LoadContent()
		{
			base.LoadContent();
			
			// DrawItemOnContents indexes this array by recruit.rank, so that value must be 0 to 3.
			rank = new Texture2D[4];
			rank[0] = Game.Content.Load<Texture2D>("Resources/Pictures/star_1");
			rank[1] = Game.Content.Load<Texture2D>("Resources/Pictures/star_2");
			rank[2] = Game.Content.Load<Texture2D>("Resources/Pictures/star_3");
			rank[3] = Game.Content.Load<Texture2D>("Resources/Pictures/star_4");
			
			selected = Game.Content.Load<Texture2D>("Resources/Pictures/selected recruit");
			selectedW = Game.Content.Load<Texture2D>("Resources/Pictures/selected recruit white");
			fullGame = Game.Content.Load<Texture2D>("Resources/Pictures/full game");
		}
		
		protected override void UpdateInput()
		{
			if (Active && !DisabledInput)
			{
				// Page turns are checked first, so on a frame that turns a page the base selection
				// input does not run.
				if (Input.Repeat(Command.LB, playerIndex)) { PrevPage(); }
				else
				if (Input.Repeat(Command.RB, playerIndex)) { NextPage(); }
				else base.UpdateInput();
			}
		}
		
		public void PrevPage()
		{
			// Adding numPages before subtracting keeps the value non-negative, so with 3 pages
			// page 0 wraps to (0 + 3 - 1) % 3 = 2.
			page = (page + numPages - 1) % numPages;
			Refresh();
		}
		
		public void NextPage()
		{
			page = (page + 1) % numPages;
			Refresh();
		}
		
		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			// Items are laid out row by row: with 2 columns, item 5 sits in column 1, row 2.
			int x = columnWidth * (i % ColumnCount);
			int y = rowHeight * (i / ColumnCount);
			
			DrawFrame(spriteBatch, new Rectangle(x, y, columnWidth, rowHeight),
				i == Index ? skinTransparentBluePanel : skinTransparentBrownPanel);
			
			Character recruit = recruits[i];
			Rectangle recruitMugshotRect = new Rectangle(x + 2, y + 2, 96, 44);
			Rectangle recruitRankRect = new Rectangle(x + 2, y + 48, 96, 24);
			Rectangle recruitNameRect = new Rectangle(x + 100, y + 2, 120, 24);
			Rectangle recruitClassRect = new Rectangle(x + 100, y + 26, 120, 16);
			Rectangle recruitLvRect = new Rectangle(x + 184, y + 26, 16, 16);
			Rectangle recruitLevelRect = new Rectangle(x + 200, y + 26, 20, 16);
			Rectangle recruitCostIconRect = new Rectangle(x + 196, y + 48, 24, 24);
			Rectangle recruitCostRect = new Rectangle(x + 100, y + 48, 96, 24);
			
			Rectangle fullGameRect = new Rectangle(x + 2, y + 2, 220, 68);
			
			Color tint = IsItemEnabled(i) ? Color.White : disabledColor128;
			
			spriteBatch.Draw(recruit.characterClass.mugshot, recruitMugshotRect,
				new Rectangle(0, 0, recruit.characterClass.mugshot.Width, recruit.characterClass.mugshot.Height),
				tint, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			
			// The party and selection overlays sit at layer depth 0.2, above the mugshot at 0.1,
			// and take the same dimming tint.
			if (party.HasCharacter(recruit))
			{
				spriteBatch.Draw(selectedW, recruitMugshotRect,
					new Rectangle(0, 0, selectedW.Width, selectedW.Height), tint, 0, Vector2.Zero, SpriteEffects.None, 0.2f);
			}
			if (selectedCharacters.Contains(recruit))
			{
				spriteBatch.Draw(selected, recruitMugshotRect,
					new Rectangle(0, 0, selected.Width, selected.Height), tint, 0, Vector2.Zero, SpriteEffects.None, 0.2f);
			}
			
			// The unavailable-class banner spans almost the whole cell and is drawn in white even
			// when the item is disabled.
			if (GameValues.unavailableClasses.Contains(recruits[i].characterClass.id))
			{
				spriteBatch.Draw(fullGame, fullGameRect, new Rectangle(0, 0, fullGame.Width, fullGame.Height), Color.White,
					0, Vector2.Zero, SpriteEffects.None, 0.2f);
			}
			
			spriteBatch.Draw(rank[recruit.rank], recruitRankRect,
				new Rectangle(0, 0, rank[0].Width, rank[0].Height),
				tint, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			
			tint = IsItemEnabled(i) ? Color.White : disabledColor128;
			
			DrawText(spriteBatch, font, recruit.name, recruitNameRect, tint, Window.textBorderColor, 0.1f);
			DrawText(spriteBatch, font, recruit.characterClass.name, recruitClassRect, tint, Window.textBorderColor, 0.1f);
			Color levelColor = IsItemEnabled(i) ? systemColor : new Color(240, 220, 200, 64);
			DrawText(spriteBatch, font, "Lv", recruitLvRect, levelColor, Window.textBorderColor, 0.1f);
			DrawText(spriteBatch, numbersFont, recruit.level.ToString(), recruitLevelRect, tint, Window.textBorderColor, 0.1f, TextAlign.Right);
			
			// The shared builder is cleared by setting its length to zero before the cost is
			// appended.
			sb.Length = 0;
			sb.AppendNumber(recruit.Cost);
			tint = IsItemEnabled(i) ? Color.White : disabledColor128;
			DrawText(spriteBatch, numbersFont, sb.ToString(), recruitCostRect, tint, Window.textBorderColor, 0.001f, TextAlign.Right);
			DrawText(spriteBatch, systemFont, GameValues.GP_NAME, recruitCostIconRect, IsItemEnabled(i) ? Color.Gold : disabledGold64, Window.textBorderColor, 0.001f, TextAlign.Right);
		}
		
		protected override int ItemCount()
		{
			return recruits.Count;
		}
		
		/// <summary>
		/// Rebuilds the visible slice for the current page, then re-applies the disable rules;
		/// base.Refresh enables every item again, so it runs before the DisableItem calls.
		/// </summary>
		public override void Refresh()
		{
			recruits.Clear();
			// On page 1 with 12 per page and 15 recruits, i runs from 12 up to Math.Min(24, 15) =
			// 15, giving three items.
			for (int i = page * maxRows * columns; i < Math.Min((page+1) * maxRows * columns, allRecruits.Count); ++i)
			{
				recruits.Add(allRecruits[i]);
			}
			
			base.Refresh();
			
			for (int i = 0; i < recruits.Count; ++i) // blacklist recruits that can't be afforded
			{
				// Party members and already selected recruits skip every check, so they always
				// stay enabled.
				if (!party.HasCharacter(recruits[i]) && !selectedCharacters.Contains(recruits[i]))
				{
					if (GameValues.unavailableClasses.Contains(recruits[i].characterClass.id))
					{
						DisableItem(i);
						continue;
					}
					// The cost is compared with the gold left after selected recruits: with 500
					// gold, 300 already selected and a 250 cost, 250 > 200 disables the item.
					if (recruits[i].Cost > party.gold - RecruitsCost())
					{
						DisableItem(i);
						continue;
					}
					if (party.characters.Count + selectedCharacters.Count == 8)
					{
						DisableItem(i);
						continue;
					}
				}
			}
			
			// The page is shown one-based, so page 0 of 3 reads "(1/3)".
			title = "SELECT RECRUITS (" + (1 + page) + "/" + numPages + ")";
		}
		
		private int RecruitsCost()
		{
			// Sums the costs of the selected recruits, or returns 0 when none are selected.
			int tally = 0;
			foreach (Character recruit in selectedCharacters)
			{
				tally += recruit.Cost;
			}
			return tally;
		}
	}
}

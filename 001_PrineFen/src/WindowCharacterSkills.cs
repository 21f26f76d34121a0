/*
 * Lists one character's skills, one row each with icon, name, MP cost and the MP label. Assigning
 * a different character makes Refresh rebuild the list from SkillIds(0) through the game database.
 * Refresh then sets rows to the new count and makes a new render target. Skill returns the
 * highlighted entry, or null.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// Ventana interior a WindowCharacterCard que muestra las
	/// habilidades KHO con las que un personaje cuente.</summary>
	class WindowCharacterSkills : WindowSelectable
	{
		private Character character;

		private List<SkillData> skills;

		public Character Character
		{
			set
			{
				// A reference check, so assigning the same character again does not rebuild the
				// list.
				if (character != value)
				{
					character = value;
					Refresh();
				}
			}
		}

		/// <summary>
		/// The highlighted skill, or null when the character has none.
		/// </summary>
		public SkillData Skill
		{
			// The bounds check covers an empty list and a negative Index alike.
			get { return Index >= 0 && Index < skills.Count ? skills[Index] : null; }
		}

		public WindowCharacterSkills(Game game, int x, int y)
			: base(game, x, y, 12 + 11*TILE, 254,
			  12 + 11*TILE, 24, 1, 10, 14)
		{
			skills = new List<SkillData>();

			// With no indicator strip, rows start at the left edge. The 12-pixel offsets in
			// DrawItemOnContents supply the margin.
			indicatorSize = 0;
			HideSelectionWhenNotActive();
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int itemIndex)
		{
			int col = itemIndex % columns;
			int colx = col * columnWidth;

			int row = itemIndex / columns;
			int coly = row * rowHeight;

			SkillData s = skills[itemIndex];

			Rectangle iconRect = new Rectangle(colx + 12, coly, 24, 24);
			Rectangle nameRect = new Rectangle(colx + 12 + 26, coly, 150, 24);
			// The cost is right-aligned in a 48-pixel box, and the MP label sits 2 pixels after
			// it.
			Rectangle mpCostRect = new Rectangle(colx + 12 + 26 + 150 + 2, coly, 48, 24);
			Rectangle mpRect = new Rectangle(colx + 12 + 26 + 150 + 2 + 48 + 2, coly, 24, 24);

			spriteBatch.Draw(s.icon, iconRect, s.icon.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, ICON_LAYER);
			DrawText(spriteBatch, font, s.name, nameRect, textColor, textBorderColor, TEXT_LAYER);
			sb.Length = 0;
			sb.AppendNumber(s.mpCost);
			DrawText(spriteBatch, numbersFont, sb.ToString(), mpCostRect, textColor, textBorderColor, TEXT_LAYER, TextAlign.Right);
			DrawText(spriteBatch, font, GameValues.MP_NAME, mpRect, Color.DeepSkyBlue, textBorderColor, TEXT_LAYER, TextAlign.Right);
		}

		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
			base.DrawOnHeaderContents(spriteBatch);
			
			Rectangle titleRect = new Rectangle(0,0,120, 14);
			DrawText(spriteBatch, systemFont, "Skills", titleRect, systemColor, textBorderColor, TEXT_LAYER);
		}

		protected override int ItemCount()
		{
			return skills.Count;
		}

		public override void Refresh()
		{
			skills.Clear();
			if(character != null)
			{
				List<int> ids = character.SkillIds(0);
				for (int i = 0; i < ids.Count; ++i)
				{
					skills.Add(((Hartacon)Game).db.SkillData(ids[i]));
				}
			}
			// rows is updated before NewRenderTarget and base.Refresh, so both work with the new
			// skill count.
			rows = skills.Count;
			NewRenderTarget();
			base.Refresh();
		}
	}
}

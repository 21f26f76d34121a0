/*
 * Lists the shop skills of one category at a time; left and right input page through the
 * categories. Each row shows the skill icon and name, then either its UP cost or "Acquired".
 * Skills the set character cannot buy with the campaign's gup are dimmed. Refresh reloads the list
 * from ShopSkillData(category) and writes the category name into the title. Page changes first
 * resize rows and make a new render target.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// Ventana que despliega las habilidades KHO que un personaje
	/// pueda comprar.</summary>
	class WindowSkillsShop : WindowSelectable
	{
		private List<SkillData> skillDataList;

		// Paginación de categorias
		private int page;
		private int numPages;

		// Campaña actual
		private Campaign campaign;

		// Personaje cuyo shop vamos a mostrar.
		private Character character;

		// Categoria de las habilidades que se muestran
		private SkillCategory category;

		/// <summary>
		/// Refreshes on every assignment, even when the same character is set again.
		/// </summary>
		public Character Character { set { character = value; Refresh(); } }

		/// <summary>
		/// Regresa la habilidad actualmente seleccionada.</summary>
		public SkillData Skill
		{
			get
			{
				// Returns null only for a negative Index; otherwise it indexes the current
				// category's list.
				if (Index < 0)
					return null;

				return skillDataList[Index];
			}
		}

		/// <summary>
		/// Regresa el GUP actual de la campaña en curso, o devuelve 0 si
		/// no hay campaña.</summary>
		private int GUp
		{
			// Without a campaign the budget is 0, which CanBuySkill receives when a character is
			// set.
			get {
				if (campaign == null)
					return 0;

				return campaign.gup;
			}
		}

		private int textMargin = 4;

		/// <summary>
		/// rows starts at the size of the Active category, the category shown first.
		/// </summary>
		public WindowSkillsShop(Game game, int x, int y, Campaign campaign, Character character)
			: base(game, x, y, 264, StandarWindowHeight,
			  264, 32, 1, ((Hartacon)game).db.ShopSkillData(SkillCategory.Active).Count, 32)
		{
			this.character = character;
			this.campaign = campaign;

			category = SkillCategory.Active;
			// Page p maps to category value p+1, so paging cycles over values 1 to
			// numSkillCategories-1; enum value 0 is never reached.
			numPages = Utils.numSkillCategories - 1;
			page = 0;

			skillDataList = new List<SkillData>();

			Refresh();
		}

		/// Revisamos si hay input de izquierda y derecha, para
		/// paginar la categoria.
		protected override void UpdateInput()
		{
			if (Active && !DisabledInput)
			{
				// Left calls NextCategory, which steps the page backward. Right calls
				// PrevCategory, which steps it forward.
				if (Input.Repeat(Command.Left, playerIndex))
					NextCategory();
				else if (Input.Repeat(Command.Right, playerIndex))
					PrevCategory();
				else
					base.UpdateInput();
			}
		}

		public void PrevCategory()
		{
			// Wraps forward. With numPages 3, page 2 goes to page 0.
			page = (page+1) % numPages;
			category = (SkillCategory)(page+1);
			// rows must match the new category before NewRenderTarget so the target fits the new
			// row count.
			rows = ((Hartacon)Game).db.ShopSkillData(category).Count;
			NewRenderTarget();
			Refresh();
		}

		public void NextCategory()
		{
			// Adding numPages before subtracting keeps the operand non-negative. With numPages 3,
			// page 0 goes to page 2.
			page = (page + numPages - 1) % numPages;
			category = (SkillCategory)(page+1);
			rows = ((Hartacon)Game).db.ShopSkillData(category).Count;
			NewRenderTarget();
			Refresh();
		}

		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
			Rectangle headerRect = new Rectangle(64 + textMargin, 10, 114, 20);
			Rectangle costRect = new Rectangle(184, 10, 80, 20);

			DrawText(spriteBatch, systemFont, "Name", headerRect, systemColor, systemBorderColor, 0.1f);
			DrawText(spriteBatch, systemFont, "Cost", costRect, systemColor, systemBorderColor, 0.1f, TextAlign.Right);
			DrawHLine(spriteBatch, headerHeight - 3);
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			int colx = (i%columns) * columnWidth;
			int coly = (i/columns) * rowHeight;

			SkillData  skillData = skillDataList[i];

			Rectangle iconRect  = new Rectangle(colx+32, coly, 32, rowHeight);
			Rectangle nameRect  = new Rectangle(colx + 64 + textMargin, coly + 4, 114, 24);
			Rectangle skpRect   = new Rectangle(colx+184, coly+4, 54, 24);
			Rectangle actionRect= new Rectangle(colx+184, coly+4,80,24);
			Rectangle upRect    = new Rectangle(colx+240, coly+4, 24, 24);

			// With no character, every skill counts as buyable. An owned skill stays white even
			// when canBuy is false.
			bool canBuy = character == null || character.CanBuySkill(skillData, GUp);
			Color drawColor = (canBuy || character.HasSkill(skillData)) ? Color.White : disabledColor;

			Rectangle a = new Rectangle(0,0,skillData.icon.Width, skillData.icon.Height);

			spriteBatch.Draw(skillData.icon, iconRect, a, drawColor, 0.0f, Vector2.Zero, SpriteEffects.None, Window.ICON_LAYER);
			DrawText(spriteBatch, font, skillData.name, nameRect, drawColor, textBorderColor, Window.TEXT_LAYER);

			// With no character the row shows only the plain cost. Otherwise it shows "Acquired"
			// or a cost dimmed by canBuy.
			if (character == null)
			{
				DrawText(spriteBatch, numbersFont, skillData.upCost.ToString(), skpRect, Color.White, textBorderColor, Window.TEXT_LAYER, TextAlign.Right);
				DrawText(spriteBatch, font, "UP", upRect, Color.Khaki, textBorderColor, Window.TEXT_LAYER);
			}
			else
			{
				if (character.HasSkill(skillData))
				{
					DrawText(spriteBatch, font, "Acquired", actionRect, Color.Tomato, textBorderColor, Window.TEXT_LAYER, TextAlign.Right);
				}
				else
				{
					Color color = canBuy ? Color.White : disabledColor;
					sb.Length = 0;
					sb.AppendNumber(skillData.upCost);
					DrawText(spriteBatch, numbersFont, sb.ToString(), skpRect, color, textBorderColor, Window.TEXT_LAYER, TextAlign.Right);
					Color upColor = canBuy ? Color.Khaki : disabledColor;
					DrawText(spriteBatch, font, "UP", upRect, upColor, textBorderColor, Window.TEXT_LAYER);
				}
			}
		}

		protected override int ItemCount()
		{
			return skillDataList.Count;
		}

		public override void Refresh()
		{
			skillDataList.Clear();
			skillDataList.AddRange(((Hartacon)Game).db.ShopSkillData(category));
			sb.Length = 0;
			sb.Append("<< ");
			// Appends the enum name, giving a title such as "<< Active>> ".
			sb.Append(category);
			sb.Append(">> ");
			title = sb.ToString();
			base.Refresh();
		}
	}
}

/*
 * Asks the player to confirm an equipment purchase. The header shows current funds and the item
 * price. Below are two options: "Buy", and "Buy and equip to" the given character. The second
 * option is disabled when there is no character, or when a temporary Weapon or Protection built
 * from the item data cannot be equipped by that character.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	class WindowConfimBuy : WindowSelectable
	{
		private EquipmentItemData equipmentObjectData;
		private Character character;
		private int gold;

		private int textMargin = 4;

		public WindowConfimBuy(Game game, int x, int y, EquipmentItemData equipmentObjectData, Character character, int gold) : base(game, x, y, 240, 100, 240, 24, 1, 2, 52)
		{
			this.equipmentObjectData = equipmentObjectData;
			this.character = character;
			this.gold = gold;

			if (equipmentObjectData.type == EquipmentType.Weapon)
			{
				Weapon weapon = new Weapon((WeaponData)equipmentObjectData, Game);
				if (character == null || !character.CanEquip(weapon))
				{
					DisableItem(1);
				}
			}
			else
			{
				Protection protection = new Protection((ProtectionData)equipmentObjectData, Game);
				if (character == null || !character.CanEquip(protection))
				{
					DisableItem(1);
				}
			}

			Z += 10000;
		}

		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
			// Each header row splits the 240 px width into a 60 px label, a 156 px number and a 24
			// px currency name; the dividing line sits at y 48, under both rows.
			Rectangle textRectangle = new Rectangle(0, 0, 60, 24);
			Rectangle numberRectangle = new Rectangle(60, 0, 156, 24);
			Rectangle GPRectangle = new Rectangle(216, 0, 24, 24);

			Rectangle priceTextRectangle = new Rectangle(0, 24, 60, 24);
			Rectangle priceNumberRectangle = new Rectangle(60, 24, 156, 24);
			Rectangle priceGPRectangle = new Rectangle(216, 24, 24, 24);

			DrawText(spriteBatch, systemFont, "Funds", textRectangle, systemColor, systemBorderColor, 0.1f);
			// The shared StringBuilder is emptied before each number so the two values don't run
			// together.
			sb.Length = 0;
			sb.AppendNumber(gold);
			DrawText(spriteBatch, numbersFont, sb.ToString(), numberRectangle, textColor, textBorderColor, 0.1f, TextAlign.Right);
			DrawText(spriteBatch, systemFont, GameValues.GP_NAME, GPRectangle, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);

			DrawText(spriteBatch, systemFont, "Cost", priceTextRectangle, systemColor, systemBorderColor, 0.1f);
			sb.Length = 0;
			sb.AppendNumber(equipmentObjectData.price);
			DrawText(spriteBatch, numbersFont, sb.ToString(), priceNumberRectangle, textColor, textBorderColor, 0.1f, TextAlign.Right);
			DrawText(spriteBatch, systemFont, GameValues.GP_NAME, priceGPRectangle, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);

			DrawHLine(spriteBatch, 48);
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			int x = i % columns * columnWidth;
			// With one column, item i sits at y = 24·i.
			int y = i / columns * rowHeight;

			string text;
			if (i == 0)
			{
				text = "Buy";
			}
			else
			{
				// A null character yields the text with an empty name; that item is already
				// disabled by the constructor.
				text = "Buy and equip to " + (character != null ? character.name : "");
			}

			Rectangle headerRectangle = new Rectangle(x + indicatorSize + textMargin, y, columnWidth - indicatorSize - textMargin - cursorLeftMargin, rowHeight - cursorBottomMargin);

			Color color = IsItemEnabled(i) ? textColor : disabledColor;

			DrawText(spriteBatch, font, text, headerRectangle, color, textBorderColor, 0.1f);
		}

		protected override int ItemCount()
		{
			return 2;
		}
	}
}

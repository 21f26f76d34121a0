/*
 * Shows a small confirmation menu with two choices, Equip at index 0 and Switch at index 1.
 * RefreshData stores the item, accessory slot and two characters for the pending change and
 * disables Switch when there is no second character, so it is called before the window is shown
 * for each request.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowConfirmEquip : WindowSelectable
    {
        private Character character1, character2;
        private int accessorySlot;
        private EquipmentItem equipmentObject;
        private int textMargin = 4;

        public WindowConfirmEquip(Game game, int x, int y)
            : base(game, x, y, 240, 96, 240, 24, 1, 2, 48)
        {
            this.Z += 10000;
        }

        public void RefreshData(EquipmentItem equipmentObject, int accessorySlot, Character character1, Character character2)
        {
            this.equipmentObject = equipmentObject;
            this.accessorySlot = accessorySlot;
            this.character1 = character1;
            this.character2 = character2;
            // Switch needs a second character; enabling it again here undoes a disable left over
            // from an earlier call.
            if (character2 == null)
            {
                this.DisableItem(1);
            }
            else
            {
                this.EnableItem(1);
            }
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            Rectangle rect = new Rectangle(this.textMargin, 0, this.innerWidth - this.textMargin, 24);
            DrawText(spriteBatch, this.systemFont, "Confirm", rect, this.systemColor, this.systemBorderColor, 0.1f);

            DrawHLine(spriteBatch, 27);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int columnX = (i % this.columns) * this.columnWidth;
            int rowY = (i / this.columns) * this.rowHeight;

            string text;
            if (i == 0)
            {
                text = "Equip";
            }
            else
            {
                text = "Switch";
            }

            // A disabled Switch is still drawn, only in disabledColor128 instead of textColor.
            Color color = IsItemEnabled(i) ? textColor : disabledColor128;
            // Text starts after the selection indicator and the margin, inside the item's cell.
            Rectangle rect = new Rectangle(columnX + indicatorSize + textMargin, rowY, columnWidth - indicatorSize - textMargin, rowHeight);
            DrawText(spriteBatch, this.font, text, rect, color, textBorderColor, 0.1f);
        }

        /// <summary>
        /// Fixed at two to match the labels chosen in DrawItemOnContents.
        /// </summary>
        protected override int ItemCount()
        {
            return 2;
        }
    }
}

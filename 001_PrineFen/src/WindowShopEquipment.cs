using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// The shop's buy list: the weapons of one category or the protections of one type that the
    /// shop's level offers, with their price. Items the current character cannot equip are drawn
    /// dimmed. The sell list is WindowShopInventory.
    /// </summary>
    class WindowShopEquipment : WindowSelectable
    {
        private EquipmentType equipmentType;
        private WeaponCategory weaponCategory;
        private Party party;
        private int shopLevel;
        private Character character;
        private List<EquipmentItemData> items = new List<EquipmentItemData>();

        private WindowEquipmentInfo infoWindow;

        private int textMargin = 4;

        /// <summary>
        /// Null when the list is empty.
        /// </summary>
        public EquipmentItemData EquipmentData { get { return Index >= 0 && Index < items.Count ? items[Index] : null; } }

        public Character CurrentCharacter { set { character = value; ReDraw(); } }

        public WindowShopEquipment(Game game, int x, int y, EquipmentType equipmentType, WeaponCategory weaponCategory, Party party, int shopLevel,
            WindowEquipmentInfo infoWindow)
            : base(game, x, y, 360, 408, 360, 32, 1, 1, 24)
        {
            this.equipmentType = equipmentType;
            this.weaponCategory = weaponCategory;
            this.party = party;
            this.shopLevel = shopLevel;
            this.infoWindow = infoWindow;
            title = "SHOP";
            RefreshData(weaponCategory, equipmentType);
        }

        /// <summary>
        /// Shows another weapon category or protection type, from the first item.
        /// </summary>
        public void RefreshData(WeaponCategory weaponCategory, EquipmentType equipmentType)
        {
            this.weaponCategory = weaponCategory;
            this.equipmentType = equipmentType;
            items.Clear();
            if (equipmentType == EquipmentType.Weapon)
                items.AddRange(((Hartacon)Game).db.ShopWeaponData(weaponCategory, shopLevel));
            else
                items.AddRange(((Hartacon)Game).db.ShopProtectionData(equipmentType, shopLevel));
            rows = items.Count;
            Index = 0;
            NewRenderTarget();
            Refresh();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // As in WindowShopInventory, the info panel follows the cursor while the list is active.
            if (Active && infoWindow != null)
                infoWindow.EquipmentData = EquipmentData;
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            DrawText(spriteBatch, systemFont, "Name", new Rectangle(64 + textMargin, 2, 128, 20), systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, systemFont, "Price", new Rectangle(218, 2, 82, 20), systemColor, systemBorderColor, 0.1f, TextAlign.Right);
            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            EquipmentItemData data = items[i];
            int x = (i % columns) * columnWidth;
            int y = (i / columns) * rowHeight;
            // Dimmed when the character cannot wear it or the party cannot pay for it.
            bool available = (character == null || character.CanEquip(data)) && data.price <= party.gold;
            Color color = available ? textColor : disabledColor;
            spriteBatch.Draw(data.icon, new Rectangle(x + 32, y, 32, rowHeight), data.icon.Bounds, available ? Color.White : disabledColor, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, data.name, new Rectangle(x + 64 + textMargin, y + 4, 148, 24), color, textBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(data.price);
            DrawText(spriteBatch, numbersFont, sb.ToString(), new Rectangle(x + 218, y + 4, 60, 24), color, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, font, GameValues.GP_NAME, new Rectangle(x + 280, y + 4, 20, 24), Color.Gold, textBorderColor, 0.1f, TextAlign.Right);
        }

        protected override int ItemCount()
        {
            return items.Count;
        }
    }
}

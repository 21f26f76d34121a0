/*
 * Lists the party's equipment of one kind, either weapons of a chosen category or protections of a
 * chosen type, as rows showing an icon, name, sell price and wearer. Every member re-queries
 * party.AllWeapons or party.AllProtections with the current type and category, so the drawn rows,
 * the selected item and the count come from the same list. Changing the type or category, or
 * calling RefreshData after the party's items change, resets the row count, rebuilds the render
 * target and redraws. While active, each Update pushes the selected item's database record to the
 * attached info window.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// One column of 360x32 rows; the selected row is what EquipmentObject and EquipmentData
    /// report.
    /// </summary>
    class WindowShopInventory : WindowSelectable
    {
        /// <summary>
        /// Weapon selects the weapon list filtered by weaponCategory; any other value selects
        /// protections of that type, and weaponCategory then has no effect on the list.
        /// </summary>
        private EquipmentType equipmentType;
        private WeaponCategory weaponCategory;
        private Party party;

        /// <summary>
        /// May be null, in which case Update pushes nothing.
        /// </summary>
        private WindowEquipmentInfo infoWindow;

        /// <summary>
        /// Gets the selected equipment item in the window.
        /// </summary>
        public EquipmentItem EquipmentObject
        {
            get
            {
                if (equipmentType == EquipmentType.Weapon)
                {
                    if (party.AllWeapons(weaponCategory).Count > 0)
                        return party.AllWeapons(weaponCategory)[Index];
                }
                else
                {
                    if (party.AllProtections(equipmentType).Count > 0)
                        return party.AllProtections(equipmentType)[Index];
                }

                // Reached only when the current list is empty.
                return null;
            }
        }

        /// <summary>
        /// Gets the selected equipment item in the window.
        /// </summary>
        public EquipmentItemData EquipmentData
        {
            get
            {
                if (equipmentType == EquipmentType.Weapon)
                {
                    // Resolves the selected party item to its database record by id, through
                    // WeaponData or ProtectionData; returns null for an empty list.
                    if (party.AllWeapons(weaponCategory).Count > 0)
                        return ((Hartacon)Game).db.WeaponData(party.AllWeapons(weaponCategory)[Index].id);
                    else
                        return null;
                }
                else
                {
                    if (party.AllProtections(equipmentType).Count > 0)
                        return ((Hartacon)Game).db.ProtectionData(party.AllProtections(equipmentType)[Index].id);
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the EquipmentType.
        /// </summary>
        public EquipmentType EquipmentType
        {
            get
            {
                return equipmentType;
            }
            set
            {
                // Assigning the current value does nothing, so the selection is kept.
                if (equipmentType != value)
                {
                    equipmentType = value;
                    // The new count is stored in rows before the render target is rebuilt and the
                    // contents redrawn. The cursor returns to the first row, because the old index
                    // belonged to a different list.
                    rows = ItemCount();
                    Index = 0;
                    NewRenderTarget();
                    Refresh();
                }
            }
        }

        public WeaponCategory WeaponCategory
        {
            get
            {
                return weaponCategory;
            }
            set
            {
                if (weaponCategory != value)
                {
                    // Same reset as the EquipmentType setter; it runs on any category change, even
                    // while a protection type is shown.
                    weaponCategory = value;
                    rows = ItemCount();
                    Index = 0;
                    NewRenderTarget();
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Creates a new WindowShopInventory object in the given position with the default size.
        /// </summary>
        /// <param name="x">X position in game space.</param>
        /// <param name="y">Y position in game space.</param>
        public WindowShopInventory(Game game, int x, int y, EquipmentType equipmentType, WeaponCategory weaponCategory, Party party,
            WindowEquipmentInfo infoWindow)
            : base(game, x, y, 360, 408, 360, 32, 1,
            equipmentType == EquipmentType.Weapon ? party.AllWeapons(weaponCategory).Count : party.AllProtections(equipmentType).Count, 24)
        {
            this.infoWindow = infoWindow;
            this.equipmentType = equipmentType;
            this.weaponCategory = weaponCategory;
            this.party = party;
            title = "INVENTORY";
        }

        #region Graphics

        /// <summary>
        /// Left padding for the name column, shared by the header label and each row so that they
        /// line up.
        /// </summary>
        private int textMargin = 4;

        /// <summary>
        /// Draws the header contents.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to use.</param>
        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            Rectangle position = new Rectangle(64 + textMargin, 2, 128, 20);
            DrawText(spriteBatch, systemFont, "Name", position, systemColor, systemBorderColor, 0.1f);
            // Header labels line up with the row rectangles. Value is right-aligned in 218 to 300,
            // spanning the price (218 to 278) and the currency name (280 to 300). Equip. is
            // right-aligned in 304 to 356, over the wearer's face (304 to 328) and short name (330
            // to 356).
            position = new Rectangle(218, 2, 82, 20);
            DrawText(spriteBatch, systemFont, "Value", position, systemColor, systemBorderColor, 0.1f, TextAlign.Right);
            position = new Rectangle(304, 2, 52, 20);
            DrawText(spriteBatch, systemFont, "Equip.", position, systemColor, systemBorderColor, 0.1f, TextAlign.Right);
            DrawHLine(spriteBatch, headerHeight - 3);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Runs every frame while active, so the info window follows the cursor without a
            // selection event; it receives null when the list is empty.
            if (Active && infoWindow != null)
            {
                infoWindow.EquipmentData = EquipmentData;
            }
        }

        /// <summary>
        /// Draws one item with the given index.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to use.</param>
        /// <param name="i">Zero-based item index.</param>
        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            EquipmentItem equipmentObject;
            if (equipmentType == EquipmentType.Weapon)
                equipmentObject = party.AllWeapons(weaponCategory)[i];
            else
                equipmentObject = party.AllProtections(equipmentType)[i];

            int x = (i % columns) * columnWidth;
            int y = (i / columns) * rowHeight;
            // The icon occupies x+32 to x+64, leaving the row's first 32 pixels blank; the name
            // starts at 64 plus textMargin.
            Rectangle imgRect = new Rectangle(x + 32, y, 32, rowHeight);
            Rectangle nameRect = new Rectangle(x + 64 + textMargin, y + 4, 148, 24);
            Rectangle priceRect = new Rectangle(x + 218, y + 4, 60, 24);
            Rectangle goldRect = new Rectangle(x + 280, y + 4, 20, 24);
            Rectangle charRect = new Rectangle(x + 304, y + 4, 24, 24);
            Rectangle charName = new Rectangle(x + 330, y, 26, 32);
            spriteBatch.Draw(equipmentObject.Icon, imgRect, equipmentObject.Icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, equipmentObject.Name(), nameRect, textColor, textBorderColor, 0.1f);
            sb.Length = 0;
            // Shows the resale value, the price times GameValues.SELL_RATE truncated by the int
            // cast; a rate of 0.5 on a price of 75 would show 37.
            sb.AppendNumber((int)(GameValues.SELL_RATE * equipmentObject.Price()));
            DrawText(spriteBatch, numbersFont, sb.ToString(), priceRect, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, font, GameValues.GP_NAME, goldRect, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);
            // A null result means no party member wears this item, so the Equip. column stays
            // blank.
            Character character = party.WhichCharacterEquips(equipmentObject);
            if (character != null)
            {
                spriteBatch.Draw(character.Face, charRect, character.Face.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                // Abbreviates the wearer's name to its first three characters plus a dot;
                // shorter names are shown whole.
                DrawText(spriteBatch, font, character.name.Substring(0, Math.Min(3, character.name.Length)) + ".", charName, textColor, textBorderColor, 0.1f);
            }
        }

        protected override int ItemCount()
        {
            // Row count for the current type and category, stored into rows by the setters and by
            // RefreshData.
            if (equipmentType == EquipmentType.Weapon)
                return party.AllWeapons(weaponCategory).Count;
            else
                return party.AllProtections(equipmentType).Count;
        }

        /// <summary>
        /// For when the party's items change without a type or category change: it rebuilds like
        /// the setters but leaves Index unchanged.
        /// </summary>
        public void RefreshData()
        {
            rows = ItemCount();
            NewRenderTarget();
            Refresh();
        }
        #endregion
    }
}

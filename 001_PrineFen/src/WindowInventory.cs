/*
 * Lists the party's weapons of one category, or its protections of one equipment type, as rows
 * followed by a final "<Remove>" row, and reports the selected item. The last row maps to a
 * bare-hands weapon or a no-protection item, both built from the database entries with id 0.
 * Changing the type or category, or calling RefreshData, recomputes the row count and rebuilds the
 * render target before redrawing. Drawing, counting and selection all read the same party list, so
 * row i is item i.
 */
using System;
using System.Linq;

using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    class WindowInventory : WindowSelectable
    {
        private EquipmentType equipmentType;
        private WeaponCategory weaponCategory;
        private Party party;
        private Character currentCharacter;
        private Protection noProtection;
        private Weapon bareHands;

        /// <summary>
        /// Returns the placeholder for the last row and the party item at the selected index
        /// otherwise. With an empty list the only row is the last one, so the placeholder comes
        /// back.
        /// </summary>
        public EquipmentItem EquipmentObject
        {
            get {
                if (equipmentType == EquipmentType.Weapon)
                {
                    if (this.Index == ItemCount() - 1)
                        return bareHands;
                    if (party.AllWeapons(weaponCategory).Count > 0)
                        return party.AllWeapons(weaponCategory)[this.Index];
                }
                else
                {
                    if (this.Index == ItemCount() - 1)
                        return noProtection;
                    if (party.AllProtections(equipmentType).Count > 0)
                        return party.AllProtections(equipmentType)[this.Index];
                }
                return null;
            }
        }

        public EquipmentType EquipmentType {
            get { return equipmentType; }
            // A real change resets the selection to the first row, because the old index may not
            // exist in the new list; the render target is rebuilt because the row count can
            // differ.
            set { if (equipmentType != value)
                {
                    equipmentType = value;
                    rows = ItemCount();
                    Index = 0;
                    NewRenderTarget();
                    Refresh();
                } }
        }
        public WeaponCategory WeaponCategory
        {
            get { return weaponCategory; }
            set
            {
                if (weaponCategory != value)
                {
                    weaponCategory = value;
                    rows = ItemCount();
                    Index = 0;
                    NewRenderTarget();
                    Refresh();
                }
            }
        }
        /// <summary>
        /// Setting this restyles the rows for that character; null draws every item as selectable.
        /// </summary>
        public Character CurrentCharacter { set { currentCharacter = value; Refresh(); } }

        int textMargin = 4;

        /// <summary>
        /// The row count is worked out in the base call the same way ItemCount does it, because the
        /// fields aren't set yet when the base constructor runs.
        /// </summary>
        public WindowInventory(Game game, int x, int y, EquipmentType equipmentType, WeaponCategory weaponCategory, Party party)
            : base(game, x, y, 480, 152, 480, 32, 1, 
            1 + (equipmentType == EquipmentType.Weapon ? party.AllWeapons(weaponCategory).Count : party.AllProtections(equipmentType).Count), 24)
        {
            this.equipmentType = equipmentType;
            this.weaponCategory = weaponCategory;
            this.party = party;
            currentCharacter = null;
            noProtection = new Protection(((Hartacon)Game).db.ProtectionData(0), Game);
            bareHands = new Weapon(((Hartacon)Game).db.WeaponData(0), Game);
            title = "INVENTORY";
        }

        /// <summary>
        /// The header columns line up with the name and owner columns drawn in each row.
        /// </summary>
        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            Rectangle whereDraw = new Rectangle(64 + textMargin, 0, 264, 20);
            DrawText(spriteBatch, systemFont, "Name", whereDraw, systemColor, systemBorderColor, 0.1f);
            whereDraw = new Rectangle(352 + textMargin, 0, 120, 20);
            DrawText(spriteBatch, systemFont, "Equipped", whereDraw, systemColor, systemBorderColor, 0.1f);
            DrawHLine(spriteBatch, headerHeight-3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Works out the cell position from the item index, filling columns first, then rows.
            int posX = (i % columns) * columnWidth;
            int posY = (i / columns) * rowHeight;

            // The last row has no item behind it and shows only the remove label.
            if (i == ItemCount() - 1)
            {
                Rectangle whereDraw = new Rectangle(posX + 64 + textMargin, posY, 300, 32);
                DrawText(spriteBatch, font, "<Remove>", whereDraw, systemColor, systemBorderColor, 0.1f);
                return;
            }

            EquipmentItem eqItem;
            if (equipmentType == EquipmentType.Weapon)
                eqItem = party.AllWeapons(weaponCategory)[i];
            else
                eqItem = party.AllProtections(equipmentType)[i];
            Rectangle whereDrawIcon = new Rectangle(posX + 32, posY, 32, rowHeight);
            Rectangle whereDrawName = new Rectangle(posX + 64 + textMargin, posY, 284, rowHeight);
            Rectangle whereDrawOwner = new Rectangle(posX + 352 + textMargin, posY, 124, rowHeight);

            spriteBatch.Draw(eqItem.Icon, whereDrawIcon, eqItem.Icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            // Items are greyed out when the current character can't equip them or already has them
            // equipped.
            Color textColor = (currentCharacter == null || (currentCharacter.CanEquip(eqItem) && party.WhichCharacterEquips(eqItem) != currentCharacter)) ? Window.textColor : disabledColor;
            DrawText(spriteBatch, font, eqItem.Name(), whereDrawName, textColor, Window.textBorderColor, 0.1f);

            // The owner column stays empty for items nobody has equipped.
            Character characterEquipping = party.WhichCharacterEquips(eqItem);
            if (characterEquipping != null)
            {
                DrawText(spriteBatch, font, characterEquipping.name, whereDrawOwner, textColor, Window.textBorderColor, 0.1f);
            }
        }

        /// <summary>
        /// One more than the list length, to make room for the remove row.
        /// </summary>
        protected override int ItemCount()
        {
            if (equipmentType == EquipmentType.Weapon)
                return 1 + party.AllWeapons(weaponCategory).Count;
            else
                return 1 + party.AllProtections(equipmentType).Count;
        }

        /// <summary>
        /// Call after the party's items change, so the row count and render target match the new
        /// list; the selection index is left as it is.
        /// </summary>
        public void RefreshData()
        {
            rows = ItemCount();
            NewRenderTarget();
            Refresh();
        }
    }
}

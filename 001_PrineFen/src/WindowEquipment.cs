/*
 * Lists a character's equipment slots, one row each with slot name, item icon and item name, and
 * exposes the slot under the cursor through EquipmentSlot, EquipmentType and EquipmentObject.
 * Setting Character triggers Refresh, which copies the character's slots into the window's own
 * list before the base refresh runs, and ItemCount follows that list. The equipAvailability field
 * is set from outside and decides which marker is drawn by the cursor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowEquipment : WindowSelectable
    {
        private Character character;
        private List<EquipmentSlot> equipmentSlots;
        private Texture2D canEquip, cannotEquip;
        public EquipAvailability equipAvailability;

        /// <summary>
        /// These getters index the copied list with the current Index; with no character the list
        /// is empty and the List indexer throws.
        /// </summary>
        public EquipmentSlot EquipmentSlot
        {
            get { return equipmentSlots[this.Index]; }
        }

        public ValsaRel.EquipmentType EquipmentType
        {
            get { return equipmentSlots[this.Index].equipType; }
        }

        public EquipmentItem EquipmentObject
        {
            get { return equipmentSlots[this.Index].equippedObject; }
        }

        public Character Character
        {
            set
            {
                // Assigning the same character again does nothing, so changed equipment on that
                // character needs an explicit Refresh.
                if (this.character != value)
                {
                    this.character = value;
                    this.Refresh();
                }
            }
        }

        public WindowEquipment(Game game, int x, int y)
            : base(game, x, y, 12 + TILE * 11, 254, 12 + TILE * 11, 30, 1, 8, 14)
        {
            this.equipmentSlots = new List<EquipmentSlot>();
            // No indicator space is reserved; rows instead start after a cursorLeftMargin of 12.
            this.indicatorSize = 0;
            this.cursorLeftMargin = 12;
            this.HideSelectionWhenNotActive();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            this.canEquip = Game.Content.Load<Texture2D>("Resources/Pictures/arrow-refresh-icon");
            this.cannotEquip = Game.Content.Load<Texture2D>("Resources/Pictures/delete-icon");
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int columnX = (i % this.columns) * this.columnWidth;
            int rowY = (i / this.columns) * this.rowHeight;

            // Each row has three parts after the 12-pixel margin: slot name at +2, a 30-wide icon
            // at +74 and a 156-wide item name at +108.
            Rectangle rect = new Rectangle(columnX + 12 + 2, rowY + 2, 70, 18);
            Rectangle iconRect = new Rectangle(columnX + 12 + 74, rowY, 30, this.rowHeight);
            Rectangle rectAux = new Rectangle(columnX + 12 + 108, rowY, 156, this.rowHeight);
            Rectangle rectSrc;

            DrawText(spriteBatch, this.systemFont, this.equipmentSlots[i].slotName, rect, this.systemColor, this.systemBorderColor, 0.1f);
            // An empty slot shows only its name.
            if (this.equipmentSlots[i].equippedObject != null)
            {
                rectSrc = new Rectangle(0, 0, equipmentSlots[i].equippedObject.Icon.Width, equipmentSlots[i].equippedObject.Icon.Height);
                spriteBatch.Draw(this.equipmentSlots[i].equippedObject.Icon, iconRect, rectSrc, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                DrawText(spriteBatch, this.font, this.equipmentSlots[i].equippedObject.Name(), rectAux, Window.textColor, Window.textBorderColor, 0.1f);
            }

            // The marker is placed against the cursor rectangle rather than this row and follows
            // the window-wide equipAvailability; values other than CanEquip and CannotEquip draw
            // nothing.
            Rectangle iconRect2 = new Rectangle(cursor.X - indicatorSize, cursor.Y + (cursor.Height - indicatorSize) / 2, indicatorSize, indicatorSize);
            switch (this.equipAvailability)
            {
                case EquipAvailability.CanEquip:
                    spriteBatch.Draw(this.canEquip, iconRect2, new Rectangle(0, 0, this.canEquip.Width, this.canEquip.Height), Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    break;
                case EquipAvailability.CannotEquip:
                    spriteBatch.Draw(this.cannotEquip, iconRect2, new Rectangle(0, 0, this.cannotEquip.Width, this.cannotEquip.Height), Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    break;
            }
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);

            Rectangle rect = new Rectangle(0, 0, 120, 14);
            DrawText(spriteBatch, this.systemFont, "Equipment", rect, this.systemColor, Window.textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            return this.equipmentSlots.Count;
        }

        public override void Refresh()
        {
            // Slots are rebuilt first so ItemCount already reports the new count when base.Refresh
            // runs.
            this.RefreshEquipmentSlots();
            base.Refresh();
        }

        public void RefreshEquipmentSlots()
        {
            // Cleared first, so a null character leaves the window with no items.
            this.equipmentSlots.Clear();
            if (this.character != null)
            {
                for (int i = 0; i < this.character.equipmentSlots.Count; i++)
                {
                    // The window keeps its own entries holding the same equipped items, slot names
                    // and types; later changes to the character show here only after Refresh.
                    EquipmentSlot equipmentSlot = new EquipmentSlot();
                    equipmentSlot.equippedObject = this.character.equipmentSlots[i].equippedObject;
                    equipmentSlot.slotName = this.character.equipmentSlots[i].slotName;
                    equipmentSlot.equipType = this.character.equipmentSlots[i].equipType;
                    this.equipmentSlots.Add(equipmentSlot);
                }
            }
        }
    }
}

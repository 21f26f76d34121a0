/*
 * Shows a two-column grid of controller buttons, each cell holding the button's icon, its name and
 * the keyboard key bound to it. The static names list sets the item count, the icon load order and
 * the label text. Its indexes also address the caller-supplied keys list, so keys needs at least
 * that many entries. The phase field switches the window between moving the selection (Select) and
 * showing the key part of the current cell as the target (Set). In Set, base input handling is
 * skipped and the owner writes the new binding through Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;


namespace PrineFen
{
    class WindowKeys : WindowSelectable
    {
        public List<Keys> keys;
        public List<Texture2D> icons;
        public Texture2D headerPicture;
        /// <summary>
        /// There are seventeen names in a 2×9 grid, so one cell stays empty. Because the column
        /// comes from i % ColumnCount, each pair on a line sits side by side: Up in the left column
        /// and A in the right.
        /// </summary>
        private static List<string> names = new List<string>()
        {
            "Up", "A",
            "Right", "B",
            "Down", "X",
            "Left", "Y",
            "LT", "R-Up",
            "RT", "R-Left",
            "LB", "R-Down",
            "RB", "R-Right",
            "Start"
        };

        public WindowKeysPhase phase;
        /// <summary>
        /// Fraction of each cell's text area given to the button name; the key name gets the rest.
        /// </summary>
        public double split = 0.6;

        /// <summary>
        /// Replaces the binding at the current selection and redraws so the new key shows at once.
        /// </summary>
        public Keys Key { set { keys[Index] = value; ReDraw(); } }

        public WindowKeys(Game game, int x, int y, List<Keys> keys)
            : base(game, x, y, 640, 516, 320, 24, 2, 9,
                 300)
        {
            title = "KEY BINDINGS";
            this.keys = keys;
            HideSelectionWhenNotActive();
            HideIndicatorWhenNotActive();
            icons = new List<Texture2D>();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            headerPicture = Game.Content.Load<Texture2D>("Resources/Pictures/Key Descriptions");
            // Loading one icon per name in the same order keeps icons[i] matched with names[i].
            foreach (string name in names)
                icons.Add(Game.Content.Load<Texture2D>("Resources/Icons/Buttons/" + name));
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);

            Rectangle pictureRect = new Rectangle(0, 0, innerWidth, headerHeight);
            spriteBatch.Draw( headerPicture, pictureRect, headerPicture.Bounds, Color.White, 0,
                Vector2.Zero, SpriteEffects.None, z + 0.000002f);

            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Row-major placement: with two columns, item 5 lands in column 1, row 2.
            int xShift = columnWidth * (i % ColumnCount);
            int yShift = rowHeight * (i / ColumnCount);

            // The icon is a square whose side is the row height minus the cursor's bottom margin,
            // placed after the indicator space.
            Rectangle iconRectRelative = new Rectangle(indicatorSize + cursorLeftMargin, 0, rowHeight - cursorBottomMargin, rowHeight - cursorBottomMargin);
            Rectangle iconRect = new Rectangle(xShift + iconRectRelative.X, yShift + iconRectRelative.Y, iconRectRelative.Width, iconRectRelative.Height);
            spriteBatch.Draw(icons[i], iconRect, icons[i].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
            
            int padding = 4;
            // The text area starts 4 pixels right of the icon and fills the rest of the column.
            Rectangle tabTextRectRelative = new Rectangle(
                iconRectRelative.X + iconRectRelative.Width + padding, 0,
                columnWidth - iconRectRelative.X - iconRectRelative.Width - padding, rowHeight - cursorBottomMargin);
            // With a 200-pixel text area and split 0.6, the name gets the first 120 pixels and the
            // key the last 80.
            Rectangle tabTextRect = new Rectangle(xShift + tabTextRectRelative.X, yShift + tabTextRectRelative.Y,
                (int)(tabTextRectRelative.Width * split), tabTextRectRelative.Height);
            Rectangle keyTextRect = new Rectangle(xShift + tabTextRectRelative.X + (int)(tabTextRectRelative.Width * split), yShift + tabTextRectRelative.Y,
                (int)(tabTextRectRelative.Width * (1 - split)), tabTextRectRelative.Height);

            Color tc; // text color
            if (i == Index && Active)
                tc = selectedTextColor;
            else
                tc = textColor;

            DrawText( spriteBatch, font, names[i], tabTextRect, tc, textBorderColor, 0.1f);
            DrawText( spriteBatch, font, keys[i].ToString(), keyTextRect, tc, textBorderColor, 0.1f);
        }

        protected override void DrawCursorOnContents(SpriteBatch spriteBatch)
        {
            Rectangle temp = cursor;
            // In Set phase the cursor is narrowed to the key part so it highlights only the
            // binding. The original rectangle is restored afterwards so other drawing still sees
            // the full cell.
            if (phase == WindowKeysPhase.Set)
                cursor = new Rectangle(temp.X + (int)(split * temp.Width), temp.Y, (int)(temp.Width * (1 - split)), temp.Height);

            base.DrawCursorOnContents(spriteBatch);
            cursor = temp;
        }

        protected override void DrawIndicatorOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle temp = cursor;
            // Same narrowing as for the cursor, so the indicator points at the key part during
            // Set.
            if (phase == WindowKeysPhase.Set)
                cursor = new Rectangle(temp.X + (int)(split * temp.Width), temp.Y, (int)(temp.Width * (1 - split)), temp.Height);

            base.DrawIndicatorOnContents(spriteBatch, gameTime);
            cursor = temp;
        }

        protected override void UpdateInput()
        {
            // Only the Select phase passes input to the base, so navigation and confirmation stop
            // while a binding is being set.
            switch (phase)
            {
                case WindowKeysPhase.Select:
                    base.UpdateInput(); break;
            }
        }

        protected override int ItemCount()
        {
            return names.Count();
        }

    }
}

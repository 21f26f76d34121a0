/*
 * An options window that draws each row as an option's name on the left and its current value on
 * the right, split at the `split` fraction of the text width. In the Select phase the base class
 * handles navigation. In the Set phase Right and Left call Plus or Minus on the selected option
 * and refresh the window. During Set, the cursor and indicator are drawn narrowed to the value
 * column by swapping the cursor rectangle for the draw call and then restoring it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;

namespace PrineFen
{
    class WindowOptions : WindowCommand
    {
        private List<Option> options;
        /// <summary>
        /// Setting this refreshes the layout; the names drawn beside the values still come from the
        /// commands list built in the constructor.
        /// </summary>
        public List<Option> Options { get { return options; } set { options = value; Refresh(); } }
        public WindowOptionPhase phase;
        /// <summary>
        /// Fraction of the text width given to the name. With a text width of 200 and 0.65, the
        /// name gets 130 px and the value gets 70 px starting 130 px in.
        /// </summary>
        public double split = 0.65;

        public WindowOptions(Game game, int x, int y, int width, int height, int columnWidth, int rowHeight, int columns, int rows, List<Option> options)
            : base(game, x, y, width, height, columnWidth, rowHeight, columns, rows, new List<string>(options.Select(o => o.name)), false)
        {
            this.options = options;
            title = "OPTIONS";
            HideSelectionWhenNotActive();
            HideIndicatorWhenNotActive();
        }

        /// <summary>
        /// Unlike the base class, this draws at a depth offset by z, uses disabledColor128 for
        /// disabled items, and highlights the selected row only while the window is active.
        /// </summary>
        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int column = columnWidth * (i % ColumnCount);
            int row = rowHeight * (i / ColumnCount);

            if (icons[i] != null)
            {
                Rectangle r = new Rectangle(column + iconRect.X, row + iconRect.Y, iconRect.Width, iconRect.Height);
                Rectangle source = new Rectangle(0, 0, icons[i].Width, icons[i].Height);
                spriteBatch.Draw(icons[i], r, source, Color.White, 0f, Vector2.Zero, SpriteEffects.None, z + 2e-06f);
            }
            if (useOnlyIcons)
                return;
            Rectangle textR = new Rectangle(column + textRect.X, row + textRect.Y,
                (int)(textRect.Width * split), textRect.Height);
            Rectangle valueR = new Rectangle(column + textRect.X + (int)(textRect.Width * split), row + textRect.Y,
                (int)(textRect.Width * (1.0 - split)), textRect.Height);
            Color color;
            if (disabledItems[i])
                color = disabledColor128;
            else if (i == Index && Active)
                color = selectedTextColor;
            else
                color = Window.textColor;
            DrawText(spriteBatch, font, commands[i], textR, color, Window.textBorderColor, 0.1f);
            DrawText(spriteBatch, font, options[i].StringValueView, valueR, color, Window.textBorderColor, 0.1f);
        }

        protected override void DrawCursorOnContents(SpriteBatch spriteBatch)
        {
            // The original cursor is saved and restored so that the narrowed rectangle only
            // affects this draw call.
            Rectangle oldR = cursor;
            if (phase == WindowOptionPhase.Set)
            {
                cursor = new Rectangle(oldR.X + (int)(split * oldR.Width), oldR.Y, (int)(oldR.Width * (1.0 - split)), oldR.Height);
            }
            base.DrawCursorOnContents(spriteBatch);
            cursor = oldR;
        }

        protected override void DrawIndicatorOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle oldR = cursor;
            if (phase == WindowOptionPhase.Set)
            {
                cursor = new Rectangle(oldR.X + (int)(split * oldR.Width), oldR.Y, (int)(oldR.Width * (1.0 - split)), oldR.Height);
            }
            base.DrawIndicatorOnContents(spriteBatch, gameTime);
            cursor = oldR;
        }

        protected override void UpdateInput()
        {
            // Select defers entirely to the base input handling. Set reacts only to Left and
            // Right, and switching back to Select is left to whatever code assigns `phase`. Right
            // is checked first, so if both keys repeat in the same frame, only Plus runs.
            switch (phase)
            {
                case WindowOptionPhase.Select:
                    base.UpdateInput();
                    return;
                case WindowOptionPhase.Set:
                    if (PrineFen.Input.Repeat(PrineFen.Command.Right))
                    {
                        options[Index].Plus();
                        Refresh();
                    }
                    else if (PrineFen.Input.Repeat(PrineFen.Command.Left))
                    {
                        options[Index].Minus();
                        Refresh();
                    }
                    break;
            }
        }
    }
}

/*
 * A selectable window that shows a list of command strings, optionally with an icon per command
 * loaded by the command's text. Refresh works out, for a single cell, where the icon and the text
 * go, either side by side or with the icon above. DrawItemOnContents then shifts those rectangles
 * to each item's column and row. The IndicatorSize and IconsOnTop setters call Refresh again so
 * the layout stays in step.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace PrineFen
{
    class WindowCommand : WindowSelectable
    {
        protected List<string> commands;
        public Texture2D[] icons;
        bool useIcons;
        bool iconsOnTop = false;
        /// <summary>
        /// The layout rectangles depend on indicatorSize, so setting it recomputes them.
        /// </summary>
        public int IndicatorSize { set { indicatorSize = value; Refresh(); } }

        protected bool useOnlyIcons;

        protected int textMargin = 4;
        protected Rectangle iconRect;
        protected Rectangle textRect;

        public bool IconsOnTop { set { iconsOnTop = value; Refresh(); } }
        public bool CenterText = false;

        /// <summary>
        /// Gives null when Index is negative, that is, when nothing is selected.
        /// </summary>
        public string Command { get { return Index >= 0 ? commands[Index] : null; } }
        public List<string> Commands { get { return commands; } }

        /// <summary>
        /// Copies the commands list, so later changes to the caller's list do not affect the
        /// window. The icons array is sized to the command count, and Refresh is called so the
        /// rectangles are ready before the first draw.
        /// </summary>
        public WindowCommand(Game game, int x, int y, int width, int height, int columnWidth, int rowHeight, int columns, int rows, List<string> commands, bool useIcons)
            : base(game, x, y, width, height, columnWidth, rowHeight, columns, rows, 0)
        {
            this.commands = new List<string>(commands);
            icons = new Texture2D[commands.Count];
            this.useIcons = useIcons;
            title = "COMMAND";
            Refresh();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            if (useIcons)
            {
                // Icon paths are "Resources/Icons/" plus the command text. A failed load is
                // swallowed and leaves that slot null, and drawing skips null icons.
                for (int i = 0; i < ItemCount(); i++)
                {
                    try
                    {
                        this.icons[i] = Game.Content.Load<Texture2D>("Resources/Icons/" + commands[i]);
                    }
                    catch { }
                }
            }
            skinBackground = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_half_bg_vertical_light");
        }

        public void UseTitleFont()
        {
            this.font = titleFont;
        }

        /// <summary>
        /// Item i is placed in column i % ColumnCount and row i / ColumnCount. With 3 columns, i =
        /// 4 gives column 1, row 1, so the offset is (columnWidth, rowHeight).
        /// </summary>
        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int column = columnWidth * (i % ColumnCount);
            int row = rowHeight * (i / ColumnCount);

            if (icons[i] != null)
            {
                Rectangle r = new Rectangle(column + iconRect.X, row + iconRect.Y, iconRect.Width, iconRect.Height);
                Rectangle source = new Rectangle(0, 0, icons[i].Width, icons[i].Height);
                spriteBatch.Draw(icons[i], r, source, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 2e-06f);
            }
            if (useOnlyIcons)
                return;
            Rectangle textR = new Rectangle(column + textRect.X, row + textRect.Y, textRect.Width, textRect.Height);
            Color color;
            // Disabled takes priority over selected. A non-selected item uses the normal text
            // colour only while the window is active, and the disabled colour otherwise.
            if (disabledItems[i])
                color = disabledColor;
            else if (i == Index)
                color = Active ? selectedTextColor : (hideSelectionWhenNotActive ? Window.textColor : selectedNotActiveTextColor);
            else
                color = Active ? Window.textColor : disabledColor;
            // Text under an icon is always centered; otherwise CenterText decides the alignment.
            if (useIcons && iconsOnTop)
            {
                DrawText(spriteBatch, font, commands[i], textR, color, Window.textBorderColor, 0.1f, TextAlign.Center);
            }
            else
            {
                if (CenterText)
                    DrawText(spriteBatch, font, commands[i], textR, color, Window.textBorderColor, 0.1f, TextAlign.Center);
                else
                    DrawText(spriteBatch, font, commands[i], textR, color, Window.textBorderColor, 0.1f);
            }
        }

        protected override int ItemCount()
        {
            return commands.Count;
        }

        /// <summary>
        /// With icons on top, the icon is a square as wide as the column minus the margin and
        /// indicator, and the text starts below it plus textMargin. With icons beside the text, the
        /// square side is rowHeight - cursorBottomMargin. Without icons, a zero-size icon at x =
        /// indicatorSize makes the text start at indicatorSize + textMargin. For example,
        /// indicatorSize 16, textMargin 4 and columnWidth 200 give text at x 20 with width 180.
        /// </summary>
        public override void Refresh()
        {
            if (useIcons)
            {
                if (iconsOnTop)
                    iconRect = new Rectangle(indicatorSize + cursorLeftMargin, 0, columnWidth - cursorLeftMargin - indicatorSize, columnWidth - cursorLeftMargin - indicatorSize);
                else
                    iconRect = new Rectangle(indicatorSize + cursorLeftMargin, 0, rowHeight - cursorBottomMargin, rowHeight - cursorBottomMargin);
            }
            else
                iconRect = new Rectangle(indicatorSize, 0, 0, 0);
            if (iconsOnTop)
                textRect = new Rectangle(indicatorSize + cursorLeftMargin, iconRect.Height + textMargin, columnWidth - cursorLeftMargin - indicatorSize, rowHeight - cursorBottomMargin - iconRect.Height - textMargin);
            else
                textRect = new Rectangle(iconRect.X + iconRect.Width + textMargin, 0, columnWidth - iconRect.X - iconRect.Width - textMargin, rowHeight - cursorBottomMargin);
            base.Refresh();
        }
    }
}

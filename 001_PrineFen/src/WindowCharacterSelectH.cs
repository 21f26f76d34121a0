/*
 * Shows each party member as a card in a grid of 192x48 cells, with face, rank stars, name, class,
 * level and UP value. ItemCount, the Character property and DrawItemOnContents all read
 * party.characters directly, so the cards follow the list as it stands. LoadContent must run
 * before any card is drawn. The cursor is hidden, and the selected card is marked by its text
 * colour and its panel.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Horizontally arranged character selector.
    /// </summary>
    internal class WindowCharacterSelectH : WindowSelectable
    {
        /// <summary>
        /// Shared with the caller and read on every draw and count query rather than copied.
        /// </summary>
        private Party party;

        private Texture2D barHP;
        private Texture2D barMP;
        private Texture2D barBG;

        /// <summary>
        /// Four star textures indexed by character.rank, so each drawn character's rank must lie in
        /// 0 to 3.
        /// </summary>
        private Texture2D[] rank;

        /// <summary>
        /// Returns null for an empty party instead of indexing, so callers must handle null;
        /// otherwise Index is used as a position in the character list.
        /// </summary>
        public Character Character { get { return party.characters.Count > 0 ? party.characters[Index] : null; } }

        /// <summary>
        /// Creates a new WindowCharacterSelectH (horizontally arranged character selector) object in the given position with the default size.
        /// </summary>
        /// <param name="x">X position in game space.</param>
        /// <param name="y">Y position in game space.</param>
        public WindowCharacterSelectH(Game game, int x, int y, int columns, Party party)
            : this(game, x, y, 192 * columns, 48, party.characters.Count, 1, party)
        {
        }

        /// <summary>
        /// The same selector laid out in the given grid of 192x48 cells; WindowCharacterSelect
        /// stacks them in one column.
        /// </summary>
        protected WindowCharacterSelectH(Game game, int x, int y, int innerWidth, int innerHeight, int columns, int rows, Party party)
            : base(game, x, y, innerWidth, innerHeight, 192, 48, columns, rows, 0)
        {
            title = "FORMATION";
            this.party = party;
            // With indicatorSize at zero, each card's frame fills its whole cell, since the frame
            // width is columnWidth minus indicatorSize.
            indicatorSize = 0;
            HideCursor();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            barHP = Game.Content.Load<Texture2D>("Resources/Pictures/bar_hp");
            barMP = Game.Content.Load<Texture2D>("Resources/Pictures/bar_mp");
            barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");
            // Slot n holds the star texture for rank n, read by DrawItemOnContents.
            rank = new Texture2D[4];
            rank[0] = Game.Content.Load<Texture2D>("Resources/Pictures/star_1");
            rank[1] = Game.Content.Load<Texture2D>("Resources/Pictures/star_2");
            rank[2] = Game.Content.Load<Texture2D>("Resources/Pictures/star_3");
            rank[3] = Game.Content.Load<Texture2D>("Resources/Pictures/star_4");
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Cell origin from the item's grid slot: with ColumnCount 3 and 192x48 cells, item 4
            // is in column 1, row 1, so x = 192 and y = 48.
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);
            Character character = party.characters[i];
            Color color = (IsItemEnabled(i) ? Color.White : disabledColor192);

            // The blue panel marks the selected card only when PageColumnMax exceeds one;
            // otherwise every card gets the brown panel.
            DrawFrame(spriteBatch,
                new Rectangle(x, y, columnWidth - indicatorSize, rowHeight),
                i == Index && PageColumnMax > 1 ? skinTransparentBluePanel : skinTransparentBrownPanel);
            Rectangle faceRect = new Rectangle(x + 4, y + 4, 40, 40);
            Rectangle rankRect = new Rectangle(x + 4, y + 4, 40, 10);
            Rectangle lvTextRect = new Rectangle(x + 4, y + 28, 16, 16);
            Rectangle lvRect = new Rectangle(x + 20, y + 26, 24, 20);
            Rectangle charRect = new Rectangle(x + 48, y + 6, 100, 20);
            Rectangle charClassRect = new Rectangle(x + 48, y + 28, 80, 16);
            Rectangle upTextRect = new Rectangle(x + 150, y + 6, 30, 18);
            Rectangle upRect = new Rectangle(x + 140, y + 24, 40, 24);
            spriteBatch.Draw(character.Face, faceRect, character.Face.Bounds, color, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            spriteBatch.Draw(rank[character.rank], rankRect, rank[0].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);

            // Name and class switch to the selected colour on the current item, while the level
            // and UP numbers always use the normal text colour.
            Color textColor = (i == Index ? selectedTextColor : Window.textColor);
            DrawText(spriteBatch, font, character.name, charRect, textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, character.characterClass.name, charClassRect, textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, "Lv", lvTextRect, systemColor, textBorderColor, 0.15f);
            // The shared StringBuilder is emptied before each number so the level and UP digits
            // don't run together.
            sb.Length = 0;
            sb.AppendNumber(character.level);
            DrawText(spriteBatch, numbersFont, sb.ToString(), lvRect, Window.textColor, textBorderColor, 0.15f, TextAlign.Right);
            DrawText(spriteBatch, font, "UP", upTextRect, Color.Khaki, textBorderColor, 0.1f, TextAlign.Center);
            sb.Length = 0;
            sb.AppendNumber(character.up);
            DrawText(spriteBatch, numbersFont, sb.ToString(), upRect, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
        }

        protected override int ItemCount()
        {
            // One cell per party member, so an empty party has nothing to draw.
            return party.characters.Count;
        }
    }
}

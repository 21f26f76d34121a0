using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// The turn order: the next living units of the battle's character list, which the scene keeps
    /// sorted by next action time, first at the top.
    /// </summary>
    class WindowTurns : Window
    {
        private const int ROW_HEIGHT = 36;
        private const int MAX_ROWS = 8;

        /// <summary>
        /// The scene's own list, not a copy, so the order shown follows its sorting.
        /// </summary>
        private List<Character> characters;

        public WindowTurns(Game game, int x, int y, List<Character> characters)
            : base(game, x, y, 116, ROW_HEIGHT * MAX_ROWS)
        {
            title = "TURNS";
            this.characters = characters;
        }

        /// <summary>
        /// The list is sorted again before each turn, so the contents are redrawn whenever the
        /// window is shown.
        /// </summary>
        public override void Show()
        {
            Refresh();
            base.Show();
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            int row = 0;
            foreach (Character character in characters)
            {
                if (row == MAX_ROWS)
                    break;
                if (character.IsDead)
                    continue;
                int y = row * ROW_HEIGHT;
                spriteBatch.Draw(character.Face, new Rectangle(0, y + 2, ROW_HEIGHT - 4, ROW_HEIGHT - 4), character.Face.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                // The unit about to act is the first one.
                DrawText(spriteBatch, font, character.name, new Rectangle(ROW_HEIGHT, y + 8, innerWidth - ROW_HEIGHT, 20), row == 0 ? selectedTextColor : textColor, textBorderColor, 0.1f);
                row++;
            }
        }
    }
}

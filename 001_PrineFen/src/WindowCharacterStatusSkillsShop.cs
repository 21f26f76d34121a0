/*
 * Draws the character shopping for skills and a line about the skill under the shop cursor. The
 * scene pushes data in through the two setters, each of which stores its value and calls Refresh.
 * DrawOnContents then reads both fields: the header and UP come from the character, and the bottom
 * line from comparing the character with the skill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// The character shopping for skills: face, name, class, level and UP, and for the skill
    /// under the shop's cursor either "Acquired" or the UP left after buying it.
    /// </summary>
    class WindowCharacterStatusSkillsShop : Window
    {
        private Character character;
        private SkillData skill;

        /// <summary>
        /// Unlike Skill, this setter refreshes even when given the same character, so the UP shown
        /// is redrawn after it changes.
        /// </summary>
        public Character Character { set { character = value; Refresh(); } }

        /// <summary>
        /// Set every frame by the scene, so only a different skill redraws.
        /// </summary>
        public SkillData Skill { set { if (skill != value) { skill = value; Refresh(); } } }

        public WindowCharacterStatusSkillsShop(Game game, int x, int y, Character character)
            : base(game, x, y, 252, 120)
        {
            title = "CHARACTER";
            this.character = character;
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // With no character nothing is drawn, not even the skill line.
            if (character == null)
                return;
            spriteBatch.Draw(character.Face, new Rectangle(0, 0, 48, 48), character.Face.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, character.name, new Rectangle(52, 2, 200, 20), textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, character.characterClass.name, new Rectangle(52, 26, 140, 18), textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, systemFont, "Lv", new Rectangle(200, 28, 16, 16), systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(character.level);
            DrawText(spriteBatch, numbersFont, sb.ToString(), new Rectangle(216, 24, 36, 22), textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawHLine(spriteBatch, 50);

            DrawText(spriteBatch, font, "UP", new Rectangle(4, 60, 40, 20), Color.Khaki, textBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(character.UP);
            DrawText(spriteBatch, numbersFont, sb.ToString(), new Rectangle(148, 56, 100, 24), textColor, textBorderColor, 0.1f, TextAlign.Right);

            // With no skill under the cursor, only the header and the UP balance appear.
            if (skill == null)
                return;
            // The ownership check comes before the cost, so a skill the character already has
            // shows no remaining UP.
            if (character.HasSkill(skill))
            {
                DrawText(spriteBatch, font, "Acquired", new Rectangle(4, 90, 244, 20), Color.Tomato, textBorderColor, 0.1f, TextAlign.Right);
                return;
            }
            // The result is not clamped. With 120 UP and a cost of 150, -30 is drawn in
            // disabledColor. With 200 UP the same skill leaves 50, drawn in textColor.
            int left = character.UP - skill.upCost;
            DrawText(spriteBatch, systemFont, "After learning", new Rectangle(4, 92, 120, 16), systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, left.ToString(), new Rectangle(148, 86, 100, 24), left >= 0 ? textColor : disabledColor, textBorderColor, 0.1f, TextAlign.Right);
        }
    }
}

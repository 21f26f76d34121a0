/*
 * Shows the icon, name and MP cost of one skill, or leaves the contents empty while no skill is
 * set. Setting SkillData refreshes the window, so the new skill is drawn on the next contents
 * redraw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Names the skill being aimed while its targets are chosen: icon, name and MP cost.
    /// </summary>
    class WindowSelectedSkill : Window
    {
        private SkillData skillData;

        public SkillData SkillData { set { skillData = value; Refresh(); } }

        public WindowSelectedSkill(Game game, int x, int y)
            : base(game, x, y, 240, 24)
        {
            title = "SKILL";
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (skillData == null)
                return;
            if (skillData.icon != null)
                spriteBatch.Draw(skillData.icon, new Rectangle(0, 0, 24, 24), skillData.icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, skillData.name, new Rectangle(28, 2, 156, 20), textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, systemFont, "MP", new Rectangle(188, 4, 20, 16), systemColor, systemBorderColor, 0.1f);
            // The builder is emptied first so that the cost is not appended after whatever text it
            // already held.
            sb.Length = 0;
            sb.AppendNumber(skillData.mpCost);
            DrawText(spriteBatch, numbersFont, sb.ToString(), new Rectangle(208, 0, 32, 24), textColor, textBorderColor, 0.1f, TextAlign.Right);
        }
    }
}

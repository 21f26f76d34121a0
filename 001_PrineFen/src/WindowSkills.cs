using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// The battle skill picker: the active character's skills of one category a page, with icon,
    /// name and MP cost. Left and right (or the side buttons) change the category; skills the
    /// character cannot use from where it stands are drawn disabled.
    /// </summary>
    class WindowSkills : WindowSelectable
    {
        private const int ROW_HEIGHT = 32;

        private Character character;
        private List<SkillData> skills = new List<SkillData>();
        /// <summary>
        /// Page n shows SkillCategory n; page 0 (All) shows every skill.
        /// </summary>
        private int page;
        private int numPages;

        public Character Character
        {
            set
            {
                character = value;
                page = 0;
                Refresh();
                Index = 0;
            }
        }

        /// <summary>
        /// Null when the page has no skills.
        /// </summary>
        public SkillData Skill { get { return Index >= 0 && Index < skills.Count ? skills[Index] : null; } }

        public WindowSkills(Game game, int x, int y, int width, int rows)
            : base(game, x, y, width, ROW_HEIGHT * (rows + 1), width, ROW_HEIGHT, 1, rows, ROW_HEIGHT)
        {
            numPages = Utils.numSkillCategories;
            title = "SKILLS";
        }

        public void NextCategory()
        {
            page = (page + 1) % numPages;
            Refresh();
            Index = 0;
        }

        public void PrevCategory()
        {
            // Adding numPages keeps the modulo non-negative: page 0 goes to the last page.
            page = (page + numPages - 1) % numPages;
            Refresh();
            Index = 0;
        }

        protected override void UpdateInput()
        {
            if (Active && !DisabledInput)
            {
                if (Input.Repeat(Command.Right, playerIndex))
                    NextCategory();
                else if (Input.Repeat(Command.Left, playerIndex))
                    PrevCategory();
                else
                    base.UpdateInput();
            }
        }

        protected override int ItemCount()
        {
            return skills.Count;
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            DrawText(spriteBatch, systemFont, "Name", new Rectangle(indicatorSize + 36, 8, 140, 20), systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, systemFont, "MP", new Rectangle(innerWidth - 60, 8, 56, 20), systemColor, systemBorderColor, 0.1f, TextAlign.Right);
            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);
            SkillData skill = skills[i];
            bool usable = character.CanUseSkill(skill, character.MapPositionPoint);
            Color color = usable ? (i == Index && Active ? selectedTextColor : textColor) : disabledColor;

            spriteBatch.Draw(skill.icon, new Rectangle(x + indicatorSize, y, 32, 32), skill.icon.Bounds, usable ? Color.White : disabledColor, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, skill.name, new Rectangle(x + indicatorSize + 36, y + 4, columnWidth - indicatorSize - 100, 24), color, textBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(skill.mpCost);
            DrawText(spriteBatch, numbersFont, sb.ToString(), new Rectangle(x + columnWidth - 60, y + 4, 56, 24), color, textBorderColor, 0.1f, TextAlign.Right);
        }

        /// <summary>
        /// Rebuilds the page from the character's skills and shows the category in the title.
        /// </summary>
        public override void Refresh()
        {
            skills.Clear();
            SkillCategory category = (SkillCategory)page;
            if (character != null)
                foreach (int id in character.SkillIds(category))
                    skills.Add(((Hartacon)Game).db.SkillData(id));
            rows = skills.Count;
            NewRenderTarget();
            sb.Length = 0;
            sb.Append("<< ");
            sb.Append(category);
            sb.Append(" >>");
            title = sb.ToString();
            base.Refresh();
        }
    }
}

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Defines the window that displays the info of an achievement.
    /// </summary>
    class WindowAchievementInfo : Window
    {
        /// <summary>
        /// Data for the achievement.
        /// </summary>
        private AchievementData achievement;

        /// <summary>
        /// Sets the achievement to be displayed in the window.
        /// </summary>
        public AchievementData Achievement
        {
            // Refreshes only when the value changes, so setting the same achievement every frame
            // costs nothing.
            set
            {
                if (achievement != value)
                {
                    achievement = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Creates a new WindowAchievementInfo object in the given position with the default size.
        /// </summary>
        /// <param name="x">X position in game space.</param>
        /// <param name="y">Y position in game space.</param>
        public WindowAchievementInfo(Game game, int x, int y)
            : base(game, x, y, 544, 110)
        {
            title = "INFO";
        }

        /// <summary>
        /// Draws the window contents.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to use.</param>
        /// <param name="gameTime">For time-based calculations.</param>
        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (achievement != null)
            {
                Rectangle position = new Rectangle(2, 2, innerWidth - 4, 24);
                // Hidden achievements show placeholder text until earned; once achieved, the real
                // name and description are shown even if the entry is hidden.
                if (!achievement.achieved && achievement.hidden)
                {
                    DrawText(spriteBatch, font, "<hidden>", position, systemColor, textBorderColor, 0.1f);
                    position = new Rectangle(2, 32, innerWidth - 4, 24);
                    DrawText(spriteBatch, font, "<the description for this achievement is not available>", position, textColor, textBorderColor, 0.1f);
                }
                else
                {
                    DrawText(spriteBatch, font, achievement.name, position, systemColor, textBorderColor, 0.1f);
                    // The value is overwritten by the out parameter; this initial value is never
                    // read.
                    int lines = 1;
                    // Wraps to the full inner width, and each extra line moves down by 26 pixels
                    // from y = 32.
                    List<string> wrapLines = Utils.WrapTextLines(font, achievement.description, innerWidth, out lines);
                    for (int i = 0; i < lines; i++)
                    {
                        position = new Rectangle(2, 32 + i * 26, innerWidth - 4, 24);
                        DrawText(spriteBatch, font, wrapLines[i], position, textColor, textBorderColor, 0.1f);
                    }
                }
            }
        }
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// The campaign at a glance: party name, difficulty, day, funds, GUP and the locations and
    /// dungeons completed. The scene calls Refresh when any of them changes.
    /// </summary>
    class WindowCampaignInfo : Window
    {
        private const int LINE = 14;

        private Campaign campaign;

        public WindowCampaignInfo(Game game, int x, int y, Campaign campaign)
            : base(game, x, y, 192, 7 * LINE)
        {
            title = "CAMPAIGN";
            this.campaign = campaign;
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Same texts and font as the campaign list; difficulty indexes the texts directly.
            string[] difficultyTexts = { "EASY", "MEDIUM", "HARD" };
            DrawText(spriteBatch, titleFont, campaign.party.name, new Rectangle(0, 0, innerWidth, LINE), selectedTextColor, textBorderColor, 0.1f, TextAlign.Center);
            string[] labels = { "Level", "Day", GameValues.GP_NAME, "GUP", "Locations", "Dungeons" };
            string[] values = {
                difficultyTexts[campaign.difficulty],
                campaign.day.ToString(),
                campaign.party.gold.ToString(),
                campaign.gup.ToString(),
                campaign.CompletedLocationsCount() + "/" + campaign.LocationsCount(),
                campaign.CompletedDungeonsCount() + "/" + campaign.DungeonsCount()
            };
            for (int i = 0; i < labels.Length; i++)
            {
                int y = (i + 1) * LINE;
                DrawText(spriteBatch, systemFont, labels[i], new Rectangle(4, y, 84, LINE), systemColor, systemBorderColor, 0.1f);
                DrawText(spriteBatch, titleFont, values[i], new Rectangle(88, y, innerWidth - 92, LINE), textColor, textBorderColor, 0.1f, TextAlign.Right);
            }
        }
    }
}

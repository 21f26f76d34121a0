/*
 * Draws a single row of six party slots. When host is set, each slot's look follows the matching
 * available flag: an opaque brown panel if the slot is available, otherwise a half-transparent
 * add-team panel. Non-hosts see all six slots as opaque brown panels. Both fields are public and
 * read on every draw, so the owner sets them before the window redraws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrineFen
{
    class WindowBattleSetupFrame : WindowSelectable
    {
        public bool host;
        protected Texture2D addTeamPanel;
        /// <summary>
        /// Index-aligned with the six slots and read only when host is true.
        /// </summary>
        public bool[] available = new bool[6];

        public WindowBattleSetupFrame(Game game, int x, int y)
            : base(game, x, y, 1080, 288, 180, 288, 6, 1, 0)
        {
            title = "PARTIES";
            indicatorSize = 0;
            HideSelectionWhenNotActive();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            addTeamPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/add team");
        }
        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            Color color = Color.White;
            if (host)
            {
                if (available[i])
                {
                    color.A = 0xFF;
                    // Each slot is one sixth of the inner width; with innerWidth 1080, slot 2
                    // starts at x 360 and is 180 wide.
                    DrawFrame(spriteBatch, new Rectangle(i * innerWidth / 6, 0, innerWidth / 6, innerHeight), skinTransparentBrownPanel, color, 0.0000005f);
                }
                else
                {
                    // An alpha of 0x80 draws the add-team panel at about half opacity.
                    color.A = 0x80;
                    DrawFrame(spriteBatch, new Rectangle(i * innerWidth / 6, 0, innerWidth / 6, innerHeight), addTeamPanel, color, 0.0000005f);
                }
            }
            else
            {
                color.A = 0xFF;
                DrawFrame(spriteBatch, new Rectangle(i * innerWidth / 6, 0, innerWidth / 6, innerHeight), skinTransparentBrownPanel, color, 0.0000005f);
            }
        }

        /// <summary>
        /// Always six, whatever the available flags hold.
        /// </summary>
        protected override int ItemCount()
        { return 6; }
    }
}

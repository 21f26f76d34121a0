/*
 * Lists the stages of a Location after its first entry: item i stands for stages[i + 1] and is
 * labeled "Stage i+1". Undiscovered stages are disabled. A 135-pixel header shows the selected
 * stage's map preview, a marker picture chosen by its state, and its level. Update redraws the
 * header when the cursor reaches a different stage. headerStage, set while the header is drawn,
 * tracks this. Assigning Location swaps in a new list of stages.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    class WindowStageSelection : WindowSelectable
    {
        private Location location;
        private Stage headerStage;

        /// <summary>
        /// Acts only when the value differs from the current location. rows is set to the new stage
        /// count before NewRenderTarget and Refresh run.
        /// </summary>
        public Location Location { set {
            if (value != location) {
                location = value;
                title = location.data.name;
                rows = location.stages.Count - 1;
                NewRenderTarget();
                Refresh();
            }
        } }

        /// <summary>
        /// Offset by one, so Index 0 gives stages[1].
        /// </summary>
        public Stage Stage { get { return location.stages[Index + 1]; } }

        private SpriteFont mapFont;
        private Texture2D[] locationPointPictures;
        /// <summary>
        /// The height is the header plus 24 per row, so a location with 5 stages has 4 rows and a
        /// height of 231.
        /// </summary>
        public WindowStageSelection(Game game, int x, int y, Location location) : base(game, x, y, 180, 135 + (location.stages.Count-1) * 24, 180, 24, 1, location.stages.Count - 1, 135) {
            this.location = location;
            for (int i = 0; i < location.stages.Count - 1; i++) {
                if (location.stages[i + 1].state == StageState.Undiscovered)
                    DisableItem(i);
            }
            title = location.data.name;
            HideIndicatorWhenNotActive();
            HideSelectionWhenNotActive();
        }

        protected override void LoadContent() {
            base.LoadContent();

            mapFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
            // Indexed by (int)Stage.state when the header is drawn, so the state value must be 0,
            // 1 or 2.
            locationPointPictures = new Texture2D[3];
            locationPointPictures[0] = Game.Content.Load<Texture2D>("Resources/Pictures/stage grey");
            locationPointPictures[1] = Game.Content.Load<Texture2D>("Resources/Pictures/stage red");
            locationPointPictures[2] = Game.Content.Load<Texture2D>("Resources/Pictures/stage white");
        }

        protected override int ItemCount() {
            return location.stages.Count - 1;
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            // headerStage is set during the header draw, so RefreshHeader is requested once per
            // change of the selected stage.
            if (headerStage != Stage)
                RefreshHeader();
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch) {
            base.DrawOnHeaderContents(spriteBatch);
            Texture2D pic = locationPointPictures[(int)Stage.state];
            Rectangle picRect = new Rectangle(148, 12, 20, 20);
            spriteBatch.Draw(pic, picRect, pic.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
            
            // The map preview fills the header, inset by one pixel on each side.
            Rectangle mapRect = new Rectangle(1, 1, innerWidth - 2, headerHeight - 2);
            spriteBatch.Draw(((Hartacon)Game).db.MapPreview(Stage.data.mapId), mapRect, Color.White);
            
            headerStage = Stage;
            // The level text sits in the bottom 18 pixels of the header, over the map.
            Rectangle levelRectangle = new Rectangle(1, headerHeight - 18, innerWidth - 2, 16);
            
            sb.Length = 0;
            sb.Append("Lv ");
            sb.AppendNumber(Stage.level);
            Utils.DrawTextBordered(spriteBatch, levelRectangle, sb.ToString(), mapFont, systemColor, Color.Black, 0.000008f, TextAlign.Center);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
            Stage stage = location.stages[i + 1];
            // x skips the indicator plus a 2-pixel gap; with one column y is i * 24.
            int x = (i % columns) * columnWidth + indicatorSize + 2;
            int y = (i / columns ) * rowHeight;
            Rectangle nameRectangle = new Rectangle(x, y, columnWidth - indicatorSize - 2, rowHeight);
            Color textColor = IsItemEnabled(i) ? Color.White : disabledColor; 

            sb.Length = 0;
            sb.Append("Stage ");
            // The label number equals the stage's index in location.stages.
            sb.AppendNumber(i + 1);
            DrawText(spriteBatch, font, sb.ToString(), nameRectangle, textColor, textBorderColor, 0.1f);
        }

        /// <summary>
        /// Both disables and re-enables, so stages discovered since the last refresh become
        /// selectable.
        /// </summary>
        public override void Refresh() {
            base.Refresh();
            for (int i = 0; i < location.stages.Count - 1; i++) {
                if (location.stages[i + 1].state == StageState.Undiscovered)
                    DisableItem(i);
                else
                    EnableItem(i);
            }
        }
    }
}

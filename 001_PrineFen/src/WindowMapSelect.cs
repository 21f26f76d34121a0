using System;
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
    /// Defines the window for selecting a map.
    /// </summary>
    class WindowMapSelect : WindowSelectable
    {
        /// <summary>
        /// Number of rows that can be displayed at a time.
        /// </summary>
        private const int maxRows = 12;

        /// <summary>
        /// Fade progress of the map preview: 1 right after the cursor moves, counting down to 0
        /// when the preview is fully shown.
        /// </summary>
        protected float mapTransitionPosition;

        /// <summary>
        /// All maps.
        /// </summary>
        private List<IsoMapEditor.Classes.MapData> allMaps;
        /// <summary>
        /// All maps displayed in this page.
        /// </summary>
        private List<IsoMapEditor.Classes.MapData> maps;
        /// <summary>
        /// The index of the current page.
        /// </summary>
        private int page;
        /// <summary>
        /// The number of total pages.
        /// </summary>
        private int numPages;

        /// <summary>
        /// Time the preview takes to fade in; a zero span makes the preview appear at once.
        /// </summary>
        private TimeSpan mapTransitionOnTime = TimeSpan.FromSeconds(0.25f);

        /// <summary>
        /// Gets the selected map data in the window.
        /// </summary>
        public IsoMapEditor.Classes.MapData SelectedMap
        {
            get
            {
                // Index is relative to the current page, so this reads from the page list rather
                // than from allMaps.
                return maps[Index];
            }
        }

        /// <summary>
        /// Sets all maps.
        /// </summary>
        public List<IsoMapEditor.Classes.MapData> Maps
        {
            set
            {
                // Replaces the whole list, so maps that failed validation never reach any page.
                allMaps.Clear();

                // only add maps that are VALIDATED
                for (int i = 0; i < value.Count; i++)
                {
                    if (value[i].validated) allMaps.Add(value[i]);
                } 

                // calculate number of pages
                numPages = 1 + (allMaps.Count - 1) / (maxRows * columns);
                // Keeps the current page in range when the new list is shorter than the old one.
                page = Math.Min(page, numPages - 1);
                Refresh();
            }
        }

        /// <summary>
        /// Creates a new WindowMapSelect object in the given position with the default size.
        /// </summary>
        /// <param name="x">X position in game space.</param>
        /// <param name="y">Y position in game space.</param>
        public WindowMapSelect(Game game, int x, int y)
            : base(game, x, y, 288 * 2, 36 * maxRows + 36, 288, 36, 2, maxRows, 12 * 27)
        {
            allMaps = new List<IsoMapEditor.Classes.MapData>();
            maps = new List<IsoMapEditor.Classes.MapData>();

            title = "MAPS";
            Refresh();
        }

        /// <summary>
        /// Return the number of items in the window.
        /// </summary>
        /// <returns>Number of items in the window.</returns>
        protected override int ItemCount()
        {
            return maps == null ? 0 : maps.Count;
        }

        /// <summary>
        /// Process InputState for this window.
        /// </summary>
        protected override void UpdateInput()
        {
            if (Active && !DisabledInput)
            {
                // Page switching returns before the base input runs, so a bumper press never also
                // moves the cursor.
                if (Input.Repeat(Command.LB, playerIndex))
                {
                    PrevPage();
                    return;
                }
                else if (Input.Repeat(Command.RB, playerIndex))
                {
                    NextPage();
                    return;
                }

                base.UpdateInput();
            }
        }

        /// <summary>
        /// Opens the previous page.
        /// </summary>
        public void PrevPage()
        {
            // Adding numPages before subtracting keeps the value from going negative, so the first
            // page wraps to the last one.
            page = (page + numPages - 1) % numPages;
            Refresh();
        }

        /// <summary>
        /// Opens the next page.
        /// </summary>
        public void NextPage()
        {
            page = (page + 1) % numPages;
            Refresh();
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Items fill rows left to right, so item 5 with 2 columns is at column 1, row 2.
            int x = (i % columns) * columnWidth;
            int y = (i / columns) * rowHeight;
            Rectangle textPosition = new Rectangle(x + 42, y + 2, 138, 36);
            DrawText(spriteBatch, font, maps[i].name, textPosition, textColor, textBorderColor, 0.1f);
        }

        /// <summary>
        /// This method allows the screen to update its data.
        /// </summary>
        /// <param name="gameTime">Provides a GameTime object to update the game's logic.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            UpdateMapTransition(gameTime);
        }
        
        /// <summary>
        /// Updates the map preview.
        /// </summary>
        /// <param name="gameTime">Provides a GameTime object to update the game's logic.</param>
        private void UpdateMapTransition(GameTime gameTime)
        {
            // If there is no transition interval, skip
            if (mapTransitionOnTime == TimeSpan.Zero)
            {
                mapTransitionPosition = 0;
                return;
            }

            // Update the transition position.
            float transitionDelta;

            // Fraction of the fade covered this frame; a 16 ms frame against 250 ms removes 0.064.
            transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / mapTransitionOnTime.TotalMilliseconds);

            mapTransitionPosition -= transitionDelta;

            // Make sure we don't stay in a transitioning state longer than requested.
            if (mapTransitionPosition <= 0)
            {
                mapTransitionPosition = 0;
            }
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);
            Rectangle positionS = new Rectangle(2, 2, innerWidth - 4, headerHeight - 4);

            Color color = Color.White;
            // Preview alpha rises from 0 to 255 as mapTransitionPosition falls from 1 to 0.
            color.A = (byte)((1f - mapTransitionPosition) * 255f);

            // Index is -1 when nothing is selected, and maps[-1] would throw.
            if (Index > -1)
            {
                Texture2D mapPreview = ((Hartacon)Game).db.MapPreview(maps[Index].id);
                spriteBatch.Draw(mapPreview, positionS, color);
            }

            // Keeps redrawing the header every frame until the fade finishes.
            if (mapTransitionPosition > 0)
                RefreshHeader();
        }

        public override void SetCursorPosition(int index)
        {
            base.SetCursorPosition(index);
            // Every cursor move restarts the fade from fully transparent.
            mapTransitionPosition = 1f;
            RefreshHeader();
        }

        public override void Refresh()
        {
            maps.Clear();
            // Copies one page of at most maxRows * columns maps; the last page may hold fewer.
            for (int i = page * maxRows * columns; i < Math.Min((page + 1) * maxRows * columns, allMaps.Count); i++)
            {
                maps.Add(allMaps[i]);
            }

            title = "MAPS (" + (1 + page) + "/" + numPages + ")";
            base.Refresh();
        }
    }
}

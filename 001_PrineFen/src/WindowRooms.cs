/*
 * Shows a paged list of rooms with host avatar, host name, party type and state columns. Setting
 * Rooms copies the full list, recomputes the page count and clamps the current page. Refresh then
 * copies the current page's slice into rooms, which drives the item count, drawing and the Room
 * getter. LB and RB cycle through pages with wrap-around, and the title shows the current page
 * over the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrineFen
{
    class WindowRooms : WindowSelectable
    {
        const int maxRows = 12;

        /// <summary>
        /// rooms holds only the visible page; allRooms holds every room given through Rooms.
        /// </summary>
        List<BelveVik.Room> rooms;
        List<BelveVik.Room> allRooms;

        int page;
        int numPages;

        public List<BelveVik.Room> Rooms
        {
            set
            {
                allRooms.Clear();
                for (int i = 0; i < value.Count; i++)
                    allRooms.Add(value[i]);
                // Ceiling division by the slots per page: with 12 slots, 12 rooms give 1 page and
                // 13 give 1 + 12/12 = 2. An empty list gives 1 + (-1)/12 = 1 because C# truncates
                // toward zero.
                numPages = 1 + (allRooms.Count - 1) / (maxRows * columns);
                // Keeps the current page when possible and pulls it back to the last page if the
                // list shrank.
                page = Math.Min(page, numPages - 1);
                Refresh();
            }
        }

        /// <summary>
        /// Index addresses the visible slice rather than allRooms; a negative Index yields null.
        /// </summary>
        public BelveVik.Room Room
        {
            get
            {
                if (Index >= 0)
                    return rooms[Index];
                else
                    return null;
            }
        }

        public WindowRooms(Game game, int x, int y)
            : base(game, x, y, 360, 40 + 36 * maxRows, 360, 36, 1, maxRows, 40)
        {
            allRooms = new List<BelveVik.Room>();
            rooms = new List<BelveVik.Room>();

            title = "ROOMS";

            HideSelectionWhenNotActive();
            HideIndicatorWhenNotActive();

            Refresh();
        }

        protected override void UpdateInput()
        {
            if (Active && !DisabledInput)
            {
                if (Input.Repeat(Command.LB, playerIndex))
                {
                    // Adding numPages - 1 before the modulo keeps the result non-negative: from
                    // page 0 of 3, (0 + 2) % 3 gives page 2.
                    page = (page + numPages - 1) % numPages; Refresh(); return;
                }
                if (Input.Repeat(Command.RB, playerIndex))
                {
                    // Returning after a page change skips base input handling for that update.
                    page = (page + 1) % numPages; Refresh(); return;
                }
                base.UpdateInput();
            }
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);

            const int avatarWidth = 36;
            const int lineHeight = 36;
            const int hostWidth = 144;
            const int typeWidth = 118;
            // 360 - 36 - 144 - 118 - 2 leaves 60 pixels for the state column; the header and the
            // rows use the same widths so the columns line up.
            const int stateWidth = 360 - avatarWidth - hostWidth - typeWidth - 2;

            Rectangle hostNameRect = new Rectangle(avatarWidth, 0, hostWidth, lineHeight);
            Rectangle typeRect = new Rectangle(avatarWidth + hostWidth + 2, 0, typeWidth, lineHeight);
            // The state cell is inset by 2 pixels on top and shrunk by 4 to sit inside its column.
            Rectangle stateRect = new Rectangle(avatarWidth + hostWidth + typeWidth + 4, 2, stateWidth - 4, lineHeight - 4);

            DrawText(spriteBatch, font, "Host", hostNameRect, systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, font, "Type", typeRect, systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, font, "State", stateRect, systemColor, systemBorderColor, 0.1f);

            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            const int avatarWidth = 36;
            const int lineHeight = 36;
            const int hostWidth = 144;
            const int typeWidth = 118;
            const int stateWidth = 360 - avatarWidth - hostWidth - typeWidth - 2;
            const int iconSize = 32;

            int xShift = (i % columns) * columnWidth;
            int yShift = (i / columns) * rowHeight;

            Rectangle avatarRect = new Rectangle(xShift + 2, yShift + 2, iconSize, iconSize);
            Rectangle hostNameRect = new Rectangle(xShift + avatarWidth, yShift, hostWidth, lineHeight);
            Rectangle typeRect = new Rectangle(xShift + avatarWidth + hostWidth + 2, yShift, typeWidth, lineHeight);
            Rectangle stateRect = new Rectangle(xShift + avatarWidth + hostWidth + typeWidth + 4, yShift + 2, stateWidth - 4, lineHeight - 4);

            BelveVik.Room room = rooms[i];
            // The source rectangle covers the whole avatar texture, which is scaled into the 32×32
            // icon slot.
            Rectangle sourceRect = new Rectangle(0, 0, room.Host.Avatar.Width, room.Host.Avatar.Height);
            spriteBatch.Draw(room.Host.Avatar, avatarRect, sourceRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, room.Host.Username, hostNameRect, textColor, textBorderColor, 0.1f);
            // room.Type is used directly as an index into Party.partyTypeNames.
            DrawText(spriteBatch, font, Party.partyTypeNames[room.Type], typeRect, textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, room.State.ToString(), stateRect, textColor, textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            return rooms.Count;
        }

        public override void Refresh()
        {
            rooms.Clear();
            // Copies the current page's range: page 1 with 12 slots takes indexes 12 up to min(24,
            // count) - 1.
            for (int i = page * maxRows * columns; i < Math.Min((page + 1) * maxRows * columns, allRooms.Count); i++)
                rooms.Add(allRooms[i]);
            // The base refresh runs after the slice is rebuilt, so it sees the new item count.
            base.Refresh();
            title = "ROOMS (" + (1 + page) + "/" + numPages + ")";
        }
    }
}

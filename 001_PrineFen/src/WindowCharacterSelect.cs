using System;
using Microsoft.Xna.Framework;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Vertically arranged character selector: WindowCharacterSelectH's items in one column,
    /// eight rows visible at a time.
    /// </summary>
    internal class WindowCharacterSelect : WindowCharacterSelectH
    {
        private const int VISIBLE_ROWS = 8;

        public WindowCharacterSelect(Game game, int x, int y, Party party)
            : base(game, x, y, 192, 48 * VISIBLE_ROWS, 1, party.characters.Count, party)
        {
        }

        /// <summary>
        /// The party may have gained or lost members, so the contents are rebuilt for its size
        /// and the cursor kept on a member.
        /// </summary>
        public override void Refresh()
        {
            rows = ItemCount();
            Index = Math.Min(Index, Math.Max(rows - 1, 0));
            NewRenderTarget();
            base.Refresh();
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PrineFen
{
    /// <summary>
    /// WindowOptions in one column without a Set phase: up and down pick an option, left and
    /// right change its value at once. Each row shows its label from labels, not the option name.
    /// </summary>
    class WindowFastOptions : WindowOptions
    {
        /// <summary>
        /// The option under the cursor.
        /// </summary>
        public Option Option { get { return Options[Index]; } }

        public WindowFastOptions(Game game, int x, int y, int width, int height, int columnWidth, int rowHeight, int rows, List<Option> options, List<string> labels)
            : base(game, x, y, width, height, columnWidth, rowHeight, 1, rows, options)
        {
            commands = new List<string>(labels);
        }

        public void Plus()
        {
            Option.Plus();
            Refresh();
        }

        public void Minus()
        {
            Option.Minus();
            Refresh();
        }

        protected override void UpdateInput()
        {
            if (Active && !DisabledInput)
            {
                // Key repeat, as in WindowOptions' Set phase.
                if (PrineFen.Input.Repeat(PrineFen.Command.Right, playerIndex))
                {
                    Plus();
                    return;
                }
                if (PrineFen.Input.Repeat(PrineFen.Command.Left, playerIndex))
                {
                    Minus();
                    return;
                }
            }
            base.UpdateInput();
        }
    }
}

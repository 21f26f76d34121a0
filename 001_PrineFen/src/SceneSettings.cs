/*
 * Shows the game options in one centered list that the player adjusts with clicks or the mouse
 * wheel; the options are applied every frame and a save is requested on leaving.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PrineFen
{
    class SceneSettings : SceneBase {
        private enum Phase { Settings }
        private Phase phase;
        private WindowFastOptions optionsWindow;

        public SceneSettings(Game game): base(game) {
            title = "Options";
        }

        public override void Initialize() {
            base.Initialize();
            List<string> options = new List<string>();
            foreach (Option o in ((Hartacon)Game).gameOptions.options) options.Add(o.name);
            // Each option gets a 30 pixel row, so the window is 480 wide and 30 times the option
            // count tall: 6 options make it 180.
            optionsWindow = new WindowFastOptions(Game, 0, 0, 480, ((Hartacon)Game).gameOptions.options.Count * 30, 480, 
                                    30, ((Hartacon)Game).gameOptions.options.Count, ((Hartacon)Game).gameOptions.options, options);
            optionsWindow.Initialize();
            optionsWindow.Center();
            optionsWindow.HideIndicatorWhenNotActive();
            optionsWindow.Show();
            Windows.Add(optionsWindow);
            StartPhaseSettings();
        }

        public override void SceneUpdate(GameTime gameTime) {
            base.SceneUpdate(gameTime);
            switch(phase) {
                case Phase.Settings:UpdatePhaseSettings(gameTime); break;
            }
        }

        private void StartPhaseSettings() {
            phase = Phase.Settings;
            optionsWindow.Active = true;

            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            CommandHelpListAdd(new CommandHelp(dLeftRight, "Change", Command.Right, Command.Left));
            CommandHelpListAdd(new CommandHelp(scroll, "Change", Command.Right, Command.Left));
        }

        private void UpdatePhaseSettings(GameTime gameTime) {
            // At most one input per frame: left click or wheel down lowers the selected option,
            // right click or wheel up raises it. Options and fullscreen are then applied on every
            // frame, including the one in which B exits.
            if (Input.Trigger(Command.B)||Click(Command.B)) {
                Exit();
                ((Hartacon)Game).RequestSave();
            } else if (Click(Command.Left)||Input.MouseScrollDown()) {
                optionsWindow.Minus();
            } else if (Click(Command.Right)||Input.MouseScrollUp()) {
                optionsWindow.Plus();
            }
            ((Hartacon)Game).ApplyOptions();
            ((Hartacon)Game).CheckFullscreen(gameTime);
        }
    }
}

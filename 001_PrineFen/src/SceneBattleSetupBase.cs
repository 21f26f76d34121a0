/*
 * Shared base for battle-setup scenes: it holds the party slots and battle options alongside the
 * setup windows, and RefreshFrame copies into the frame window six flags saying which slots hold a
 * party.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace PrineFen {
    abstract class SceneBattleSetupBase : SceneBase {
        #region Public Fields
        public PartyBattleInfo[] partySlots;
        public BattleOptions battleOptions;
        #endregion

        #region Protected Fields
        protected SceneBase parentScene;
        protected WindowCommand commandWindow;
        protected WindowBattleSetupFrame frameWindow;
        protected List<WindowPartyBattleInfo> partyBattleInfoWindows;
        protected WindowPartySelect partySelectWindow;
        protected WindowPlayers playersWindow;
        protected WindowFastOptions optionsWindow;
        protected WindowMap mapWindow;
        #endregion

        #region Constructors
        /// <summary>
        /// Scene base constructor.
        /// </summary>
        protected SceneBattleSetupBase(Game game) : base(game) { }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Needs frameWindow set and at least six partySlots entries before it runs; the flags are
        /// written first so Refresh draws the updated state.
        /// </summary>
        protected void RefreshFrame() {
            for (int i = 0; i < 6; i++) {
                frameWindow.available[i] = (partySlots[i].party != null);
            }
            frameWindow.Refresh();
        }
        #endregion
    }
}

/*
 * Runs the screen where a party member's stats are raised by spending that character's own points
 * (up) and the campaign's shared pool (GUP). Right and Left adjust a pending per-stat increment,
 * and usedUP and usedGUP track what that increment costs; nothing touches the character until
 * Confirm applies it. SceneUpdate sends input to the Stats or Confirm phase. Switching character
 * or leaving while increments are pending stores the requested Action and opens a Leave/Cancel
 * dialog. Only after Leave does the action run, and it drops the pending changes.
 */
using ValsaRel;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace PrineFen {

class SceneDevelopment : SceneBase {
    // constants
    enum Phase {
        Stats,
        Confirm
    }
    enum Action {
		Exit,
		Next,
		Prev
	}
	// instance data
    Phase phase;
	/// <summary>
	/// Remembers which navigation the confirm dialog will carry out if Leave is chosen.
	/// </summary>
	Action action;
	WindowCharacterSelectH characterSelectWindow;
	WindowDevelopmentS developmentWindow;
    WindowConfirm confirmWindow;
    Party party;
	Campaign campaign;
	SceneBase parent;
	int characterIndex;
    /// <summary>
    /// Holds nine pending increments, one per stat, indexed like developmentWindow.Index;
    /// InitializeCostsAndIncrements sets it, and the constructor calls that before Initialize so
    /// RefreshData never sees null.
    /// </summary>
    int[] increments = null;
    /// <summary>
    /// Points drawn from the character's own up, so usedUP never exceeds CurrentCharacter.up.
    /// </summary>
    int usedUP = 0;
    int usedGUP = 0;

	// properties
	Character CurrentCharacter {
		get { return party.characters[characterIndex]; }
	}
    /// <summary>
    /// Without a campaign the shared pool counts as 0, so every cost falls on up and usedGUP stays
    /// 0; the confirm step therefore never subtracts from a null campaign.
    /// </summary>
    int GUP {
		get {
			if (campaign == null) return 0; 
			return campaign.gup;
		}
	}

    // constructors
    public SceneDevelopment(Game game, Campaign campaign, Party party, int characterIndex, SceneBase parent) : base(game) {
		title = "Character Development";
        this.campaign = campaign;
        this.party = party;
        this.characterIndex = characterIndex;
		this.parent = parent;

		InitializeCostsAndIncrements();
	}

    public override void Initialize() {
		base.Initialize();
		
		// character select window
        characterSelectWindow = new WindowCharacterSelectH(Game, 24, 96, 6, party);
        characterSelectWindow.Initialize();
		characterSelectWindow.Index = characterIndex;
		characterSelectWindow.LoadSideButtonsBumpers();
        Windows.Add(characterSelectWindow);
		
		developmentWindow = new WindowDevelopmentS(Game, 336, 204);
        developmentWindow.Initialize();
		developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
        Windows.Add(developmentWindow);

		confirmWindow = new WindowConfirm(Game, 0, 0, 300, new List<string>(new string[1] { "There are uncommitted changes."} ), new List<string>(new string[2] { "Leave", "Cancel" }));
		confirmWindow.Initialize();
		confirmWindow.Center();
		Windows.Add(confirmWindow);
		
		StartPhaseStats();
    }

    void InitializeCostsAndIncrements() {
		increments = new int[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
		usedUP = 0;
		usedGUP = 0;
	}

    public override void SceneUpdate(GameTime gameTime) {
        base.SceneUpdate(gameTime);

		switch (phase) {
            case Phase.Stats: UpdatePhaseStats(); break;
            case Phase.Confirm: UpdatePhaseConfirm(); break;
		}
    }

    void StartPhaseStats() {
        phase = Phase.Stats;
		developmentWindow.Active = true;
		ClearCommandHelp();
		CommandHelpListAdd(new CommandHelp(CommandHelpImages.b, "Back", Command.B));
		CommandHelpListAdd(new CommandHelp(CommandHelpImages.a, "Confirm", Command.A));
		CommandHelpListAdd(new CommandHelp(CommandHelpImages.lbrb, "Change Character", Command.RB, Command.LB));
		CommandHelpListAdd(new CommandHelp(CommandHelpImages.dLeftRight, "Change", Command.Right, Command.Left));
		CommandHelpListAdd(new CommandHelp(CommandHelpImages.scroll, "Change", Command.Right, Command.Left));
	}
	
	/// <summary>
	/// RB calls PrevCharacter and LB calls NextCharacter; with no pending increments they switch at
	/// once, otherwise the confirm dialog opens.
	/// </summary>
	void UpdatePhaseStats() {
		if (Input.Trigger(Command.RB) || Click(Command.RB)) {
			if (TotalIncrements() == 0) PrevCharacter();
			else {
				action = Action.Prev;
				StartPhaseConfirm();
			}
		}
		else if (Input.Trigger(Command.LB) || Click(Command.LB)) {
			if (TotalIncrements() == 0) NextCharacter();
			else {
                action = Action.Next;
				StartPhaseConfirm();
			}
		}
        else if (Input.Trigger(Command.B) || Click(Command.B)) {
            if (TotalIncrements() == 0) Exit();
            else {
                action = Action.Exit;
                StartPhaseConfirm();
            }
        }
        else if (Input.Trigger(Command.A) || developmentWindow.SelectionClick || Click(Command.A)) {
            // Commits the pending increments and spent up, then takes the borrowed GUP from the
            // campaign; the reset afterwards makes a second press commit nothing.
            CurrentCharacter.ApplyDevelopment(increments, usedUP);
			if (usedGUP > 0) {
				campaign.gup -= usedGUP;
			}
			InitializeCostsAndIncrements();
            developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
            characterSelectWindow.Refresh();
        }
        else if (Input.Repeat(Command.Right) || Click(Command.Right) || Input.MouseScrollUp()) {
            // Allows a step only if the up and GUP still free cover this stat's cost.
            if (CurrentCharacter.up + GUP - usedUP - usedGUP >= GameValues.STAT_COSTS[developmentWindow.Index]) {
                int x = CurrentCharacter.GetStat(developmentWindow.Index) + increments[developmentWindow.Index];
                // The step grows with the stat's running value: with factor 0.1, a value of 120
                // and a base step of 5, the step is max(5, 12) = 12.
                int y = System.Math.Max(GameValues.STAT_INCREMENTS[developmentWindow.Index], (int) (x * GameValues.MIN_INCREMENT));
                increments[developmentWindow.Index] += y;
				// Pays from up first and takes only the shortfall from GUP: a cost of 3 with 1 up
				// left uses 1 up and 2 GUP.
				int upUsed = System.Math.Min(CurrentCharacter.up - usedUP, GameValues.STAT_COSTS[developmentWindow.Index]);
				int gupUsed = GameValues.STAT_COSTS[developmentWindow.Index] - upUsed;
				usedUP += upUsed;
				usedGUP += gupUsed;
				developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
            }
        }
        else if (Input.Repeat(Command.Left) || Click(Command.Left) || Input.MouseScrollDown()) {
            if (increments[developmentWindow.Index] > 0) {
                int x = CurrentCharacter.GetStat(developmentWindow.Index) + increments[developmentWindow.Index];
                // This reverses the rising step: with factor 0.1 and x = 132, 132 - 132/1.1 = 12,
                // which is the amount just added; at small values the base step is used.
                int y = System.Math.Max(GameValues.STAT_INCREMENTS[developmentWindow.Index], (int) (x - x / (GameValues.MIN_INCREMENT + 1)));
                increments[developmentWindow.Index] -= y;
				// Refunds GUP before up, the reverse of the spending order: a cost of 3 with 2 GUP
				// in use returns 2 GUP and 1 up.
				int gupReturned = System.Math.Min(GameValues.STAT_COSTS[developmentWindow.Index], usedGUP);
				int upReturned = GameValues.STAT_COSTS[developmentWindow.Index] - gupReturned;
				usedUP -= upReturned;
				usedGUP -= gupReturned;
				developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
            }
        }
    }

    void NextCharacter() {
		InitializeCostsAndIncrements();
        // Adding Count before subtracting keeps the modulo non-negative: index 0 of 4 becomes
        // (0+4-1)%4 = 3. The select window's index moves the same way.
        characterIndex = (characterIndex + party.characters.Count - 1) % party.characters.Count;
        characterSelectWindow.Index = (characterSelectWindow.Index + party.characters.Count - 1) % party.characters.Count;
        developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
    }

    void PrevCharacter() {
        InitializeCostsAndIncrements();
        characterIndex = (characterIndex + party.characters.Count + 1) % party.characters.Count;
        characterSelectWindow.Index = (characterSelectWindow.Index + party.characters.Count + 1) % party.characters.Count;
        developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
    }

    void StartPhaseConfirm() {
		phase = Phase.Confirm;
		Overlay(OverlayZ);
		confirmWindow.Show();
		confirmWindow.Active = true;
		ResetCommandHelp();
	}
	
	void UpdatePhaseConfirm() {
		if (Input.Trigger(Command.B) || Click(Command.B)) {
			confirmWindow.Hide();
			confirmWindow.Active = false;
			HideOverlay();
			StartPhaseStats();
		}
		// Index 1 is "Cancel" and returns to Stats with the pending increments intact; "Leave"
		// runs the stored action.
		if (Input.Trigger(Command.A) || confirmWindow.SelectionClick || Click(Command.A)) {
			if (confirmWindow.Index == 1) {
				confirmWindow.Hide();
				confirmWindow.Active = false;
				HideOverlay();
				StartPhaseStats();
			}
			else {
				switch (action) {
                    case Action.Exit: Exit(); break;
					case Action.Next:
						confirmWindow.Hide();
						confirmWindow.Active = false;
						HideOverlay();
						StartPhaseStats();
						// The switch comes after StartPhaseStats, and NextCharacter clears the
						// increments, so the unconfirmed changes are dropped.
						NextCharacter();
						break;
					case Action.Prev:
						confirmWindow.Hide();
						confirmWindow.Active = false;
						HideOverlay();
						StartPhaseStats();
						PrevCharacter();
						break;
				}
			}
		}
	}

    /// <summary>
    /// A sum of zero counts as no pending changes, so navigation skips the confirm dialog.
    /// </summary>
    int TotalIncrements() {
        int result = 0;
        for (int i = 0; i < 9; i++) result += increments[i];
        return result;
    }

	public override void Exit() {
		base.Exit();
		
		// Lets the parent scene redraw with any committed stats and the reduced GUP.
		parent.Refresh();
	}
}

}

/*
 * Lets the player pick characters to hire from a recruit list while a gold window previews the
 * money left. The player then confirms the purchase, and copies of the picks are handed to the
 * parent scene. The scene alternates between a selection phase and a confirmation phase. Picks
 * live in selectedCharacters, which is also passed to the select window. Party gold is charged
 * only when the player confirms.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ValsaRel;

namespace PrineFen
{
	class SceneRecruitment : SceneBase
	{
		private enum Phase
		{
			Confirm,
			RecruitSelection
		}

		private Phase phase;

		private SceneBase parent;
		private Party party;

		/// <summary>
		/// List shown for hiring. Sorting reorders it in place, so with the second constructor the
		/// database's own recruit list is reordered.
		/// </summary>
		private List<Character> recruits;
		/// <summary>
		/// Picks for this visit; their summed Cost is charged on confirm.
		/// </summary>
		private List<Character> selectedCharacters;

		private SortCriterium sortCriterium;

		private WindowRecruitInfo recruitInfoWindow;
		private WindowConfirm confirmWindow;
		private WindowRecruitSelect recruitSelectWindow;
		private WindowGold goldWindow;
		private WindowOrder sortWindow;

		/// <summary>
		/// The caller supplies the candidate list, and Level is the starting sort.
		/// </summary>
		public SceneRecruitment(Game game, SceneBase parent, Party party, List<Character> recruits) : base(game)
		{
			title = "Academy";

			this.party = party;
			this.parent = parent;
			this.recruits = recruits;

			selectedCharacters = new List<Character>();
			sortCriterium = SortCriterium.Level;
		}

		/// <summary>
		/// Candidates come from the game database, and Level is the starting sort.
		/// </summary>
		public SceneRecruitment(Game game, SceneBase parent, Party party) : base(game)
		{
			title = "Recruitment";

			this.party = party;
			this.parent = parent;

			recruits = ((Hartacon)game).db.recruits;

			selectedCharacters = new List<Character>();
			sortCriterium = SortCriterium.Level;
		}

		public override void Initialize()
		{
			base.Initialize();

			recruitSelectWindow = new WindowRecruitSelect(
				Game,
				48,
				120,
				recruits,
				party,
				selectedCharacters);
			recruitSelectWindow.Initialize();
			recruitSelectWindow.LoadSideButtonsBumpers();
			Windows.Add(recruitSelectWindow);

			// Built with the recruit highlighted at start; UpdatePhaseRecruitSelection reassigns
			// it each frame.
			recruitInfoWindow = new WindowRecruitInfo(
				Game,
				556,
				120,
				recruitSelectWindow.Recruit,
				party);
			recruitInfoWindow.Initialize();
			recruitInfoWindow.LoadSideButtonsTriggers();
			Windows.Add(recruitInfoWindow);

			// Starts with the party's full gold. Whenever the selection changes it is set to party
			// gold minus the selection cost.
			goldWindow = new WindowGold(
				Game,
				556,
				528,
				party.gold);
			goldWindow.Initialize();
			Windows.Add(goldWindow);

			confirmWindow = new WindowConfirm(
				Game,
				0,
				0,
				400,
				new List<string> { "Are you sure?" },
				new List<string> { "Yes", "No" }
				);
			confirmWindow.Initialize();
			confirmWindow.Center();
			Windows.Add(confirmWindow);

			sortWindow = new WindowOrder(
				Game,
				760,
				528,
				144,
				24,
				sortCriterium);
			sortWindow.Initialize();
			sortWindow.Show();
			Windows.Add(sortWindow);

			StartPhaseRecruitSelection();
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);

			switch (phase)
			{
				case Phase.RecruitSelection:
					UpdatePhaseRecruitSelection();
					break;
				case Phase.Confirm:
					UpdatePhaseConfirm();
					break;
			}
		}
		private void StartPhaseRecruitSelection()
		{
			phase = Phase.RecruitSelection;

			recruitSelectWindow.Active = true;

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details", Command.RT, Command.LT));
			CommandHelpListAdd(new CommandHelp(lbrb, "Prev/Next", Command.RB, Command.LB));
			CommandHelpListAdd(new CommandHelp(x, "Sort", Command.X));
			CommandHelpListAdd(new CommandHelp(y, "Recruit", Command.Y));
		}
		private void UpdatePhaseRecruitSelection()
		{
			recruitInfoWindow.Character = recruitSelectWindow.Recruit;

			if (Input.Trigger(Command.A) ||
				recruitSelectWindow.SelectionClick ||
				Click(Command.A))
			{
				// A pick is added only if its class is not unavailable, it is not already in the
				// party or the selection, and it fits the gold left. Example: with 500 gold and
				// 300 already selected, a recruit costing 250 gives 550 > 500, so nothing is
				// added.
				if (!GameValues.unavailableClasses.Contains(recruitSelectWindow.Recruit.characterClass.id) &&
				    !party.HasCharacter(recruitSelectWindow.Recruit) &&
				    !selectedCharacters.Contains(recruitSelectWindow.Recruit) &&
				    RecruitsCost() + recruitSelectWindow.Recruit.Cost <= party.gold)
				{
					selectedCharacters.Add(recruitSelectWindow.Recruit);

					goldWindow.Gold = party.gold - RecruitsCost();

					recruitSelectWindow.Refresh();
				}
				else if (selectedCharacters.Contains(recruitSelectWindow.Recruit))
				{
					selectedCharacters.Remove(recruitSelectWindow.Recruit);

					goldWindow.Gold = party.gold - RecruitsCost();

					recruitSelectWindow.Refresh();
				}
			}
			else if (Input.Trigger(Command.X) || Click(Command.X))
			{
				// Advances the criterion by casting to int and wrapping modulo 3, so it cycles
				// through SortCriterium values 0, 1 and 2; from 2 it wraps to 0.
				sortCriterium = (SortCriterium)(((int)sortCriterium + 1) % 3);
				
				// Sorts the recruits list in place, then Refresh redraws the select window in the
				// new order.
				switch (sortCriterium)
				{
					case SortCriterium.Rank:
						recruits.Sort(Character.SortByRank);
						break;
					case SortCriterium.Level:
						recruits.Sort(Character.SortByLevel);
						break;
					case SortCriterium.Class:
						recruits.Sort(Character.SortByClass);
						break;
				}

				recruitSelectWindow.Refresh();
				sortWindow.SortCriterium = sortCriterium;
			}
			else if (Input.Trigger(Command.Y) || Click(Command.Y))
			{
				// Y opens the confirm dialog even with an empty selection; confirming then charges
				// 0 and passes an empty list.
				recruitSelectWindow.Active = false;
				StartPhaseConfirm();
			}
			else if (Input.Trigger(Command.LT) || Input.Trigger(Command.RT) ||
					 Click(Command.LT) || Click(Command.LT) ||
					 Click(Command.RT))
			{
				recruitInfoWindow.SwitchDetails();
			}
			else if (Click(Command.LB))
			{
				recruitSelectWindow.PrevPage();
			}
			else if (Click(Command.RB))
			{
				recruitSelectWindow.NextPage();
			}
			else if (Input.Trigger(Command.B) || Click(Command.B))
			{
				Exit();
			}
		}
		private void StartPhaseConfirm()
		{
			phase = Phase.Confirm;

			confirmWindow.Show();
			Overlay(OverlayZ);
			confirmWindow.Active = true;

			ResetCommandHelp();
		}
		private void UpdatePhaseConfirm()
		{
			// B and No both close the dialog and return to selection with the picks kept; Yes
			// recruits and leaves the scene.
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				confirmWindow.Active = false;
				confirmWindow.Visible = false;
				HideOverlay();
				StartPhaseRecruitSelection();
			}
			else if (Input.Trigger(Command.A) || confirmWindow.SelectionClick || Click(Command.A))
			{
				switch (confirmWindow.Index)
				{
					case 0:
						RecruitCharacters();
						Exit();
						break;
					case 1:
						confirmWindow.Active = false;
						confirmWindow.Hide();
						HideOverlay();
						StartPhaseRecruitSelection();
						break;
				}
			}
		}

		/// <summary>
		/// Sums Cost over selectedCharacters; the result is 0 when nothing is selected.
		/// </summary>
		private int RecruitsCost()
		{
			int cost = 0;

			foreach (Character c in selectedCharacters)
			{
				cost += c.Cost;
			}

			return cost;
		}

		private void RecruitCharacters()
		{
			// Charges the total first. Duplicates are then passed to the parent, so the objects in
			// recruits are not the ones given to parent.Recruit.
			party.gold -= RecruitsCost();

			List<Character> duplicates = new List<Character>();

			foreach (Character c in selectedCharacters)
			{
				duplicates.Add(c.Duplicate());
			}

			parent.Recruit(duplicates);
		}
	}
}

/*
 * Lets the player buy skills for one party member at a time, paying from the campaign's gup pool.
 * A horizontal character selector, a status window, the shop list and a skill detail window are
 * kept in step with characterIndex and with the shop's highlighted skill on every frame. Buying
 * goes through a confirm dialog. On Yes the character learns the skill, the returned cost is taken
 * from the campaign and the windows are refreshed. Leaving the scene also refreshes the parent
 * scene.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ValsaRel;

namespace PrineFen
{
	class SceneSkillsShop : SceneBase
	{
		private enum Phase
		{
			ShopSkills,
			Confirm
		}

		private Party party;
		private Campaign campaign;
		private int characterIndex;
		private Phase phase;
		private WindowCharacterSelectH characterSelectWindow;
		private WindowCharacterStatusSkillsShop characterInfoWindow;
		private WindowSkillsShop skillsShopWindow;
		private WindowConfirm confirmWindow;
		private WindowSkillInfo skillInfoWindow;
		private WindowGUp gUpWindow;
		private SceneBase parent;
		
		#region Propierties

		/// <summary>
		/// Null when the party is empty; otherwise the member at characterIndex.
		/// </summary>
		private Character CurrentCharacter
		{
			get
			{
				if (party.characters.Count > 0)
				{
					return party.characters[characterIndex];
				}

				return null;
			}
		}
		/// <summary>
		/// Gup available to spend; reads 0 when there is no campaign.
		/// </summary>
		private int GUp
		{
			get
			{
				if (campaign == null)
				{
					return 0;
				}

				return campaign.gup;
			}
		}
		#endregion

		#region Methods

		public SceneSkillsShop(
			Game game,
			Campaign campaign,
			Party party,
			int characterIndex,
			SceneBase parent)
			: base(game)
		{
			this.party = party;
			this.campaign = campaign;
			this.characterIndex = characterIndex;
			title = "Skills Shop";
			this.parent = parent;
		}

		public override void Initialize()
		{
			base.Initialize();

			characterSelectWindow = new WindowCharacterSelectH(
				Game,
				36,
				96,
				5,
				party);
			characterSelectWindow.Initialize();
			// Sets the selector to the starting member so it matches the CurrentCharacter used by
			// the windows below.
			characterSelectWindow.Index = characterIndex;
			characterSelectWindow.LoadSideButtonsBumpers();
			Windows.Add(characterSelectWindow);

			characterInfoWindow = new WindowCharacterStatusSkillsShop(
				Game,
				36,
				204,
				CurrentCharacter);
			characterInfoWindow.Initialize();
			Windows.Add(characterInfoWindow);

			skillsShopWindow = new WindowSkillsShop(
				Game,
				336,
				204,
				campaign,
				CurrentCharacter);
			skillsShopWindow.Initialize();
			skillsShopWindow.LoadSideButtons();
			Windows.Add(skillsShopWindow);

			skillInfoWindow = new WindowSkillInfo(
				Game,
				660,
				204);
			skillInfoWindow.Initialize();
			skillInfoWindow.showSp = true;
			Windows.Add(skillInfoWindow);

			confirmWindow = new WindowConfirm(
				Game,
				300,
				400,
				400,
				new List<string> { "Are you sure?" },
				new List<string> { "Yes", "Cancel" });
			confirmWindow.Initialize();
			confirmWindow.Center();
			Windows.Add(confirmWindow);

			gUpWindow = new WindowGUp(
				Game,
				1060,
				96,
				GUp);
			gUpWindow.Initialize();
			Windows.Add(gUpWindow);

			StartShopSkills();
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);

			// Copies the current gup into its window every frame, so a purchase shows up without
			// an explicit refresh.
			gUpWindow.GUp = GUp;

			switch (phase)
			{
				case Phase.ShopSkills:
					UpdateShopSkills(gameTime);
					break;
				case Phase.Confirm:
					UpdateConfirm();
					break;
			}
		}
		private void StartShopSkills()
		{
			phase = Phase.ShopSkills;

			skillsShopWindow.Active = true;
			
			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(lbrb, "Change Character", Command.RB, Command.LB));
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Change Category", Command.Right, Command.Left));
		}
		private void UpdateShopSkills(GameTime gameTime)
		{
			// Both detail windows follow the shop's highlighted skill each frame.
			characterInfoWindow.Skill = skillsShopWindow.Skill;
			
			skillInfoWindow.Skill = skillsShopWindow.Skill;

			// With no character, weapon data for id 0 and class id -1 are passed instead.
			if (CurrentCharacter != null)
			{
				skillInfoWindow.Weapon = ((Hartacon)Game).db.WeaponData(CurrentCharacter.Weapon.id);
				skillInfoWindow.ClassId = CurrentCharacter.characterClass.id;
			}
			else
			{
				skillInfoWindow.Weapon = ((Hartacon)Game).db.WeaponData(0);
				skillInfoWindow.ClassId = -1;
			}

			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				Exit();
			}
			else if (Input.Trigger(Command.A) || skillsShopWindow.SelectionClick || Click(Command.A))
			{
				// The dialog opens only if the character passes CanBuySkill with the current gup;
				// with no character, A does nothing.
				if (CurrentCharacter != null && CurrentCharacter.CanBuySkill(skillsShopWindow.Skill, GUp))
				{
					skillsShopWindow.Active = false;
					StartConfirm();
				}
			}
			else if (Input.Repeat(Command.RB) || Click(Command.RB))
			{
				if (party.characters.Count > 0)
				{
					// Repeat lets a held bumper keep stepping. Moving forward wraps modulo the
					// party size, so index 3 of 4 goes to 0.
					characterIndex = (characterIndex + 1) % party.characters.Count;
					characterInfoWindow.Character = party.characters[characterIndex];
					skillsShopWindow.Character = party.characters[characterIndex];
					characterSelectWindow.Index = characterIndex;
				}
			}
			else if (Input.Repeat(Command.LB) || Click(Command.LB))
			{
				if (party.characters.Count > 0)
				{
					// Adding the count before subtracting keeps the value non-negative before the
					// modulo: index 0 of 4 becomes (0+4-1)%4 = 3.
					characterIndex = (characterIndex + party.characters.Count - 1) % party.characters.Count;
					characterInfoWindow.Character = party.characters[characterIndex];
					skillsShopWindow.Character = party.characters[characterIndex];
					characterSelectWindow.Index = characterIndex;
				}
			}
			else if (Click(Command.Right))
			{
				skillsShopWindow.NextCategory();
			}
			else if (Click(Command.Left))
			{
				skillsShopWindow.PrevCategory();
			}
		}
		private void StartConfirm()
		{
			// The shop window stays visible but inactive while the dialog has focus over the
			// overlay.
			phase = Phase.Confirm;
			Overlay(OverlayZ);
			confirmWindow.Show();
			confirmWindow.Active = true;
		}
		private void UpdateConfirm()
		{
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				confirmWindow.Active = false;
				confirmWindow.Hide();
				HideOverlay();
				StartShopSkills();
			}
			else if (Input.Trigger(Command.A) || confirmWindow.SelectionClick || Click(Command.A))
			{
				switch (confirmWindow.Index)
				{
					case 0:
						// LearnSkill returns the cost, which is taken from the campaign's gup.
						// Without a campaign the skill is still learned and nothing is deducted.
						int cost = CurrentCharacter.LearnSkill(skillsShopWindow.Skill);

						if (campaign != null)
						{
							campaign.gup -= cost;
						}

						characterInfoWindow.Refresh();
						characterSelectWindow.Refresh();
						confirmWindow.Active = false;
						confirmWindow.Hide();
						HideOverlay();
						StartShopSkills();
						break;
					case 1:
						// Cancel, like B, closes the dialog and returns to the shop without
						// buying.
						confirmWindow.Active = false;
						confirmWindow.Hide();
						HideOverlay();
						StartShopSkills();
						break;
				}
			}
		}
		public override void Exit()
		{
			// Base exit runs first, and then the parent is asked to refresh after the changes made
			// here.
			base.Exit();
			parent.Refresh();
		}
		#endregion
	}
}

using Microsoft.Xna.Framework;

namespace PrineFen
{
	/// <summary>
	/// Shows the skills a party member has learned, one character at a time; the bumpers change
	/// the character, as in the skills shop.
	/// </summary>
	class SceneSkills : SceneBase
	{
		private Party party;
		private Campaign campaign;
		private int characterIndex;
		private WindowCharacterSelectH characterSelectWindow;
		private WindowCharacterSkills skillsWindow;
		private WindowSkillInfo skillInfoWindow;
		private SceneBase parent;

		/// <summary>
		/// The campaign may be null (party HQ); it is kept for the same shape as the other party
		/// scenes.
		/// </summary>
		public SceneSkills(Game game, Campaign campaign, Party party, int characterIndex, SceneBase parent)
			: base(game)
		{
			this.party = party;
			this.campaign = campaign;
			this.characterIndex = characterIndex;
			this.parent = parent;
			title = "Skills";
		}

		private Character CurrentCharacter
		{
			get { return party.characters.Count > 0 ? party.characters[characterIndex] : null; }
		}

		public override void Initialize()
		{
			base.Initialize();

			characterSelectWindow = new WindowCharacterSelectH(Game, 36, 96, 5, party);
			characterSelectWindow.Initialize();
			characterSelectWindow.Index = characterIndex;
			characterSelectWindow.LoadSideButtonsBumpers();
			Windows.Add(characterSelectWindow);

			skillsWindow = new WindowCharacterSkills(Game, 336, 204);
			skillsWindow.Initialize();
			skillsWindow.Character = CurrentCharacter;
			skillsWindow.Active = true;
			Windows.Add(skillsWindow);

			skillInfoWindow = new WindowSkillInfo(Game, 660, 204);
			skillInfoWindow.Initialize();
			Windows.Add(skillInfoWindow);

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(lbrb, "Change Character", Command.RB, Command.LB));
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);

			// The info window follows the highlighted skill every frame.
			skillInfoWindow.Skill = skillsWindow.Skill;
			if (CurrentCharacter != null)
			{
				skillInfoWindow.Weapon = ((Hartacon)Game).db.WeaponData(CurrentCharacter.Weapon.id);
				skillInfoWindow.ClassId = CurrentCharacter.characterClass.id;
			}

			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				Exit();
			}
			else if (party.characters.Count > 0 && (Input.Repeat(Command.RB) || Click(Command.RB)))
			{
				characterIndex = (characterIndex + 1) % party.characters.Count;
				SelectCharacter();
			}
			else if (party.characters.Count > 0 && (Input.Repeat(Command.LB) || Click(Command.LB)))
			{
				characterIndex = (characterIndex + party.characters.Count - 1) % party.characters.Count;
				SelectCharacter();
			}
		}

		private void SelectCharacter()
		{
			characterSelectWindow.Index = characterIndex;
			skillsWindow.Character = CurrentCharacter;
			skillsWindow.Index = 0;
		}
	}
}

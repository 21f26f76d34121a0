using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PrineFen
{
	//---------------
	// Campaign Setup
	//---------------
	// A new campaign: the difficulty, then the starting recruits from the campaign's setup pool,
	// then the campaign itself, which takes the place of the slot list below.
	public class SceneCampaignSetup : SceneBase
	{
		private enum Phase { Difficulty, Recruitment }

		Phase phase;
		Campaign campaign;
		WindowCampaignDifficultySelect difficultyWindow;

		public SceneCampaignSetup(Game game)
			: base(game)
		{
			title = "New Campaign";
		}

		public override void Initialize()
		{
			base.Initialize();

			campaign = new Campaign(Game);
			campaign.LoadContent(Game, Game.Content);

			difficultyWindow = new WindowCampaignDifficultySelect(Game, 0, 0);
			difficultyWindow.Initialize();
			difficultyWindow.Center();
			Windows.Add(difficultyWindow);

			StartPhaseDifficulty();
		}

		public override void Show()
		{
			base.Show();
			// Back from the recruitment: the campaign is set up and begins once the party has units.
			if (phase == Phase.Recruitment)
			{
				if (campaign.party.characters.Count > 0)
				{
					campaign.Setup(difficultyWindow.Index);
					((Hartacon)Game).CloseParentScene();
					((Hartacon)Game).SwitchScene(this, new SceneCampaign(Game, campaign));
				}
				else
				{
					StartPhaseDifficulty();
				}
			}
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);
			if (phase == Phase.Difficulty)
			{
				UpdatePhaseDifficulty();
			}
		}

		private void StartPhaseDifficulty()
		{
			phase = Phase.Difficulty;
			difficultyWindow.Show();
			difficultyWindow.Active = true;
			ResetCommandHelp();
		}

		private void UpdatePhaseDifficulty()
		{
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				Exit();
			}
			else if ((Input.Trigger(Command.A) || difficultyWindow.SelectionClick || Click(Command.A)) && difficultyWindow.CurrentItemEnabled)
			{
				difficultyWindow.Active = false;
				phase = Phase.Recruitment;
				((Hartacon)Game).OpenScene(this, new SceneRecruitment(Game, this, campaign.party, campaign.setupRecruits));
			}
		}

		public override void Recruit(List<Character> recruits)
		{
			foreach (Character character in recruits)
			{
				campaign.party.AddCharacter(character);
			}
		}
	}
}

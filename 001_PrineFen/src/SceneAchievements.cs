/*
 * Shows the achievement list with an info window below it. The constructor asks Steam for current
 * stats. Each browse update passes the selected achievement to the info window. Once
 * Program.userStatsReceived is set, it copies each achievement's achieved flag from Steam into the
 * database entries and refreshes the list. Pressing B leaves the scene.
 */
using Microsoft.Xna.Framework;

namespace PrineFen
{
	//---------------
	// Achievements
	//---------------
	// Shows the player achievements.
	class SceneAchievements : SceneBase
	{
		Phase phase;
		WindowAchievements achievementsWindow;
		WindowAchievementInfo achievementInfoWindow;

		public SceneAchievements(Game game)
			: base(game)
		{
			title = "Achievements";
			// The reply is handled later in UpdatePhaseBrowse, once Program.userStatsReceived is
			// set.
			Steamworks.SteamUserStats.RequestCurrentStats();
		}

		//---------------
		// Init
		//---------------
		public override void Initialize()
		{
			base.Initialize();
			System.Collections.Generic.List<string> categories = new System.Collections.Generic.List<string>();
			categories.Add("Gameplay");
			categories.Add("Database");
			categories.Add("Info");
			achievementsWindow = new WindowAchievements(Game, 48, 240);
			achievementsWindow.Initialize();
			achievementsWindow.CenterH();
			Windows.Add(achievementsWindow);
			achievementInfoWindow = new WindowAchievementInfo(Game, 48, 368);
			achievementInfoWindow.Initialize();
			achievementInfoWindow.CenterH();
			achievementInfoWindow.title = "INFO";
			Windows.Add(achievementInfoWindow);
			// Both windows must exist before this, since it shows and activates the list.
			StartPhaseBrowse();
		}

		//---------------
		// Update
		//---------------
		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);
			switch (phase)
			{
				case Phase.Browse:
					UpdatePhaseBrowse();
					break;
			}
		}

		//---------------
		// Phase Browse
		//---------------
		void StartPhaseBrowse()
		{
			phase = Phase.Browse;
			achievementsWindow.Show();
			achievementsWindow.Active = true;
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
		}

		void UpdatePhaseBrowse()
		{
			// Set every frame so the info window follows the cursor.
			achievementInfoWindow.Achievement = achievementsWindow.SelectedAchievement;
			if (Program.userStatsReceived)
			{
				// The flag is cleared first, so the Steam query and refresh run once per received
				// batch.
				Program.userStatsReceived = false;
				bool achieved;
				foreach (ValsaRel.AchievementData achievement in ((Hartacon)Game).db.achievements)
				{
					Steamworks.SteamUserStats.GetAchievement(achievement.id, out achieved);
					// Overwrites the database entry's flag with the value Steam reports.
					achievement.achieved = achieved;
				}
				achievementsWindow.Refresh();
			}
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				Exit();
			}
		}

		//---------------
		// Phase Enumerator
		//---------------
		enum Phase
		{
			Browse
		};
	}
}

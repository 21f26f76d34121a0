using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using ValsaRel;
using Xunit;

namespace PrineFen.Tests
{
	/// <summary>
	/// Quick Battle from the main menu: SceneBattleSetupHost's parties and controls, then
	/// SceneBattle played by the AI to its results and back to the setup.
	/// </summary>
	[Collection("Game")]
	public class BattleTests
	{
		readonly GameFixture fixture;
		readonly Hartacon game;

		public BattleTests(GameFixture fixture)
		{
			this.fixture = fixture;
			game = fixture.Game;
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
		}

		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
		}

		static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		/// <summary>
		/// Holds the key down for one frame, as SDL's key events would.
		/// </summary>
		void Press(Keys key)
		{
			fixture.PressKey(key);
		}

		SceneBattleSetupHost OpenSetup(int units, params int[] alliances)
		{
			SceneBattleSetupHost setup = null;
			fixture.Invoke(() =>
			{
				game.gameOptions.displaySetupHelp = false;
				setup = new SceneBattleSetupHost(game, StartTests.TopScene(game), GameMode.Quick, new BelveVik.Room { Host = game.player });
				game.OpenScene(StartTests.TopScene(game), setup);
			});
			fixture.RunUntil(() => StartTests.TopScene(game) == setup && setup.state == SceneState.Active);
			fixture.Invoke(() =>
			{
				setup.BattleOptions.NumCharacters = units;
				setup.BattleOptions.mapId = 0;
				List<Party> parties = game.GetParties(GameMode.Quick);
				PartyBattleInfo[] slots = (PartyBattleInfo[])Field(setup, "partySlots");
				for (int i = 0; i < alliances.Length; i++)
				{
					((WindowSelectable)Field(setup, "frameWindow")).Index = i;
					Call(setup, "AddLocalParty", parties[i]);
					parties[i].partyControl = PartyControl.AI;
					slots[i].allianceId = alliances[i];
				}
			});
			return setup;
		}

		[Fact]
		public void ASetupWithOneAllianceDoesNotStart()
		{
			SceneBattleSetupHost setup = OpenSetup(2, 0, 0);
			Press(Keys.None);
			fixture.Invoke(() => Assert.False(((WindowSelectable)Field(setup, "commandWindow")).IsItemEnabled(4)));
			fixture.Invoke(() => ((WindowSelectable)Field(setup, "commandWindow")).Index = 4);
			Press(Keys.Enter);
			Assert.False(StartTests.TopScene(game) is SceneBattle);
			fixture.ReturnToMainMenu();
		}
	}
}

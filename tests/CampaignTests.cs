using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PrineFen.Tests
{
	/// <summary>
	/// The campaign: a new one set up, saved and loaded back, battle results applied, and the
	/// party and location menus driven by key presses on the real SceneCampaign.
	/// </summary>
	[Collection("Game")]
	public class CampaignTests
	{
		readonly GameFixture fixture;
		readonly Hartacon game;

		public CampaignTests(GameFixture fixture)
		{
			this.fixture = fixture;
			game = fixture.Game;
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
		}

		// A new campaign as SceneCampaignSetup makes it, with the two cheapest recruits.
		Campaign NewCampaign(int difficulty)
		{
			Campaign campaign = new Campaign(game);
			campaign.LoadContent(game, game.Content);
			campaign.Setup(difficulty);
			campaign.setupRecruits.Sort((a, b) => a.Cost - b.Cost);
			for (int i = 0; i < 2; i++)
				campaign.party.AddCharacter(campaign.setupRecruits[i].Duplicate());
			return campaign;
		}

		// Opens the campaign scene over the main menu and runs it until it takes input.
		SceneCampaign Open(Campaign campaign)
		{
			SceneCampaign scene = null;
			fixture.Invoke(() =>
			{
				game.gameOptions.displayCampaignHelp = false;
				scene = new SceneCampaign(game, campaign);
				game.OpenScene(StartTests.TopScene(game), scene);
			});
			fixture.RunUntilActive(scene);
			return scene;
		}

		// One frame of the scene with the key pressed (Enter = A, Back = B), then released.
		static void Press(SceneBase scene, params Keys[] keys)
		{
			foreach (Keys key in keys)
			{
				KeyPress.Press(key);
				scene.Update(new GameTime());
				KeyPress.Press(Keys.None);
				scene.Update(new GameTime());
			}
		}

		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void SetField(object o, string name, object value)
		{
			FieldInfo field = o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
			field.SetValue(o, value is string ? System.Enum.Parse(field.FieldType, (string)value) : value);
		}

		[Fact]
		public void ANewCampaignBeginsAtItsHomeLocation()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(1));
			Location home = campaign.GetLocationById(campaign.homeLocationId);
			Assert.Equal(48, campaign.setupRecruits.Count);
			Assert.Equal(LocationState.Active, home.state);
			Assert.Equal(StageState.Active, home.stages[0].state);
			Assert.Equal(1, home.level);
			// Every other location waits, further from home at a higher level.
			Assert.All(campaign.locations.FindAll(l => l != home), l => Assert.Equal(LocationState.Inactive, l.state));
			Assert.True(campaign.locations[0].level > campaign.locations[8].level);
			SceneCampaign scene = Open(campaign);
			Assert.Same(home, scene.CurrentLocation);
			Assert.Equal(2, campaign.party.characters.Count);
			fixture.ReturnToMainMenu();
		}

		// Campaign, <New>, Easy, the recruitment left with no units: back at the difficulty.
		// Easy again and one recruit: the campaign begins set up once, each dungeon holding the
		// dungeon stages of one roll in order (a second Setup appended a second run).
		[Fact]
		public void ANewCampaignLeftWithoutUnitsIsSetUpOnce()
		{
			SceneBase slots = null;
			fixture.Invoke(() =>
			{
				game.gameOptions.displayCampaignHelp = false;
				slots = new SceneCampaignSavedataSelection(game, SceneCampaignSavedataSelection.Mode.Load, null);
				game.OpenScene(StartTests.TopScene(game), slots);
			});
			fixture.RunUntilActive(slots);
			fixture.Invoke(() => Press(slots, Keys.Enter));
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneCampaignSetup && StartTests.TopScene(game).state == SceneState.Active);
			SceneBase setup = StartTests.TopScene(game);
			fixture.Invoke(() => Press(setup, Keys.Enter));
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneRecruitment && StartTests.TopScene(game).state == SceneState.Active);
			fixture.Invoke(() => Press(StartTests.TopScene(game), Keys.Back));
			fixture.RunUntilActive(setup);
			fixture.Invoke(() => Press(setup, Keys.Enter));
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneRecruitment && StartTests.TopScene(game).state == SceneState.Active);
			// The first recruit, Recruit and "Yes".
			fixture.Invoke(() => Press(StartTests.TopScene(game), Keys.Enter, Keys.Y, Keys.Enter));
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneCampaign && StartTests.TopScene(game).state == SceneState.Active);
			Campaign campaign = (Campaign)Field(StartTests.TopScene(game), "campaign");
			Assert.All(campaign.locations, l => Assert.Equal(game.db.dungeonStages.Take(l.stages.Count - 1), l.stages.Skip(1).Select(s => s.data)));
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void ACampaignSavedAndLoadedBackIsEqual()
		{
			Campaign campaign = null;
			CampaignSavedata saved = null;
			string file = Path.Combine(fixture.SaveDir, "0", "0.sav");
			fixture.Invoke(() =>
			{
				campaign = NewCampaign(2);
				campaign.day = 5;
				campaign.gup = 7;
				campaign.party.name = "Saved";
				saved = new CampaignSavedata(campaign);
				game.campaignsSavedataList.Add(saved);
				file = Path.Combine(fixture.SaveDir, game.player.Id.ToString(), game.player.Id + ".sav");
				if (File.Exists(file))
					File.Delete(file);
				game.RequestSave();
			});
			fixture.RunUntil(() => File.Exists(file));
			fixture.Invoke(() =>
			{
				game.campaignsSavedataList.Clear();
				game.RequestLoad();
			});
			fixture.RunUntil(() => game.campaignsSavedataList.Count > 0);
			fixture.Invoke(() =>
			{
				Campaign loaded = new Campaign(game, game.campaignsSavedataList[0]);
				loaded.LoadContent(game, game.Content);
				CampaignSavedata again = new CampaignSavedata(loaded);
				again.saveTime = saved.saveTime;
				Assert.Equal(Xml(saved), Xml(again));
				for (int i = 0; i < campaign.locations.Count; i++)
					Assert.Equal(campaign.locations[i].stages.ConvertAll(s => s.level), loaded.locations[i].stages.ConvertAll(s => s.level));
				game.campaignsSavedataList.Clear();
			});
		}

		static string Xml(CampaignSavedata savedata)
		{
			StringWriter writer = new StringWriter();
			new XmlSerializer(typeof(CampaignSavedata)).Serialize(writer, savedata);
			return writer.ToString();
		}

		// A won fight on the map at the linked location: it is completed, its own links open,
		// the party stands there, and a day passes.
		[Fact]
		public void AMapBattleWonCompletesTheLocationAndOpensItsLinks()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(0));
			SceneCampaign scene = Open(campaign);
			Location home = scene.CurrentLocation;
			Location target = campaign.locations.Find(l => l != home && campaign.AreAdjacent(home, l));
			Location beyond = campaign.locations.Find(l => l != home && l != target && campaign.AreAdjacent(target, l));
			fixture.Invoke(() =>
			{
				SetField(scene, "phase", "Map");
				SetField(scene, "targetLocation", target);
				target.state = LocationState.Active;
				campaign.party.battlePoints = 120;
				scene.BattleEnd(false, false);
				Assert.Same(home, scene.CurrentLocation);
				Assert.Equal(LocationState.Active, target.state);
				SetField(scene, "phase", "Map");
				SetField(scene, "targetLocation", target);
				scene.BattleEnd(true, false);
			});
			Assert.Same(target, scene.CurrentLocation);
			Assert.Equal(target.data.id, campaign.homeLocationId);
			Assert.Equal(LocationState.Completed, target.state);
			Assert.Equal(StageState.Completed, target.stages[0].state);
			Assert.Equal(LocationState.Active, beyond.state);
			Assert.Equal(3, campaign.day);
			Assert.Equal(4, campaign.gup);
			fixture.ReturnToMainMenu();
		}

		// The map moves the party only along a link. A completed neighbour whose own links are
		// all completed cannot ambush, so the party travels there, heals a third, and a day passes.
		[Fact]
		public void TheMapMovesAlongLinksOnly()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(0));
			SceneCampaign scene = Open(campaign);
			Location home = scene.CurrentLocation;
			Location far = campaign.locations.Find(l => l != home && !campaign.AreAdjacent(home, l));
			Location next = campaign.locations.Find(l => l != home && campaign.AreAdjacent(home, l));
			Character unit = campaign.party.characters[0];
			int levels = campaign.locations.ConvertAll(l => l.level).Sum();
			fixture.Invoke(() =>
			{
				foreach (Location location in campaign.locations)
				{
					location.state = LocationState.Completed;
					location.stages[0].state = StageState.Completed;
				}
				unit.battleStatus.hp = 1;
				object map = Field(scene, "worldMapWindow");
				// Map, then A on a location not linked to home: nothing happens.
				Press(scene, Keys.Down, Keys.Down, Keys.Enter);
				SetField(map, "pointer", far.data.coordinates.ToVector2());
				Press(scene, Keys.Enter);
				Assert.Same(home, scene.CurrentLocation);
				SetField(map, "pointer", next.data.coordinates.ToVector2());
				Press(scene, Keys.Enter);
			});
			Assert.Same(next, scene.CurrentLocation);
			Assert.Equal(next.data.id, campaign.homeLocationId);
			Assert.Equal(2, campaign.day);
			Assert.Equal(1 + unit.MaxHP / 3, unit.battleStatus.hp);
			// On easy the enemies' strength is static: no location grows with the day.
			Assert.Equal(levels, campaign.locations.ConvertAll(l => l.level).Sum());
			fixture.ReturnToMainMenu();
		}

		// Movement goes only along links: each location but the ends of the chain has two.
		[Fact]
		public void LocationsAreLinkedBothWaysAndAmbushesFollowOpenNeighbours()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(1));
			Location a = campaign.locations[3], b = campaign.locations[4], c = campaign.locations[5];
			Assert.True(campaign.AreAdjacent(a, b));
			Assert.True(campaign.AreAdjacent(b, a));
			Assert.False(campaign.AreAdjacent(a, c));
			Assert.Equal(100, campaign.AmbushProbability(b));
			b.stages[0].state = StageState.Completed;
			a.state = LocationState.Completed;
			// One of two neighbours still open, at difficulty 1: 0.5 * 2 * 25.
			Assert.Equal(25, campaign.AmbushProbability(b));
		}

		// Rest gives back a third of max HP to the living, and a day passes; at difficulty above
		// 0 a location grows stronger.
		[Fact]
		public void RestHealsAThirdAndADayPasses()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(1));
			SceneCampaign scene = Open(campaign);
			Character living = campaign.party.characters[0], dead = campaign.party.characters[1];
			int levels = campaign.locations.ConvertAll(l => l.level).Sum();
			fixture.Invoke(() =>
			{
				living.battleStatus.hp = 1;
				dead.battleStatus.hp = 0;
				// Party, then Rest.
				Press(scene, Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
			});
			Assert.Equal(System.Math.Min(living.MaxHP, 1 + living.MaxHP / 3), living.battleStatus.hp);
			Assert.Equal(0, dead.battleStatus.hp);
			Assert.Equal(2, campaign.day);
			Assert.Equal(levels + 1, campaign.locations.ConvertAll(l => l.level).Sum());
			fixture.ReturnToMainMenu();
		}

		// Dismiss is refused while one unit is left, so the party never empties.
		[Fact]
		public void TheLastUnitCannotBeDismissed()
		{
			Campaign campaign = null;
			fixture.Invoke(() =>
			{
				campaign = NewCampaign(0);
				campaign.party.characters.RemoveAt(1);
			});
			SceneCampaign scene = Open(campaign);
			// Party, Dismiss, the unit, Yes.
			fixture.Invoke(() => Press(scene, Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter, Keys.Enter));
			Assert.Single(campaign.party.characters);
			fixture.ReturnToMainMenu();
		}

		// The clinic at a completed village charges a quarter of each living unit's cost per
		// missing whole of HP and MP, and heals them.
		[Fact]
		public void TheClinicChargesForWhatItHeals()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(0));
			SceneCampaign scene = Open(campaign);
			Character unit = campaign.party.characters[0];
			int gold = campaign.party.gold;
			fixture.Invoke(() =>
			{
				scene.CurrentLocation.state = LocationState.Completed;
				unit.battleStatus.hp = unit.MaxHP / 2;
				unit.battleStatus.mp = 0;
				// Location, then Clinic, then Yes.
				Press(scene, Keys.Down, Keys.Enter, Keys.Up, Keys.Enter);
			});
			int cost = (int)(unit.Cost * 0.25 * (2f - (unit.MaxHP / 2) / (float)unit.MaxHP - 0));
			Assert.Equal(cost, Field(scene, "clinicCost"));
			fixture.Invoke(() => Press(scene, Keys.Enter));
			Assert.Equal(gold - cost, campaign.party.gold);
			Assert.Equal(unit.MaxHP, unit.battleStatus.hp);
			Assert.Equal(unit.MaxMP, unit.battleStatus.mp);
			fixture.ReturnToMainMenu();
		}

		// The dead: revived at 1 HP after a lost battle below hard; lost for good on hard.
		[Fact]
		public void OnHardTheDeadOfALostBattleAreLost()
		{
			foreach (int difficulty in new[] { 0, 2 })
			{
				Campaign campaign = null;
				fixture.Invoke(() => campaign = NewCampaign(difficulty));
				SceneCampaign scene = Open(campaign);
				Character dead = campaign.party.characters[1];
				fixture.Invoke(() =>
				{
					dead.battleStatus.hp = 0;
					scene.BattleEnd(false, false);
				});
				Assert.Equal(difficulty == 2 ? 1 : 2, campaign.party.characters.Count);
				if (difficulty == 0)
					Assert.Equal(1, dead.battleStatus.hp);
				fixture.ReturnToMainMenu();
			}
		}
			// Setup gives the village its dungeon (deeper on hard, levels stepping by 1 + difficulty)
		// and its tavern recruits; once the village is completed the Location menu opens both.
		[Fact]
		public void ACompletedVillageOpensItsDungeonAndTavern()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(2));
			SceneCampaign scene = Open(campaign);
			Location home = scene.CurrentLocation;
			Assert.Equal(new List<int> { 1, 4, 7, 10 }, home.stages.ConvertAll(s => s.level));
			Assert.InRange(home.recruits.Count, 8, 15);
			fixture.Invoke(() =>
			{
				home.state = LocationState.Completed;
				// Location, Dungeon: the stage list is the dungeon's stages after the first.
				Press(scene, Keys.Down, Keys.Enter, Keys.Enter);
				Assert.Same(home.stages[1], ((WindowStageSelection)Field(scene, "dungeonStageSelectionWindow")).Stage);
				home.stages[1].state = StageState.Active;
				scene.BattleEnd(true, false);
				Assert.Equal(StageState.Completed, home.stages[1].state);
				Assert.Equal(StageState.Active, home.stages[2].state);
				// Won again once the next is cleared: the next stays cleared.
				home.stages[2].state = StageState.Completed;
				scene.BattleEnd(true, false);
				Assert.Equal(StageState.Completed, home.stages[2].state);
				// Back to the Location menu, then Tavern.
				Press(scene, Keys.Back, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
			});
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneRecruitment);
			Assert.Same(home.recruits, Field(StartTests.TopScene(game), "recruits"));
			fixture.ReturnToMainMenu();
		}

		// The last dungeon stage won completes the campaign: the party joins the Legends
		// (type Online) and the difficulty's achievement is set.
		[Fact]
		public void WinningTheLastDungeonMakesTheLegendsParty()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(1));
			SceneCampaign scene = Open(campaign);
			fixture.Invoke(() =>
			{
				foreach (Location location in campaign.locations)
					location.stages[location.stages.Count - 1].state = StageState.Completed;
				scene.BattleEnd(true, false);
			});
			Party legend = game.allParties.Find(p => p.id == campaign.party.id);
			Assert.True(campaign.complete);
			Assert.Equal(ValsaRel.GameMode.Online, legend.type);
			Assert.Equal(campaign.party.characters.Count, legend.characters.Count);
			Steamworks.SteamUserStats.GetAchievement("SinglePlayerCampaignMedium", out bool achieved);
			Assert.True(achieved);
			fixture.Invoke(() => game.allParties.Remove(legend));
			fixture.ReturnToMainMenu();
		}

		// A party lost whole ends the campaign; A goes back to the main menu.
		[Fact]
		public void AWipedPartyIsGameOver()
		{
			Campaign campaign = null;
			fixture.Invoke(() => campaign = NewCampaign(2));
			SceneCampaign scene = Open(campaign);
			fixture.Invoke(() =>
			{
				campaign.party.characters.ForEach(c => c.battleStatus.hp = 0);
				scene.BattleEnd(false, false);
				Assert.Equal("GameOver", Field(scene, "phase").ToString());
				Press(scene, Keys.Enter);
			});
			Assert.Empty(campaign.party.characters);
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
		}
	}
}

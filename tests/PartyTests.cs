using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ValsaRel;
using Xunit;

namespace PrineFen.Tests
{
	/// <summary>
	/// The party scenes run by their own code, a key press at a time: the shop, equipping,
	/// recruiting, training and the skills shop, their confirm windows and their refusals.
	/// </summary>
	[Collection("Game")]
	public class PartyTests
	{
		readonly GameFixture fixture;
		readonly Hartacon game;

		public PartyTests(GameFixture fixture)
		{
			this.fixture = fixture;
			game = fixture.Game;
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
		}

		// A new Local party (2500 GP) of recruits picked by name, as hired: duplicates of the
		// database's recruits with their starting gear.
		Party NewParty(params string[] names)
		{
			Party party = null;
			fixture.Invoke(() =>
			{
				party = new Party(new HTRandom(1), GameMode.OTHER, game);
				party.id = game.GetNewPartyId();
				party.LoadContent(game.Content);
				foreach (string name in names)
					party.AddCharacter(game.db.recruits.First(c => c.name == name).Duplicate());
			});
			return party;
		}

		Weapon NewWeapon(string name)
		{
			Weapon weapon = null;
			fixture.Invoke(() => weapon = new Weapon(game.db.weapons.First(w => w.name == name), game));
			return weapon;
		}

		// The pointer is put away first: windows take the item under a newly seen pointer.
		void Open(SceneBase scene)
		{
			fixture.Invoke(() =>
			{
				Mouse.SetPosition(0, 0);
				game.OpenScene(StartTests.TopScene(game), scene);
			});
			fixture.RunUntilActive(scene);
		}

		// One frame of the scene with the key just pressed, then a few plain frames.
		void Press(SceneBase scene, params Keys[] keys)
		{
			foreach (Keys key in keys)
			{
				fixture.Invoke(() =>
				{
					KeyPress.Press(key);
					scene.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
				});
				int frames = 0;
				fixture.RunUntil(() => frames++ >= 3);
			}
		}

		[Fact]
		public void PartiesAreCreatedAndReleased()
		{
			int count = game.allParties.Count;
			ScenePartySelection selection = new ScenePartySelection(game);
			Open(selection);
			// Local, then its empty entry: a new party, opened in Party HQ.
			Press(selection, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter);
			fixture.RunUntil(() => StartTests.TopScene(game) is ScenePartyManagement && StartTests.TopScene(game).state == SceneState.Active);
			Assert.Equal(count + 1, game.allParties.Count);
			Party party = game.allParties[count];
			Assert.Equal(GameMode.OTHER, party.type);
			Assert.Empty(party.characters);
			Press(StartTests.TopScene(game), Keys.Back);
			fixture.RunUntilActive(selection);
			// Delete, "No" keeps it; Delete, "Yes" releases it.
			Press(selection, Keys.X, Keys.Right, Keys.Enter);
			Assert.Contains(party, game.allParties);
			Press(selection, Keys.X, Keys.Left, Keys.Enter);
			Assert.DoesNotContain(party, game.allParties);
			Assert.Equal(count, game.allParties.Count);
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void ShopBuysAndSellsForGold()
		{
			Party party = NewParty("Alaire");
			// Renamed to two letters: the lists show a wearer's name cut to three.
			party.characters[0].name = "Al";
			SceneShop shop = new SceneShop(game, party, 0, 99, StartTests.TopScene(game));
			Open(shop);
			// Buy, the first item of the first category (a Cestus, 100 GP), then "Buy".
			Press(shop, Keys.Enter, Keys.Enter, Keys.Enter);
			Assert.Equal(2400, party.gold);
			Weapon bought = Assert.Single(party.inventory.Weapons);
			Assert.Equal("Cestus", bought.Name());
			// Back to Buy/Sell, Sell, the item, "Yes": half its price back.
			Press(shop, Keys.Back, Keys.Down, Keys.Enter, Keys.Enter, Keys.Enter);
			Assert.Equal(2450, party.gold);
			Assert.Empty(party.inventory.Weapons);
			// Buy and equip: the new weapon goes to the unit and the one it held to the store.
			Weapon held = (Weapon)party.characters[0].equipmentSlots[0].equippedObject;
			Press(shop, Keys.Back, Keys.Up, Keys.Enter, Keys.Enter, Keys.Down, Keys.Enter);
			Assert.Equal(2350, party.gold);
			Assert.NotSame(held, party.characters[0].equipmentSlots[0].equippedObject);
			Assert.Same(held, Assert.Single(party.inventory.Weapons));
			// Not enough gold: the dialog's options are disabled and nothing is bought.
			party.gold = 50;
			Press(shop, Keys.Enter, Keys.Enter);
			Assert.Equal(50, party.gold);
			Assert.Single(party.inventory.Weapons);
			// A category with nothing for sale (the Swords, here) is shown, and nothing is bought.
			WeaponData sword = game.db.weapons.First(w => w.category == WeaponCategory.Sword);
			sword.noShop = true;
			try { Press(shop, Keys.Right, Keys.Enter); }
			finally { sword.noShop = false; }
			Assert.Equal(SceneState.Active, shop.state);
			Assert.Equal(50, party.gold);
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void EquipMovesTheItemAndRefusesWhatTheClassCannotUse()
		{
			Party party = NewParty("Alaire");
			Character monk = party.characters[0];
			Weapon held = (Weapon)monk.equipmentSlots[0].equippedObject;
			Weapon staff = NewWeapon("Oak Staff");
			Weapon cestus = NewWeapon("Cestus");
			party.inventory.Add(staff);
			party.inventory.Add(cestus);
			SceneEquip equip = new SceneEquip(game, party, 0, StartTests.TopScene(game));
			Open(equip);
			// The weapon slot, then the staff: a monk cannot hold it, so nothing moves.
			Press(equip, Keys.Enter, Keys.Enter);
			Assert.Same(held, monk.equipmentSlots[0].equippedObject);
			Assert.Equal(2, party.inventory.Weapons.Count);
			// The Cestus below it: equipped, and the held one goes to the store.
			Press(equip, Keys.Down, Keys.Enter);
			Assert.Same(cestus, monk.equipmentSlots[0].equippedObject);
			Assert.Contains(held, party.inventory.Weapons);
			Assert.DoesNotContain(cestus, party.inventory.Weapons);
			fixture.ReturnToMainMenu();

			// Armour that grants a state (Silence): worn, on a copy, and on new units given gear.
			ProtectionData armor = game.db.protections.First(p => p.type == EquipmentType.Armor);
			fixture.Invoke(() =>
			{
				armor.autoStateChanges.Add(new StateChange { id = 1, fill = 4 });
				try
				{
					monk.Equip(new Protection(armor, game), -1);
					Assert.Contains(monk.battleStatus.GetActiveStates(), s => s.id == 1);
					Assert.Contains(monk.Duplicate().battleStatus.GetActiveStates(), s => s.id == 1);
					Assert.Contains(Enumerable.Range(0, 20).Select(i => new Character(game, 0, game.db.CharacterClassData(monk.characterClass.id), 5, 0, true, new HTRandom(i))),
						c => c.battleStatus.GetActiveStates().Any(s => s.id == 1));
				}
				finally { armor.autoStateChanges.Clear(); }
			});
		}

		[Fact]
		public void RecruitHiresForGoldDismissReleasesAndRandomPartiesRefuse()
		{
			Party party = NewParty();
			ScenePartyManagement hq = new ScenePartyManagement(game, party, StartTests.TopScene(game));
			Open(hq);
			// Recruit is the seventh command.
			Press(hq, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneRecruitment && StartTests.TopScene(game).state == SceneState.Active);
			SceneRecruitment recruitment = (SceneRecruitment)StartTests.TopScene(game);
			// Two recruits side by side, then Recruit and "Yes".
			Press(recruitment, Keys.Enter, Keys.Right, Keys.Enter, Keys.Y, Keys.Enter);
			fixture.RunUntilActive(hq);
			Assert.Equal(2, party.characters.Count);
			Assert.Equal(2500 - party.characters.Sum(c => c.Cost), party.gold);
			// Dismiss, the selected unit, "Yes".
			Character kept = party.characters[0];
			Press(hq, Keys.Down, Keys.Enter, Keys.Enter, Keys.Enter);
			Assert.Same(kept, Assert.Single(party.characters));
			// With too little gold a recruit cannot be picked, so none is hired.
			int gold = party.gold = 10;
			Press(hq, Keys.Up, Keys.Enter);
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneRecruitment && StartTests.TopScene(game).state == SceneState.Active);
			recruitment = (SceneRecruitment)StartTests.TopScene(game);
			Press(recruitment, Keys.Enter, Keys.Y, Keys.Enter);
			fixture.RunUntilActive(hq);
			Assert.Single(party.characters);
			Assert.Equal(gold, party.gold);
			fixture.ReturnToMainMenu();

			// A random party: Recruit and Dismiss stay shut.
			Party random = NewParty("Alaire");
			random.type = GameMode.Random;
			hq = new ScenePartyManagement(game, random, StartTests.TopScene(game));
			Open(hq);
			Press(hq, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Down, Keys.Enter);
			Assert.Same(hq, StartTests.TopScene(game));
			Assert.Single(random.characters);
			fixture.ReturnToMainMenu();
		}

		// Gold for the first two recruits less one: the second is greyed while the first is picked
		// and enabled again when the pick is undone.
		[Fact]
		public void RecruitGreyedForGoldIsEnabledAgainWhenAPickIsUndone()
		{
			Party party = NewParty();
			party.gold = game.db.recruits[0].Cost + game.db.recruits[1].Cost - 1;
			SceneRecruitment recruitment = new SceneRecruitment(game, StartTests.TopScene(game), party);
			Open(recruitment);
			WindowRecruitSelect window = (WindowRecruitSelect)typeof(SceneRecruitment).GetField("recruitSelectWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(recruitment);
			Assert.True(window.IsItemEnabled(1));
			Press(recruitment, Keys.Enter);
			Assert.False(window.IsItemEnabled(1));
			Press(recruitment, Keys.Enter);
			Assert.True(window.IsItemEnabled(1));
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void TrainingAndSkillsSpendPointsAndPersist()
		{
			Party party = NewParty("Cyndra", "Alaire");
			Character cleric = party.characters[0], monk = party.characters[1];
			int up = cleric.up, maxHP = cleric.GetStat(0);
			SceneDevelopment training = new SceneDevelopment(game, null, party, 0, StartTests.TopScene(game));
			Open(training);
			// MaxHP up once, then commit.
			Press(training, Keys.Right, Keys.Enter);
			Assert.True(cleric.GetStat(0) > maxHP);
			Assert.Equal(up - GameValues.STAT_COSTS[0], cleric.up);
			// Raised again but left: "Leave" drops the uncommitted change.
			int trained = cleric.GetStat(0);
			Press(training, Keys.Right, Keys.Back, Keys.Enter);
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
			Assert.Equal(trained, cleric.GetStat(0));
			Assert.Equal(up - GameValues.STAT_COSTS[0], cleric.up);
			// Vitality grown as levels and training grow it.
			cleric.vitalityPlus += 5;

			SkillData heal = null, venom = null;
			fixture.Invoke(() => { heal = game.db.SkillData(1); venom = game.db.SkillData(6); });
			SceneSkillsShop skills = new SceneSkillsShop(game, null, party, 1, StartTests.TopScene(game));
			Open(skills);
			// The last page (Venom Strike, 25 UP) is refused with 10 UP.
			Press(skills, Keys.Left, Keys.Enter, Keys.Enter);
			Assert.False(monk.HasSkill(venom));
			Assert.Equal(10, monk.up);
			// Heal (10 UP), two pages on: confirmed and learned.
			Press(skills, Keys.Right, Keys.Right, Keys.Enter, Keys.Enter);
			Assert.True(monk.HasSkill(heal));
			Assert.Equal(0, monk.up);
			fixture.ReturnToMainMenu();

			// Saved, then loaded back from the file.
			string file = null;
			DateTime before = DateTime.MinValue;
			fixture.Invoke(() =>
			{
				game.allParties.Add(party);
				file = Path.Combine(fixture.SaveDir, game.player.Id.ToString(), game.player.Id + ".sav");
				before = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
				game.RequestSave();
			});
			fixture.RunUntil(() => File.Exists(file) && File.GetLastWriteTimeUtc(file) > before);
			fixture.Invoke(() => { game.allParties.Remove(party); game.RequestLoad(); });
			Party loaded = null;
			fixture.RunUntil(() => (loaded = game.allParties.FirstOrDefault(p => p.id == party.id)) != null);
			fixture.Invoke(() => game.allParties.Remove(loaded));
			Assert.Equal(trained, loaded.characters[0].GetStat(0));
			Assert.Equal(cleric.Vitality, loaded.characters[0].Vitality);
			Assert.True(loaded.characters[1].HasSkill(heal));
			Assert.Equal(0, loaded.characters[1].up);
		}
	}
}

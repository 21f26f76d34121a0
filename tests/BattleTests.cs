using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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

		static void SetField(object o, string name, object value)
		{
			o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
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
			return OpenSetup(units, PartyControl.AI, alliances);
		}

		SceneBattleSetupHost OpenSetup(int units, PartyControl control, params int[] alliances)
		{
			SceneBattleSetupHost setup = null;
			fixture.Invoke(() =>
			{
				game.gameOptions.displaySetupHelp = false;
				setup = new SceneBattleSetupHost(game, StartTests.TopScene(game), GameMode.Quick, new BelveVik.Room { Host = game.player });
				game.OpenScene(StartTests.TopScene(game), setup);
			});
			fixture.RunUntilActive(setup);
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
					parties[i].partyControl = control == PartyControl.AI ? control : control + i;
					slots[i].allianceId = alliances[i];
				}
			});
			return setup;
		}

		/// <summary>
		/// Starts the setup's battle (one unit a party, two parties on map 0) and runs it to its
		/// first turn. matchDuration is the setup's Match Duration option (0 = 50 turns).
		/// </summary>
		SceneBattle StartBattle(SceneBattleSetupHost setup, int matchDuration)
		{
			SceneBattle battle = null;
			fixture.Invoke(() => setup.BattleOptions.options[2].value = matchDuration);
			// Start, chosen in the command window once a frame has refreshed it.
			Press(Keys.None);
			fixture.Invoke(() => ((WindowSelectable)Field(setup, "commandWindow")).Index = 4);
			Press(Keys.Enter);
			fixture.RunUntil(() => (battle = StartTests.TopScene(game) as SceneBattle) != null && Field(battle, "phase").ToString() == "Phase2_TurnBegin");
			return battle;
		}

		/// <summary>
		/// Two one-unit parties of Player 1 and 2 in a two-turn battle, run to the first command choice.
		/// </summary>
		SceneBattle StartPlayerBattle()
		{
			SceneBattle battle = StartBattle(OpenSetup(1, PartyControl.Player1, 0, 1), 2);
			fixture.RunUntil(() => Field(battle, "subPhase").ToString() == "CommandSelection");
			return battle;
		}

		void RunToResults(SceneBattle battle, int seconds)
		{
			fixture.RunUntil(() => Field(battle, "phase").ToString() == "Phase7_Results" && Field(battle, "subPhase").ToString() == "ResultsPrizes", seconds);
		}

		/// <summary>
		/// Two AI parties, one unit each, play a quick battle to its results and back to the
		/// setup: one side falls well before the setup's Match Duration of 50 turns.
		/// </summary>
		[Fact]
		public void TwoAIPartiesPlayAQuickBattleToItsResults()
		{
			SceneBattleSetupHost setup = OpenSetup(1, 0, 1);
			SceneBattle battle = StartBattle(setup, 0);
			fixture.Invoke(() => Assert.Equal(50, battle.battleOptions.MatchDuration));
			RunToResults(battle, 240);
			fixture.Invoke(() =>
			{
				Assert.Equal(1, battle.alliances.Count(a => a.IsDefeated()));
				Assert.Equal(battle.alliances.Select(a => a.IsDefeated() ? BattleResult.Defeat : BattleResult.Victory), battle.results);
				Assert.True(battle.turn < 50);
			});
			Press(Keys.Enter);
			fixture.RunUntilActive(setup);
			// BattleEnd heals the units again for the next battle.
			Assert.All(game.GetParties(GameMode.Quick).Take(2).SelectMany(p => p.characters), c => Assert.Equal(c.MaxHP, c.HP));
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void ABattleStillUndecidedAtItsMatchDurationIsADraw()
		{
			SceneBattleSetupHost setup = OpenSetup(1, 0, 1);
			SceneBattle battle = StartBattle(setup, 0);
			// Neither unit can hurt the other, so the battle stays undecided to its turn limit.
			Character[] units = null;
			fixture.Invoke(() =>
			{
				battle.turn = 49;
				units = battle.alliances.Select(a => a.parties[0].characters[0]).ToArray();
				foreach (Character c in units)
				{
					c.vitalityPlus += 500;
					c.resistPlus += 500;
				}
			});
			RunToResults(battle, 60);
			fixture.Invoke(() =>
			{
				foreach (Character c in units)
				{
					c.vitalityPlus -= 500;
					c.resistPlus -= 500;
				}
			});
			Assert.Equal(50, battle.turn);
			Assert.Equal(new[] { BattleResult.Draw, BattleResult.Draw }, battle.results);
			Press(Keys.Enter);
			fixture.RunUntilActive(setup);
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void AnAllianceWithEveryUnitDownLosesAtTheNextTurn()
		{
			SceneBattleSetupHost setup = OpenSetup(1, 0, 1);
			SceneBattle battle = StartBattle(setup, 2);
			fixture.Invoke(() =>
			{
				foreach (Character c in battle.alliances[1].parties[0].characters)
					c.Kill();
			});
			RunToResults(battle, 60);
			Assert.Equal(new[] { BattleResult.Victory, BattleResult.Defeat }, battle.results);
			Press(Keys.Enter);
			fixture.RunUntilActive(setup);
			fixture.ReturnToMainMenu();
		}

		/// <summary>
		/// Two players leave one after the other, as the room tells the battle: the first one's
		/// units fall and the turn goes on; once the second one's fall, one alliance stands and
		/// the battle is over.
		/// </summary>
		[Fact]
		public void PartiesLeftByTheirPlayersOneAfterTheOtherEachFall()
		{
			SceneBattleSetupHost setup = OpenSetup(1, PartyControl.Player1, 0, 1, 2);
			SceneBattle battle = StartBattle(setup, 2);
			fixture.RunUntil(() => Field(battle, "subPhase").ToString() == "CommandSelection");
			List<Party> ghosts = (List<Party>)Field(battle, "ghostParties");
			List<Party> leaving = battle.alliances.SelectMany(a => a.parties).Where(p => p != battle.activeBattler.party).ToList();
			fixture.Invoke(() => ghosts.Add(leaving[0]));
			fixture.RunUntil(() => ghosts.Count == 0 && Field(battle, "phase").ToString() != "PhaseGhostParties", 60);
			Assert.Equal("Phase2_TurnBegin", Field(battle, "phase").ToString());
			Assert.All(leaving[0].characters.Where(c => c.selectedForBattle), c => Assert.True(c.IsDead));
			fixture.Invoke(() => ghosts.Add(leaving[1]));
			fixture.RunUntilActive(setup);
			fixture.ReturnToMainMenu();
		}

		/// <summary>
		/// The rules the battle rests on, on two human units of a real battle waiting for commands.
		/// </summary>
		[Fact]
		public void BattleRules()
		{
			SceneBattle battle = StartPlayerBattle();
			fixture.Invoke(() =>
			{
				Character a = battle.alliances[0].parties[0].characters[0];
				Character t = battle.alliances[1].parties[0].characters[0];
				a.MapPosition = new Microsoft.Xna.Framework.Vector2(1, 2);
				t.MapPosition = new Microsoft.Xna.Framework.Vector2(1, 3);
				Point ap = a.MapPositionPoint, tp = t.MapPositionPoint;
				t.SetActionSkip(new List<Point>(), Direction.North);

				// Damage: power less the target's defence and vitality, cut by a guard. A sword
				// (power from strength) and a strong arm.
				EquipmentItem weapon = a.equipmentSlots[0].equippedObject;
				a.equipmentSlots[0].equippedObject = new Weapon(game.db.WeaponData(2), game);
				a.strengthPlus += 200;
				int damage = t.AttackEffect(a, ap, false, true).HpDamage;
				Assert.True(damage > 20);
				t.vitalityPlus += 10;
				Assert.Equal(damage - 10, t.AttackEffect(a, ap, false, true).HpDamage);
				t.SetActionGuard(new List<Point>(), Direction.North);
				Assert.Equal((int)((damage - 10) * 0.65), t.AttackEffect(a, ap, false, true).HpDamage);
				t.SetActionSkip(new List<Point>(), Direction.North);

				// Range: a weapon reaches the tiles within its range; an attack targets the enemy there.
				List<Point> range = (List<Point>)Call(battle, "GetWeaponRangePositions", a, game.db.WeaponData(a.Weapon.id), ap);
				Assert.Contains(tp, range);
				Assert.DoesNotContain(new Point(ap.X + game.db.WeaponData(a.Weapon.id).maxRange + 1, ap.Y), range);
				BattleAction attack = new BattleAction();
				attack.Attack(tp, new List<Point> { ap }, Direction.South);
				Assert.Equal(new[] { t }, (List<Character>)Call(battle, "GetTargets", a, ap, attack));

				// Area: Fire's area of 1 around the target is the target and its four neighbours,
				// and it takes the enemy in it.
				SkillData fire = game.db.skills.First(k => k.name == "Fire");
				List<Point> area = (List<Point>)Call(battle, "GetSkillAreaPositions", fire, tp, Direction.South, Point.Zero);
				Assert.Equal(new[] { tp, new Point(tp.X - 1, tp.Y), new Point(tp.X + 1, tp.Y), new Point(tp.X, tp.Y - 1), new Point(tp.X, tp.Y + 1) }.OrderBy(p => p.X * 100 + p.Y), area.OrderBy(p => p.X * 100 + p.Y));
				BattleAction skill = new BattleAction();
				skill.Skill(tp, Direction.South, fire, new List<Point> { ap });
				Assert.Equal(new[] { t }, (List<Character>)Call(battle, "GetTargets", a, ap, skill));

				// Turn order: the lowest action time acts next, the dead never; an attack costs
				// more time than a guard, a guard more than a skip.
				float[] delays = new float[3];
				int i = 0;
				foreach (Action set in new Action[] { () => a.SetActionSkip(new List<Point>(), Direction.South), () => a.SetActionGuard(new List<Point>(), Direction.South), () => a.SetActionAttack(tp, new List<Point>(), Direction.South) })
				{
					set();
					float before = a.nextActionTime;
					a.ApplyActionDelay();
					delays[i++] = a.nextActionTime - before;
				}
				Assert.True(delays[0] < delays[1] && delays[1] < delays[2]);
				t.nextActionTime = a.nextActionTime - 1;
				Call(battle, "SelectActiveBattler");
				Assert.Same(t, battle.activeBattler);
				t.battleStatus.hp = 0;
				Call(battle, "SelectActiveBattler");
				Assert.Same(a, battle.activeBattler);
				t.battleStatus.hp = 1;

				// The AI's choice: it strikes an enemy it can fell (an attack, or a skill when a
				// counterattack halves the attack's worth), and guards beside one it cannot hurt.
				battle.activeBattler = a;
				SetField(battle, "initialActiveBattlerPosition", ap);
				SetField(battle, "activeBattlerWalkPositions", Call(battle, "GetActiveBattlerWalkPositions"));
				Call(battle, "SelectAIAction");
				Assert.Contains(a.action.Type, new[] { BattleActionType.Attack, BattleActionType.Skill });
				Assert.Equal(tp, a.action.areaCenter);
				t.vitalityPlus += 500;
				t.resistPlus += 500;
				Call(battle, "SelectAIAction");
				Assert.Equal(BattleActionType.Guard, a.action.Type);
				a.strengthPlus -= 200;
				t.vitalityPlus -= 510;
				t.resistPlus -= 500;
				a.equipmentSlots[0].equippedObject = weapon;

				// Drain: an HP and MP drain is taken once (not once a popup), by the performer and
				// by each target alike.
				List<Damage> drains = (List<Damage>)Field(battle, "drainDamages");
				object sequences = Field(battle, "actionSequences");
				SetField(battle, "actionTargets", new List<Character> { t });
				SetField(battle, "waitCount", 400f);
				int aHp = a.battleStatus.currentHpDamage, aMp = a.battleStatus.currentMpDamage, tHp = t.battleStatus.currentHpDamage, tMp = t.battleStatus.currentMpDamage;
				foreach (EventTarget target in new[] { EventTarget.ActionPerformer, EventTarget.ActionTargets })
				{
					drains.Clear();
					drains.Add(new Damage { HpDamage = -6, MpDamage = -4 });
					EventData applyDrain = new EventData { type = EventType.ApplyDrain, target = target, condition = EventCondition.ActionPerformerInit, time = -1 };
					SetField(battle, "actionSequences", new List<Sequence> { new Sequence(a, new SequenceData { events = new List<EventData> { applyDrain } }) });
					Call(battle, "UpdateActionSequences", new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
				}
				SetField(battle, "actionSequences", sequences);
				Assert.Equal((aHp - 6, aMp - 4), (a.battleStatus.currentHpDamage, a.battleStatus.currentMpDamage));
				Assert.Equal((tHp - 6, tMp - 4), (t.battleStatus.currentHpDamage, t.battleStatus.currentMpDamage));
				battle.BattleEnd();
			});
			fixture.ReturnToMainMenu();
		}

		/// <summary>
		/// The Skill command's details show a Range skill's range and area (the game's Line kind):
		/// Fire's figures (1/4, 2) are drawn apart from Strike's (1/2, 1), where "---" is the same.
		/// </summary>
		[Fact]
		public void TheSkillDetailsShowTheRangeAndAreaOfARangeSkill()
		{
			SceneBattle battle = StartPlayerBattle();
			fixture.Invoke(() =>
			{
				WindowSkillInfo info = (WindowSkillInfo)Field(battle, "skillInfoWindow");
				info.Weapon = game.db.WeaponData(battle.activeBattler.Weapon.id);
				info.ClassId = battle.activeBattler.characterClass.id;
				Func<string, Color[]> figures = name =>
				{
					info.Skill = game.db.skills.First(k => k.name == name);
					info.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(300)));
					Color[] pixels = new Color[50 * 48];
					((Microsoft.Xna.Framework.Graphics.RenderTarget2D)Field(info, "contents")).GetData(0, new Rectangle(434, 204, 50, 48), pixels, 0, pixels.Length);
					return pixels;
				};
				Assert.NotEqual(figures("Strike"), figures("Fire"));
				battle.BattleEnd();
			});
			fixture.ReturnToMainMenu();
		}

		/// <summary>
		/// The command picker draws the highlighted symbol on the chosen command alone, and
		/// bordered text set in a box taller than it (a doom counter's count) sits as high when
		/// aligned as when not.
		/// </summary>
		[Fact]
		public void TheCommandPickerHighlightsTheChosenSymbolAndAlignedTextIsCentred()
		{
			SceneBattle battle = StartPlayerBattle();
			fixture.Invoke(() =>
			{
				object selector = Field(battle, "characterCommandSelector");
				Assert.All((Texture2D[])Field(selector, "selectedCommandIcons"), icon => Assert.Contains("/sel_symbol_", icon.Name));
				Assert.All((Texture2D[])Field(selector, "commandIcons"), icon => Assert.Contains("/symbol_", icon.Name));

				SpriteFont font = game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
				Func<Action<SpriteBatch, Rectangle>, int> topRow = draw =>
				{
					using (RenderTarget2D box = new RenderTarget2D(game.GraphicsDevice, 48, 64))
					using (SpriteBatch batch = new SpriteBatch(game.GraphicsDevice))
					{
						game.GraphicsDevice.SetRenderTarget(box);
						game.GraphicsDevice.Clear(Color.Transparent);
						batch.Begin();
						draw(batch, box.Bounds);
						batch.End();
						game.GraphicsDevice.SetRenderTarget(null);
						Color[] pixels = new Color[48 * 64];
						box.GetData(pixels);
						return Array.FindIndex(pixels, p => p.A > 0) / 48;
					}
				};
				Assert.Equal(topRow((b, r) => Utils.DrawTextBordered(b, r, "3", font, Color.White, Color.Black, 0.5f)),
					topRow((b, r) => Utils.DrawTextBordered(b, r, "3", font, Color.White, Color.Black, 0.5f, TextAlign.Center)));
				battle.BattleEnd();
			});
			fixture.ReturnToMainMenu();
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

/*
 * Works out which characters an attack or skill would hit, which tiles are in walking, weapon,
 * skill-range and skill-area reach, which damage popups to show, and how an AI-controlled battler
 * picks its action. StartAI clears aiActionReady and runs SelectAIAction on a separate thread.
 * SelectAIAction tries every free walk tile with the weapon attack and each usable physical
 * Pattern and Burst skill, scoring each candidate with GetScore plus AggregationFactor minus
 * ExposureFactor. It then commits the best action to activeBattler, or falls back to a guard move,
 * and sets aiActionReady last. UpdateAIWorking polls that flag from the game loop and hands the
 * result on through ActionDecided.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using IsoMapEditor.Classes;
using ValsaRel;

namespace PrineFen {
    public partial class SceneBattle : SceneBase {

		/// <summary>
		/// Scans every character of every party of every alliance. For an attack, a character is a
		/// target only if it stands on areaCenter, is alive, and the map's range, height and
		/// obstacle checks pass from activeBattlerPosition to areaCenter. The caller supplies the
		/// active battler's position rather than taking its stored one, so the AI can test tiles it
		/// has not moved to yet.
		/// </summary>
		private List<Character> GetTargets(Character activeBattler, Point activeBattlerPosition, BattleAction action) {
			List<Character> targets = new List<Character>();

			switch (action.Type) {
			case BattleActionType.Attack: {
				foreach (Alliance alliance in alliances)
					foreach (Party party in alliance.parties)
						foreach (Character target in party.characters) {
							// The active battler's own map position may be stale during AI
							// testing, so its tile is taken from activeBattlerPosition instead.
							if (target == activeBattler) {
								if (activeBattlerPosition == action.areaCenter && target.IsAlive
		                            && map.AttackRangeCheckOk(activeBattler, activeBattlerPosition, action.areaCenter)
		                            && map.AttackHeightCheckOk(activeBattler, activeBattlerPosition, action.areaCenter)
		                            && map.AttackObstacleCheckOk(activeBattlerPosition, action.areaCenter))
									targets.Add(target);
							}
							else if (target.MapPositionPoint == action.areaCenter && target.IsAlive
			                         && map.AttackRangeCheckOk(activeBattler, activeBattlerPosition, action.areaCenter)
			                         && map.AttackHeightCheckOk(activeBattler, activeBattlerPosition, action.areaCenter)
			                         && map.AttackObstacleCheckOk(activeBattlerPosition, action.areaCenter))
								targets.Add(target);
						}
			} break;
			case BattleActionType.Skill: {
				// The skill is looked up by id in the game database, so action.SkillId must be a
				// valid id.
				SkillData skill = ((Hartacon)Game).db.SkillData(action.SkillId);
				foreach (Alliance alliance in alliances)
					foreach (Party party in alliance.parties)
						foreach (Character target in party.characters) {
							// Area types other than Burst and Pattern leave inArea false, so they
							// select no one.
							bool inArea = false;
							switch (skill.areaType) {
							case AreaType.Burst: {
								if (target == activeBattler) {
									// Burst area: a character is inside when its Iso.Distance to
									// areaCenter is at most skill.area. Height and obstacle checks
									// run from the caster's tile to the character's tile.
									if (Iso.Distance(activeBattlerPosition, action.areaCenter) <= skill.area
			                            && map.SkillHeightCheckOk(activeBattlerPosition, activeBattlerPosition, skill)
			                            && map.SkillObstacleCheckOk(activeBattlerPosition, activeBattlerPosition, skill))
										inArea = true;
								}
								else if (Iso.Distance(target.MapPositionPoint, action.areaCenter) <= skill.area
			                             && map.SkillHeightCheckOk(activeBattlerPosition, target.MapPositionPoint, skill)
			                             && map.SkillObstacleCheckOk(activeBattlerPosition, target.MapPositionPoint, skill))
									inArea = true;
							} break;
							case AreaType.Pattern: {
								if (target == activeBattler) {
									// Pattern areas are rotated around the caster's tile by
									// action.Direction, with no offset, not around areaCenter. The
									// shape therefore always starts from where the caster stands.
									List<Point> areaPositions = GetSkillAreaPositions(skill, activeBattlerPosition, action.Direction, Point.Zero);
									foreach (Point p in areaPositions) {
										if (p == activeBattlerPosition
				                            && (map.SkillHeightCheckOk(activeBattlerPosition, activeBattlerPosition, skill)
                                                    || map.SkillObstacleCheckOk(activeBattlerPosition, activeBattlerPosition, skill)))
											inArea = true;
									}
								}
								else {
									List<Point> areaPositions = GetSkillAreaPositions(skill, activeBattlerPosition, action.Direction, Point.Zero);
									foreach (Point p in areaPositions) {
										if (p == target.MapPositionPoint
				                            && map.SkillHeightCheckOk(activeBattlerPosition, target.MapPositionPoint, skill)
				                            && map.SkillObstacleCheckOk(activeBattlerPosition, target.MapPositionPoint, skill))
											inArea = true;
									}
								}
							} break;
							}
							// The scope filter runs only on characters already inside the area. A
							// character can be added at most once per call.
							if (inArea) {
								switch (skill.scope) {
									case SkillScope.Ally:
										if (AreAllies(activeBattler, target) && target.IsAlive)
											targets.Add(target);
										break;
									// Fallen picks allied characters that are dead but not buried,
									// for example revival targets.
									case SkillScope.Fallen:
										if (AreAllies(activeBattler, target) && target.IsDead && !target.buried)
											targets.Add(target);
										break;
									case SkillScope.Enemy:
										if (!AreAllies(activeBattler, target) && target.IsAlive)
											targets.Add(target);
										break;
									// Enemies does not check alliance, so any living character in
									// the area is added, including allies and the caster.
									case SkillScope.Enemies:
										if (target.IsAlive)
											targets.Add(target);
										break;
									case SkillScope.Self:
										if (target == activeBattler)
											targets.Add(target);
										break;
									default: break;
								}
							}
						}
			} break;
			}

		    // Order follows alliance, then party, then character iteration. The list is empty when
		    // nothing qualifies.
		    return targets;
		}

		/// <summary>
		/// Builds popups in a fixed order: MP damage, each inflicted state, each cured state, then
		/// weapon, armor, shield and helmet damage, then exactly one of miss, dodged or HP. Each
		/// popup is initialized before it is added.
		/// </summary>
		private List<PopupAnimation> MakeDamageAnimations(Damage damage, Character character)
		{
			List<PopupAnimation> animations = new List<PopupAnimation>();

			if (damage.MpDamage != 0) {
                PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.MPDamage, damage.MpDamage, "", null, null, 0);
                pa.Initialize();
                animations.Add(pa);
            }
            {
                foreach (ValsaRel.StateChange stateChg in damage.inflictedStates) {
                    // A fresh State is built per change so the popup can show its data. The
                    // inflicted fill amount is copied onto it.
                    State state = new State(Game, ((Hartacon)Game).db.StateData(stateChg.id));
                    state.fill = stateChg.fill;
                    state.Initialize();
                    PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.StateAdd, 0, "", character, state, 0);
                    pa.Initialize();
                    animations.Add(pa);
                }
            }
            {
                foreach (ValsaRel.StateChange stateChg in damage.curedStates) {
                    State state = new State(Game, ((Hartacon)Game).db.StateData(stateChg.id));
                    // Cured states are shown with zero fill.
                    state.fill = 0;
                    state.Initialize();
                    PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.StateRemove, 0, "", character, state, 0);
                    pa.Initialize();
                    animations.Add(pa);
                }
            }
            if (damage.WeaponDamage != 0) {
				PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.WeaponDamage, damage.WeaponDamage, "", character, null, 0);
				pa.Initialize();
				animations.Add(pa);
			}
            if (damage.ArmorDamage != 0) {
				PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.ArmorDamage, damage.ArmorDamage, "", character, null, 0);
				pa.Initialize();
				animations.Add(pa);
			}
            if (damage.ShieldDamage != 0) {
				PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.ShieldDamage, damage.ShieldDamage, "", character, null, 0);
				pa.Initialize();
				animations.Add(pa);
			}
            if (damage.HelmetDamage != 0) {
				PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.HelmetDamage, damage.HelmetDamage, "", character, null, 0);
				pa.Initialize();
				animations.Add(pa);
			}
            // Miss takes precedence over dodged, and both suppress the HP popup, even when
            // HpDamage is nonzero.
            if (damage.miss) {
                PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.Miss, 0, "", null, null, 0);
                pa.Initialize();
                animations.Add(pa);
            }
            else if (damage.dodged) {
                PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.Dodged, 0, "", null, null, 0);
                pa.Initialize();
                animations.Add(pa);
            }
            else if (damage.HpDamage != 0 || animations.Count == 0) {
                PopupAnimation pa = new PopupAnimation(this.Game, PopupAnimationType.HPDamage, damage.HpDamage, "", null, null, 0);
                pa.Initialize();
                animations.Add(pa);
            }

		    return animations;
		}

        /// <summary>
        /// Turns damage dealt into negative damage, which adds to HP and MP in the heal math, for
        /// the drainer. Each part is capped by what the target has. Example: HpDamage 30 against 12
        /// HP gives HpDamage -12.
        /// </summary>
        private Damage MakeDrainFromDamage(Damage damage, Character target)
        {
            return new Damage {
                HpDamage = -Math.Min(damage.HpDamage, target.HP),
                MpDamage = -Math.Min(damage.MpDamage, target.MP)
            };
        }

        /// <summary>
        /// Walks the square of side 2*WalkRange+1 around initialActiveBattlerPosition and keeps
        /// on-map cells found in the map's within-distance list. The origin is the turn's starting
        /// tile, not the current one, so the set stays fixed while the battler previews moves.
        /// </summary>
        private List<Point> GetActiveBattlerWalkPositions() {
			List<Point> nonObstacles = map.GetPointsWithinDistance(activeBattler, initialActiveBattlerPosition, new Point(-1,-1), new List<Point>(), activeBattler.WalkRange);
            List<Point> onlyWalkable = new List<Point>();
            for (int x = -activeBattler.WalkRange; x <= activeBattler.WalkRange; x++)
                for (int y = -activeBattler.WalkRange; y <= activeBattler.WalkRange; y++) {
                    Point curPos = new Point(initialActiveBattlerPosition.X + x, initialActiveBattlerPosition.Y + y);
					if (!map.IsPositionInMap(curPos)) continue;
                    // The inner loop adds the cell once per matching entry in nonObstacles.
                    foreach (Point p in nonObstacles)
                        if (p.X == curPos.X && p.Y == curPos.Y)
                            onlyWalkable.Add(curPos);
                }
            return onlyWalkable;
        }

        /// <summary>
        /// When skill.weaponRange is set, the weapon's range replaces the skill's own. Cells of the
        /// square of radius maxRange are kept when they lie on the map and SkillRangeCheckOk
        /// passes.
        /// </summary>
        private List<Point> GetSkillRangePositions(SkillData skill, WeaponData weapon, Point origin) {
            int minRange = skill.weaponRange ? weapon.minRange : skill.minRange;
            int maxRange = skill.weaponRange ? weapon.maxRange : skill.maxRange;
            // This is only a capacity hint. For maxRange 3 it reserves 36 slots, while the square
            // has 49 cells, and the list grows as needed.
            List<Point> result = new List<Point>(4 * maxRange * maxRange);
            for (int x = -maxRange; x <= maxRange; x++)
                for (int y = -maxRange; y <= maxRange; y++) {
                    Point curPos = new Point(origin.X + x, origin.Y + y);
                    if (!map.IsPositionInMap(curPos)) continue;
                    if (map.SkillRangeCheckOk(origin, curPos, skill, weapon))
                        result.Add(curPos);
                }
            return result;
        }

        /// <summary>
        /// Lists the on-map tiles a skill's area covers. Burst uses the diamond-like set within
        /// skill.area of origin shifted by areaOffset. Pattern uses skill.targetTiles, which are
        /// defined for facing Right.
        /// </summary>
        private List<Point> GetSkillAreaPositions(SkillData skill, Point origin, Direction direction, Point areaOffset) {
            List<Point> result = new List<Point>(Math.Max(skill.targetTiles.Count, 4 * skill.area * skill.area));
            switch (skill.areaType) {
            case AreaType.Burst:
                for (int x = -skill.area; x <= skill.area; x++)
                    for (int y = -skill.area; y <= skill.area; y++) {
                        Point curPos = new Point(origin.X + areaOffset.X + x, origin.Y + areaOffset.Y + y);
                        if (!map.IsPositionInMap(curPos)) continue;
                        // Distance is measured on the unshifted offset (x, y). This makes the
                        // shape the same wherever the area is centred.
                        if (Iso.Distance(Point.Zero, new Point(x, y)) <= skill.area)
                            result.Add(curPos);
                    }
                break;

            // Pattern ignores areaOffset and rotates each tile in quarter turns. Up maps (x,y) to
            // (-y,x), Left to (-x,-y) and Down to (y,-x). Example: tile (1,0) facing Up lands at
            // (origin.X, origin.Y+1).
            case AreaType.Pattern:
                for (int i = 0; i < skill.targetTiles.Count; i++) {
                    Point p = skill.targetTiles[i];
                    Point v = Point.Zero;
                    switch (direction) {
                    case Direction.Right: v = new Point(origin.X + p.X, origin.Y + p.Y); break;
                    case Direction.Up:    v = new Point(origin.X - p.Y, origin.Y + p.X); break;
                    case Direction.Left:  v = new Point(origin.X - p.X, origin.Y - p.Y); break;
                    case Direction.Down:  v = new Point(origin.X + p.Y, origin.Y - p.X); break;
                    }
                    if (map.IsPositionInMap(v))
					    result.Add(v);
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Uses the same quarter-turn rotation as Pattern areas, but applies no map-bounds filter,
        /// so returned points can lie off the map.
        /// </summary>
        private List<Point> GetSkillSupportPositions(SkillData skill, Point origin, Direction direction) {
            List<Point> result = new List<Point>();
            foreach (Point p in skill.supportTiles) {
                Point v = Point.Zero;
                switch (direction) {
                case Direction.Right: v = new Point(origin.X + p.X, origin.Y + p.Y); break;
                case Direction.Up:    v = new Point(origin.X - p.Y, origin.Y + p.X); break;
                case Direction.Left:  v = new Point(origin.X - p.X, origin.Y - p.Y); break;
                case Direction.Down:  v = new Point(origin.X + p.Y, origin.Y - p.X); break;
                }
                result.Add(v);
            }
            return result;
        }
		
		/// <summary>
		/// Keeps every on-map cell within the square of radius weapon.maxRange for which
		/// AttackRangeCheckOk passes for this character from origin.
		/// </summary>
		private List<Point> GetWeaponRangePositions(Character character, WeaponData weapon, Point origin) {
            List<Point> result = new List<Point>();
			for (int x = -weapon.maxRange; x <= weapon.maxRange; x++)
                for (int y = -weapon.maxRange; y <= weapon.maxRange; y++) {
                    Point curPos = new Point(origin.X + x, origin.Y + y);
                    if (!map.IsPositionInMap(curPos)) continue;
                    if (map.AttackRangeCheckOk(character, origin, curPos))
                        result.Add(curPos);
                }
			return result;
        }

		/// <summary>
		/// The sub-phase is switched and aiActionReady cleared before the thread starts. This stops
		/// UpdateAIWorking from acting on a previous result. SelectAIAction then runs alongside the
		/// game loop and reads and writes scene and map state.
		/// </summary>
		private void StartAI() {
			subPhase = SubPhase.AIWorking;
			ClearCommandHelp();
			aiActionReady = false;

			// Starting the thread is the last step, after all the flags above are set.
			System.Threading.Thread t = new System.Threading.Thread(SelectAIAction);
            t.Start();
		}

		private void SelectAIAction() {
			// add indications for possible activeBattlerWalkPositions
			foreach (var position in activeBattlerWalkPositions) {
                MapObject _indicator = new MapObject(this.Game, this.Game.Content.Load<TileData>("XML/Animations/Tiles/MoveRange"), MapObjectType.RangeIndicator, this.spriteBatch);
                _indicator.Initialize();

            	_indicator.x = position.X;
                _indicator.y = position.Y;
                _indicator.height = map.TerrainHeight(new Point(_indicator.x, _indicator.y));
                map.AddAreaIndicator(_indicator);
            }
            activeBattler.StartThinking();


			foreach (var position in activeBattlerWalkPositions) {
				MapObject indicator = new MapObject(this.Game, this.Game.Content.Load<TileData>("XML/Animations/Tiles/MoveRange"), MapObjectType.RangeIndicator, this.spriteBatch);
                indicator.Initialize();

            	indicator.x = position.X;
                indicator.y = position.Y;
                indicator.height = map.TerrainHeight(new Point(indicator.x, indicator.y));
                map.AddAreaIndicator(indicator);
            }
            activeBattler.StartThinking();

			// The seed is the current millisecond, 0 to 999. The generator is passed to GetScore
			// for every candidate.
			HTRandom rand = new HTRandom(DateTime.Now.Millisecond);
			// The worker pauses half a second after drawing the indicators and before it starts
			// searching.
			System.Threading.Thread.Sleep(500);

			// score is the running best, shared by all three search passes. A candidate is kept
			// only if it beats every earlier kept one, so actions grows in rising score order.
			double score = 0;
            List<BattleAction> actions = new List<BattleAction>();

            WeaponData weaponData = ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id);

			foreach (var walkPoint in activeBattlerWalkPositions) {
				// Walk tiles that are not available to this battler are skipped.
				if (!map.IsPositionAvailable(walkPoint, activeBattler)) continue;

				// Both factors depend only on the tile. They are computed once per tile and
				// applied to every candidate from it, so closeness to allies adds to a score and
				// closeness to enemies subtracts from it.
				double exposure = ExposureFactor(activeBattler, walkPoint);
				double aggregation = AggregationFactor(activeBattler, walkPoint);

                foreach (var atkPoint in GetWeaponRangePositions(activeBattler, weaponData, walkPoint)) {
				    BattleAction attack = new BattleAction();
				    // Here the path holds only the destination tile. The real path is computed
				    // once a winner is chosen.
				    attack.Attack(atkPoint, new List<Point>{walkPoint}, Iso.GetDirection(walkPoint, atkPoint));
				    List<Character> targets = GetTargets(activeBattler, walkPoint, attack);

				    double testScore = GetScore(activeBattler, attack, targets, rand) + aggregation - exposure;
                    // Example: with best 2.5 and threshold 1, a candidate with one target and
                    // score 3.0 is appended and becomes the new best. A candidate scoring 2.0 is
                    // dropped.
                    if (targets.Count > 0 && testScore > score && testScore > aiActionActivationThreshold) {
                        attack.aiScore = testScore;
                        score = testScore;
                        actions.Add(attack);
                    }
                }
            }

            foreach (var walkPoint in activeBattlerWalkPositions) {
				if (!map.IsPositionAvailable(walkPoint, activeBattler)) continue;

				double exposure = ExposureFactor(activeBattler, walkPoint);
				double aggregation = AggregationFactor(activeBattler, walkPoint);

				// The second pass covers physical Pattern skills usable from this tile, each tried
				// in all four facings.
				foreach (int skillId in activeBattler.SkillIds(SkillCategory.Physical)) {
                    SkillData skill = ((Hartacon)Game).db.SkillData(skillId);
                    if (!activeBattler.CanUseSkill(skill, walkPoint)) continue;
                    if (skill.areaType != AreaType.Pattern) continue;

					Direction[] directions = { Direction.Left, Direction.Down, Direction.Up, Direction.Right };
					foreach (Direction testDirection in directions) {
						// Facings whose support tiles are not reachable and available are skipped.
						if (!AreSupportTilesReachableAndAvailable(skill, walkPoint, testDirection)) continue;

						BattleAction act = new BattleAction();
				        // For Pattern skills the area center is the walk tile itself, matching
				        // GetTargets, which rotates the pattern around the caster.
				        act.Skill(walkPoint, testDirection, skill, new List<Point>{walkPoint});
				        List<Character> targets = GetTargets(activeBattler, walkPoint, act);

				        double testScore = GetScore(activeBattler, act, targets, rand) + aggregation - exposure;
                        if (targets.Count > 0 && testScore > score && testScore > aiActionActivationThreshold) {
                            act.aiScore = testScore;
                            score = testScore;
                            actions.Add(act);
                        }
                    }
				}
            }

			// The third pass aims each usable physical Burst skill at every tile in its range from
			// this walk tile.
			foreach (var walkPoint in activeBattlerWalkPositions) {
				if (!map.IsPositionAvailable(walkPoint, activeBattler)) continue;

				double exposure = ExposureFactor(activeBattler, walkPoint);
				double aggregation = AggregationFactor(activeBattler, walkPoint);

                foreach (int skillId in activeBattler.SkillIds(SkillCategory.Physical)) {
					SkillData skill = ((Hartacon)Game).db.SkillData(skillId);
					if (!activeBattler.CanUseSkill(skill, walkPoint)) continue;
					if (skill.areaType != AreaType.Burst) continue;

					foreach (var skillRange in GetSkillRangePositions(skill, weaponData, walkPoint)) {
					    
						BattleAction act = new BattleAction();
				        act.Skill(skillRange, Iso.GetDirection(walkPoint, skillRange), skill, new List<Point>{walkPoint});
				        List<Character> targets = GetTargets(activeBattler, walkPoint, act);

				        double testScore = GetScore(activeBattler, act, targets, rand) + aggregation - exposure;
                        if (targets.Count > 0 && testScore > score && testScore > aiActionActivationThreshold) {
                            act.aiScore = testScore;
                            score = testScore;
                            actions.Add(act);
                        }
                    }
                }
            }

			if (actions.Count > 0) {
				// The sort is descending, so actions[0] has the highest aiScore.
				actions.Sort(SortByScore);
				BattleAction action = actions[0];
				List<Character> targets = GetTargets(activeBattler, action.preActionPath[action.preActionPath.Count-1], action);

				// fix d pad
				Point to = action.preActionPath[action.preActionPath.Count-1];
				// The one-point placeholder path is replaced with a real path from the battler's
				// current tile to the chosen tile.
				action.preActionPath = map.PathFromTo(activeBattler, activeBattler.MapPositionPoint, to, new Point(-1,-1), new List<Point>());

                switch (action.Type) {
				case BattleActionType.Attack:
					activeBattler.SetActionAttack(action.areaCenter, action.preActionPath, action.Direction);
					break;
				case BattleActionType.Skill:
					SkillData skill = ((Hartacon)Game).db.SkillData(action.SkillId);
					activeBattler.SetActionSkill(action.areaCenter, action.Direction, skill, action.preActionPath);
                    break;
                }
			}
            else {
                // With no qualifying action, the battler picks the most attractive character to
                // approach and guard near. Scores use the same threshold, and mostCost is the
                // running maximum.
                double mostCost = 0;
                Character p = null;
                foreach (var c in characters) {
                    if (c == activeBattler || !c.IsAlive || AreAllies(activeBattler, c)) continue;
					double exposure = ExposureFactor(activeBattler, c.MapPositionPoint);
					double aggregation = AggregationFactor(activeBattler, c.MapPositionPoint);

                    BattleAction act = new BattleAction();
                    act.Attack(c.MapPositionPoint, new List<Point>{ c.MapPositionPoint }, Iso.GetDirection(c.MapPositionPoint, c.MapPositionPoint));
                    double thisCost = GetScore(activeBattler, act, new List<Character>{ c }, rand) + aggregation - exposure;
                    // Far characters are discounted by reach. With WalkRange 4 at distance 8 the
                    // score is halved. Within reach the factor caps at 1.
                    double d = Math.Min(1, activeBattler.WalkRange / (double)Iso.Distance(activeBattler.MapPositionPoint, c.MapPositionPoint));
                    thisCost *= d;
                    if (thisCost > mostCost && thisCost > aiActionActivationThreshold) {
                        mostCost = thisCost;
                        p = c;
                    }
                }
                // This loop considers every living character other than the battler, allies
                // included, with each physical skill the battler can use at that character's tile.
                foreach (var c in characters) {
                    if (!c.IsAlive || c == activeBattler) continue;
                    foreach (int skillId in activeBattler.SkillIds(SkillCategory.Physical)) {
                        SkillData skill = ((Hartacon)Game).db.SkillData(skillId);
                        if (!activeBattler.CanUseSkill(skill, c.MapPositionPoint)) continue;

					    double exposure = ExposureFactor(activeBattler, c.MapPositionPoint);
					    double aggregation = AggregationFactor(activeBattler, c.MapPositionPoint);

                        BattleAction act = new BattleAction();
                        act.Skill(c.MapPositionPoint, Iso.GetDirection(c.MapPositionPoint, c.MapPositionPoint), skill, new List<Point>{ c.MapPositionPoint });
                        double thisCost = GetScore(activeBattler, act, new List<Character>{ c }, rand) + aggregation - exposure;
                        double d = Math.Min(1, activeBattler.WalkRange / (double)Iso.Distance(activeBattler.MapPositionPoint, c.MapPositionPoint));
                        thisCost *= d;
                        if (thisCost > mostCost && thisCost > aiActionActivationThreshold) {
                            mostCost = thisCost;
                            p = c;
                        }
                    }
                }
                // mostCost only rises together with an assignment to p, so p is non-null here.
                if (mostCost > 0) {
					Point target = p.MapPositionPoint;
					List<Point> path = new List<Point>();
					List<Point> additionalExclusions = new List<Point>();
					// The path includes its start tile, so Count-1 is the step count. It is
					// trimmed to WalkRange steps, then trailing tiles the battler cannot stop on
					// are dropped. A dropped tile that is walkable is excluded instead, and the
					// path is recomputed. Example: WalkRange 3 and a path of 6 points trims to 4.
					path = map.PathFromTo(activeBattler, activeBattler.MapPositionPoint, target, target, additionalExclusions);
					bool maxPathReached = false;
					while (!maxPathReached) {
						// An empty path becomes the battler's own tile, so path[path.Count-1]
						// below always exists.
						if (path.Count <= 0)
							path = new List<Point> { activeBattler.MapPositionPoint };
						maxPathReached = true;
						while (path.Count - 1 > activeBattler.WalkRange)
							path.RemoveAt(path.Count - 1);
						while (path.Count > 1 && !map.IsPositionAvailable(path[path.Count - 1], activeBattler)) {
							if (map.IsPositionWalkable(path[path.Count-1], activeBattler.party.alliance)) {
								additionalExclusions.Add(path[path.Count-1]);
								path = map.PathFromTo(activeBattler, activeBattler.MapPositionPoint, target, target, additionalExclusions);
								maxPathReached = false;
								break;
							}
							path.RemoveAt(path.Count-1);
						}
					}

                    // The battler faces toward the nearest enemy as seen from its final tile.
                    Direction guardDirection = GetGuardDirection(path[path.Count-1]);
                    activeBattler.SetActionGuard(path, guardDirection);                    
                }
                else {
                    // With no worthwhile target, the battler moves toward its alliance's HP center
                    // using the same trimming loop.
                    Point target = map.GetAllianceHpCenter(activeBattler.party.alliance);
					List<Point> path = new List<Point>();
					List<Point> additionalExclusions = new List<Point>();
					path = map.PathFromTo(activeBattler, activeBattler.MapPositionPoint, target, target, additionalExclusions);
					bool maxPathReached = false;
					while (!maxPathReached) {
						if (path.Count <= 0)
							path = new List<Point> { activeBattler.MapPositionPoint };
						maxPathReached = true;
						while (path.Count - 1 > activeBattler.WalkRange)
							path.RemoveAt(path.Count - 1);
						while (path.Count > 1 && !map.IsPositionAvailable(path[path.Count - 1], activeBattler)) {
                            if (map.IsPositionWalkable(path[path.Count-1], activeBattler.party.alliance)) {
								additionalExclusions.Add(path[path.Count-1]);
								path = map.PathFromTo(activeBattler, activeBattler.MapPositionPoint, target, target, additionalExclusions);
								maxPathReached = false;
								break;
							}
							path.RemoveAt(path.Count-1);
						}
					}

                    Direction guardDirection = GetGuardDirection(path[path.Count-1]);
                    activeBattler.SetActionGuard(path, guardDirection);
                }
            }
			// This flag is set only after an action has been assigned to the battler.
			// UpdateAIWorking waits for it.
			aiActionReady = true;
		}

		/// <summary>
		/// Called each update while the AI works. Once the worker finishes, it clears the move
		/// indicators and passes control on through ActionDecided.
		/// </summary>
		private void UpdateAIWorking() {
			if (aiActionReady) {
				map.ClearAreaIndicators();
				ActionDecided();
			}
		}

		/// <summary>
		/// Comparator for a descending order of aiScore. Equal scores return 0.
		/// </summary>
		public static int SortByScore(BattleAction a, BattleAction b) {
			if (a.aiScore < b.aiScore) return 1;
			else if (a.aiScore > b.aiScore) return -1;
			return 0;
		}

        /// <summary>
        /// Faces the second point of the path to the closest enemy. When that path has one point or
        /// fewer, it keeps the Left default.
        /// </summary>
        private Direction GetGuardDirection(Point pathLast) {
			Direction guardDirection = Direction.Left;
			Point[] additionalExclusions = new Point[0];
            List<Point> path = map.PathToClosestEnemy(activeBattler, pathLast, additionalExclusions);
           	if (path.Count > 1)
           		guardDirection = Iso.GetDirection(pathLast, path[1]);
            return guardDirection;
		}

        /// <summary>
        /// Joins names with ", ". TrimEnd removes the trailing separator and also any commas or
        /// spaces that end the last name. An empty list gives an empty string.
        /// </summary>
        private string GetTargetNames(List<Character> targets) {
            string result = "";
            foreach (var target in targets)
            	result += target.name + ", ";
            result = result.TrimEnd(' ', ',');
            return result;
        }

        /// <summary>
        /// Mean HP of the living characters only. Dead ones affect neither the sum nor the count.
        /// </summary>
        public double AvgHP() {
            double avg = 0;
            int cnt = 0;
            foreach (Character c in characters) {
                if (!c.IsAlive) continue;
                ++cnt;
                avg += c.HP;
            }
            return avg / cnt;
        }

        /// <summary>
        /// Negative HpDamage heals, and the new HP is clamped to 0..MaxHP. Example: MaxHP 100, HP
        /// 40, HpDamage -30 gives 70 and a score of 0.3*aiHealWeight. A raise bonus is added when
        /// HP goes from 0 to above 0. Each cured state that is currently active adds the ailment
        /// weight, scaled by 1+0.2 times the state id.
        /// </summary>
        private double HealFactor(Character target, Damage damage) {
            double currentHealth = target.HP;
            double aiNewHealth = Math.Max(0, Math.Min(target.MaxHP, target.HP - damage.HpDamage));
            double aiScore = (aiHealWeight * (aiNewHealth-currentHealth) / target.MaxHP);
            if (aiNewHealth > 0 && currentHealth == 0)
                aiScore += aiRaiseWeight;
            foreach (ValsaRel.StateChange sc in damage.curedStates) {
                if (target.battleStatus.IsStateActive(sc.id))
                    aiScore += aiStatusAilmentWeight * (1 + 0.2 * sc.id);
            }
            return aiScore;
        }

        /// <summary>
        /// Scores the fraction of current HP removed. Example: HP 50 and HpDamage 20 gives
        /// 0.4*aiDamageWeight. HpDamage 60 clamps the new HP to 0, scoring the full weight plus
        /// aiKillWeight. Only inflicted states not already active add the ailment weight. A
        /// counterattack multiplies the whole score.
        /// </summary>
        private double DamageFactor(Character target, Damage damage) {
            double currentHealth = target.HP;
            double aiNewHealth = Math.Max(0, Math.Min(target.MaxHP, target.HP - damage.HpDamage));
            double aiScore = (aiDamageWeight * (currentHealth-aiNewHealth) / currentHealth);
            if (aiNewHealth == 0)
                aiScore += aiKillWeight;
            foreach (ValsaRel.StateChange sc in damage.inflictedStates) {
                if (!target.battleStatus.IsStateActive(sc.id))
                    aiScore += aiStatusAilmentWeight * (1 + 0.2 * sc.id);
            }

            if (damage.counterattack)
                aiScore *= aiCounterAttackWeight;
            
            return aiScore;
        }


        /// <summary>
        /// The cost is weighed against current MP. Example: cost 10 with 40 MP gives
        /// 0.25*aiMpConsumptionWeight.
        /// </summary>
        private double MpConsumptionFactor(Character character, int mpConsumption) {
            double mpLeft = character.MP;
            double mpMax = character.MP;
            double aiScore = (aiMpConsumptionWeight * mpConsumption / mpLeft);
            return aiScore;
        }

        /// <summary>
        /// Each living non-ally whose walk range reaches past the distance to position adds
        /// WalkRange minus distance. Example: an enemy with WalkRange 4 at distance 1 adds 3.
        /// </summary>
        private double ExposureFactor(Character character, Point position) {
            double result = 0;
			foreach (var p in characters) {
				if (!AreAllies(character, p) && p.IsAlive) {
					double d = Iso.Distance(position, p.MapPositionPoint);
					if (d < p.WalkRange)
						result += p.WalkRange - d;
				}
			}
			return result;
        }

        /// <summary>
        /// Mirrors ExposureFactor for living allies other than the character, using each ally's own
        /// WalkRange.
        /// </summary>
        private double AggregationFactor(Character character, Point position) {
            double result = 0;
			foreach (var p in characters) {
				if (p != character && AreAllies(character, p) && p.IsAlive) {
					double d = Iso.Distance(position, p.MapPositionPoint);
					if (d < p.WalkRange)
						result += p.WalkRange - d;
				}
			}
			return result;
        }
    }
}

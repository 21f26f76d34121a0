/*
 * Runs several stages of a battle turn: choosing a walk target on the grid, picking a skill or an
 * item, committing the chosen action, removing parties whose players left, reacting to a closed
 * room, and playing the action itself. Each Start method sets phase or subPhase and opens windows.
 * The matching Update method runs every frame, reads input or counts down the shared timeout or
 * waitCount, and then calls the next Start or a Resume method. Fields such as activeBattler,
 * moveTargetPosition, ghostParties, ghostCharacterIndex, actionSequences and actionTargets carry
 * state between calls, so each Start must run before its Update.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Steamworks;
using ValsaRel;

namespace PrineFen
{
	public partial class SceneBattle : SceneBase
	{
		#region Movement Target Selection
		/// <summary>
		/// Runs every frame while the player picks a destination. X restores the saved position and
		/// facing and returns to the command menu, B returns without restoring, and A confirms. Any
		/// other input moves the cursor, but only onto points in activeBattlerWalkPositions.
		/// </summary>
		private void UpdateMoveTargetSelection()
		{
			if (Input.Trigger(Command.X, (int)activeBattler.party.partyControl) || Click(Command.X))
			{
				// Only X restores initialActiveBattlerPosition and
				// initialActiveBattlerOrientation, so X undoes any earlier repositioning while B
				// keeps the current place.
				activeBattler.MapPosition = new Vector2((float)initialActiveBattlerPosition.X, (float)initialActiveBattlerPosition.Y);
				activeBattler.orientation = initialActiveBattlerOrientation;
				EndMoveTargetMovement();
				ResumeCommandSelection();
			}
			else if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
			{
				EndMoveTargetMovement();
				ResumeCommandSelection();
			}
			else if ((Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || Click(Command.A)) && map.IsPositionAvailable(moveTargetPosition, activeBattler))
			{
				// A tile can be in the walk set and still fail IsPositionAvailable; in that case
				// the A press is ignored and selection continues.
				EndMoveTargetMovement();
				StartMoveToTarget();
			}
			else
			{
				bool change = false;
				// c, cc, r and rr share the index order up, right, down, left, so index i links an
				// input to a neighbour tile. cc gives a second way to press direction i: repeat
				// the first command while holding the second. For example, index 0 is LTUp
				// repeated with LTLeft held.
				Command[] c = {Command.DUp, Command.DRight, Command.DDown, Command.DLeft};
				Command[][] cc = {new Command[2]{Command.LTUp, Command.LTLeft},
								  new Command[2]{Command.LTRight, Command.LTUp},
								  new Command[2]{Command.LTDown, Command.LTRight},
								  new Command[2]{Command.LTLeft, Command.LTDown}};
				for (int i = 0; i < 4; i++)
				{
					// Input.Rotate turns each command by the camera rotation, so a press on screen
					// moves along the rotated grid.
					if (Input.Repeat(Input.Rotate(c[i], map.camera.rotation), (int)activeBattler.party.partyControl) || (Input.Repeat(Input.Rotate(cc[i][0], map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(cc[i][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
					{
						// r[i] is the orthogonal neighbour of the cursor. From (5,5), index 1
						// tries (6,5). r is rebuilt from the current cursor on each pass, so two
						// held directions can each take a step in the same frame.
						Point[] r = {new Point(moveTargetPosition.X,   moveTargetPosition.Y-1),
									 new Point(moveTargetPosition.X+1, moveTargetPosition.Y  ),
									 new Point(moveTargetPosition.X,   moveTargetPosition.Y+1),
									 new Point(moveTargetPosition.X-1, moveTargetPosition.Y  )};
						if (activeBattlerWalkPositions.Contains(r[i]))
						{
							moveTargetPosition = r[i];
							change = true;
						}
					}
				}
				// The diagonal fallback runs only when no orthogonal step was possible. It tries
				// the two diagonals beside the pressed direction, so the cursor can slide around a
				// tile that cannot be walked on.
				if (!change)
				{
					for (int i = 0; i < 4; i++)
					{
						if (Input.Repeat(Input.Rotate(c[i], map.camera.rotation), (int)activeBattler.party.partyControl) || (Input.Repeat(Input.Rotate(cc[i][0], map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(cc[i][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
						{
							// For up (index 0) from (5,5), the candidates are (4,4) and (6,4). rr
							// is built before any assignment, so both candidates come from the
							// same starting cursor.
							Point[][] rr = {new Point[2]{new Point(moveTargetPosition.X-1, moveTargetPosition.Y-1),
														 new Point(moveTargetPosition.X+1, moveTargetPosition.Y-1)},
											new Point[2]{new Point(moveTargetPosition.X+1, moveTargetPosition.Y-1),
														 new Point(moveTargetPosition.X+1, moveTargetPosition.Y+1)},
											new Point[2]{new Point(moveTargetPosition.X-1, moveTargetPosition.Y+1),
														 new Point(moveTargetPosition.X+1, moveTargetPosition.Y+1)},
											new Point[2]{new Point(moveTargetPosition.X-1, moveTargetPosition.Y-1),
														 new Point(moveTargetPosition.X-1, moveTargetPosition.Y+1)}};
							if (activeBattlerWalkPositions.Contains(rr[i][0]))
							{
								moveTargetPosition = rr[i][0];
								change = true;
							}
							// This check runs even when the first diagonal matched. If both are
							// walkable, the second wins: (6,4) in the example.
							if (activeBattlerWalkPositions.Contains(rr[i][1]))
							{
								moveTargetPosition = rr[i][1];
								change = true;
							}
						}
					}
				}
				// A hovered tile in the walk set overrides the keyboard cursor. A left click on it
				// confirms the same way A does and returns early, so areaOffset and
				// RefreshMovementTarget are skipped that frame.
				if (map.PointedTile != null)
				{
					Point pointedPosition = new Point((int)map.PointedTile.x, (int)map.PointedTile.y);
					if (activeBattlerWalkPositions.Contains(pointedPosition))
					{
						if (moveTargetPosition != pointedPosition)
						{
							moveTargetPosition = pointedPosition;
							change = true;
						}
						if (Input.MouseLeftClick() && map.IsPositionAvailable(moveTargetPosition, activeBattler))
						{
							EndMoveTargetMovement();
							StartMoveToTarget();
							return;
						}
					}
				}
				// areaOffset is the cursor's offset from the battler's current tile. A battler at
				// (3,3) with the cursor at (5,2) gives (2,-1). RefreshMovementTarget is told
				// whether the cursor moved this frame.
				areaOffset = new Point(moveTargetPosition.X - activeBattler.MapPositionPoint.X, moveTargetPosition.Y - activeBattler.MapPositionPoint.Y);
				RefreshMovementTarget(change);
			}
		}
		
		/// <summary>
		/// Clears both the range indicators and the area indicators on the map.
		/// </summary>
		private void EndMovementTargetSelection()
		{
			map.ClearRangeIndicators();
			map.ClearAreaIndicators();
		}
		
		/// <summary>
		/// Starts the walk to the chosen tile. It asks the map for a path from the battler's
		/// current tile to moveTargetPosition, hands the path to the battler, points the camera at
		/// the battler and clears the command help. UpdateMoveToTarget then waits for the path to
		/// run out.
		/// </summary>
		private void StartMoveToTarget()
		{
			subPhase = SubPhase.MoveToTarget;
			List<Point> path = map.PathFromTo(activeBattler, activeBattler.MapPositionPoint, moveTargetPosition , new Point(-1, -1), new List<Point>());
			activeBattler.SetPath(path);
			map.cameraMode = CameraMode.ActiveBattler;
			ClearCommandHelp();
		}
		
		private void UpdateMoveToTarget()
		{
			// The battler is treated as arrived once it has no path left; control then goes back
			// to command selection.
			if (!activeBattler.HasPath())
			{
				EndMoveToTarget();
				ResumeCommandSelection();
			}
		}
		
		private void EndMoveToTarget()
		{
		}
		#endregion
		
		#region Skill Selection
		/// <summary>
		/// Turns off the command selector so it stops reading input, binds the skills window to the
		/// battler, and fills the info window with the highlighted skill, the weapon's data and the
		/// class id. The help lines and the overlay match ResumeSkillSelection.
		/// </summary>
		private void StartSkillSelection()
		{
			subPhase = SubPhase.SkillSelection;
			characterCommandSelector.Active = false;
			skillsWindow.Character = activeBattler;
			skillsWindow.Active = true;
			skillsWindow.Show();
			skillInfoWindow.Skill = skillsWindow.Skill;
			skillInfoWindow.Weapon = ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id);
			skillInfoWindow.ClassId = activeBattler.characterClass.id;
			skillInfoWindow.Show();
			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Change Category", Command.Right, Command.Left));
			CommandHelpListAdd(new CommandHelp(start, "Settings", Command.Start));
			Overlay(BattleOverlayZ);
		}
		
		/// <summary>
		/// Refreshes the info panel every frame from the highlighted skill. warningWeapon is set
		/// when the battler lacks the weapon that skill requires.
		/// </summary>
		private void UpdateSkillSelection(GameTime gameTime)
		{
			skillInfoWindow.Skill = skillsWindow.Skill;
			skillInfoWindow.warningWeapon = !activeBattler.HasRequiredWeapon(skillsWindow.Skill);
			
			if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
			{
				EndSkillSelection();
				ResumeCommandSelection();
			}
			else if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || skillsWindow.SelectionClick || Click(Command.A))
			{
				// A confirm (key, a click in the list, or a help click) goes on to area selection
				// only when a skill is highlighted and CanUseSkill passes from the battler's
				// current tile; otherwise nothing happens.
				if (skillsWindow.Skill != null && activeBattler.CanUseSkill(skillsWindow.Skill, activeBattler.MapPositionPoint))
				{
					skillsWindow.Active = false;
					skillsWindow.Hide();
					skillInfoWindow.Hide();
					subPhase = SubPhase.SkillAreaSelection;
					StartAreaSelection();
					HideOverlay();
				}
			}
			else
			{
				// Only clicks on the Change Category help entries are handled here.
				if (Click(Command.Right))
				{
					skillsWindow.NextCategory();
				}
				else if (Click(Command.Left))
				{
					skillsWindow.PrevCategory();
				}
			}
		}
		
		/// <summary>
		/// Reactivates the skill list with the same help and overlay as StartSkillSelection. It
		/// does not reassign Character, Weapon or ClassId on the windows.
		/// </summary>
		private void ResumeSkillSelection()
		{
			subPhase = SubPhase.SkillSelection;
			skillsWindow.Active = true;
			skillsWindow.Show();
			skillInfoWindow.Show();
			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Change Category", Command.Right, Command.Left));
			CommandHelpListAdd(new CommandHelp(start, "Settings", Command.Start));
			Overlay(BattleOverlayZ);
		}
		
		private void EndSkillSelection()
		{
			skillsWindow.Active = false;
			skillsWindow.Hide();
			skillInfoWindow.Hide();
			HideOverlay();
		}		
		#endregion
		
		#region Equip Selection
		/// <summary>
		/// Builds a new inventory window on each entry. Any previous one is taken out of Windows
		/// first, so only one stays registered. The new window has no equipment-type or
		/// weapon-category filter, lists the battler's party, and sits 500 above BattleOverlayZ so
		/// it draws over the overlay. It starts invisible, with its hide and show positions set
		/// before Show.
		/// </summary>
		private void StartEquipSelection()
		{
			subPhase = SubPhase.EquipSelection;
			characterCommandSelector.Active = false;
			if (inventoryWindow != null)
				Windows.Remove(inventoryWindow);
			inventoryWindow = new WindowInventory(Game, 0, 192, EquipmentType.NONE, WeaponCategory.None, activeBattler.party);
			inventoryWindow.Initialize();
			inventoryWindow.Z = BattleOverlayZ + 500;
			inventoryWindow.Active = true;
			inventoryWindow.autoPositioning = true;
			inventoryWindow.hidePosition = new Point(-244, 192);
			inventoryWindow.showPosition = new Point(96, 192);
			inventoryWindow.Visible = false;
			inventoryWindow.Show();
			equipmentInfoWindow.Show();
			Windows.Add(inventoryWindow);
			
			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Settings", Command.Start));
			Overlay(BattleOverlayZ);
		}
		
		private void UpdateEquipSelection(GameTime gameTime)
		{
			// The selected object is cast to Weapon every frame to fetch its data for the info
			// window.
			equipmentInfoWindow.EquipmentData = ((Hartacon)Game).db.WeaponData(((Weapon)inventoryWindow.EquipmentObject).id);
			if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
			{
				EndEquipSelection();
				ResumeCommandSelection();
			}
			else if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || inventoryWindow.SelectionClick || Click(Command.A))
			{
				// && binds tighter than ||, so id 0 passes on its own. Any other item must be
				// equipped by no party member and must pass CanEquip.
				if (inventoryWindow.EquipmentObject.id == 0 || activeBattler.party.WhichCharacterEquips(inventoryWindow.EquipmentObject) == null && activeBattler.CanEquip(inventoryWindow.EquipmentObject))
				{
					EndEquipSelection();
					// The windows close before the action is recorded. The action holds an empty
					// path, the current facing, and the item's id and health.
					activeBattler.SetActionEquip(new List<Point>(), (Direction)activeBattler.orientation, inventoryWindow.EquipmentObject.id, inventoryWindow.EquipmentObject.health);
					ActionDecided();
				}
			}
		}
		
		private void EndEquipSelection()
		{
			inventoryWindow.Active = false;
			inventoryWindow.Hide();
			equipmentInfoWindow.Hide();
			HideOverlay();
		}
		#endregion
		
		#region Action Decision
		/// <summary>
		/// While phase is Phase8_Settings or PhaseSessionClosed, this blocks the calling thread in
		/// 100 ms sleeps. The loop ends only when phase changes, which this method never does
		/// itself. Afterwards a local player who is neither berserk nor confused takes the local
		/// route, and every other battler takes the AI route.
		/// </summary>
		private void ActionDecided()
		{
			while (phase == Phase.Phase8_Settings || phase == Phase.PhaseSessionClosed)
			{
				System.Threading.Thread.Sleep(100);
			}
			if (Party.IsLocalPlayer(activeBattler.party.partyControl) && !activeBattler.HasBerserk() && !activeBattler.HasChaos())
			{
				ActionDecidedLocal();
			}
			else
			{
				ActionDecidedAI();
			}
		}
		
		/// <summary>
		/// Stops the turn timeout. When online, it records preActionPath from the initial position
		/// to the current tile so other peers can replay the walk; StartPathMovement replays it for
		/// Remote parties. The host sends the action and starts Phase 4 at once, while a client
		/// sends it and waits for an acknowledgement. Offline play goes straight to Phase 4.
		/// </summary>
		private void ActionDecidedLocal()
		{
			StopTurnTimeout();
			if (Utils.IsOnline(battleOptions.battleType))
			{
				activeBattler.action.preActionPath = map.PathFromTo(activeBattler, initialActiveBattlerPosition, activeBattler.MapPositionPoint , new Point(-1, -1), new List<Point>());
				if (isHost)
				{
					((RoomHostProtocol)protocol).SendBattleCommand(activeBattler.action);
					EndPhaseThree();
					StartPhase4_Action();
				}
				else
				{
					((RoomClientProtocol)protocol).SendBattleCommand(activeBattler.action);
					StartCommandAckWaiting();
				}
			}
			else
			{
				EndPhaseThree();
				StartPhase4_Action();
			}
		}
		
		/// <summary>
		/// Same routing as ActionDecidedLocal, except that it does not stop the turn timeout or
		/// compute preActionPath; the action is sent as it stands.
		/// </summary>
		private void ActionDecidedAI()
		{
			if (Utils.IsOnline(battleOptions.battleType))
			{
				if (isHost)
				{
					((RoomHostProtocol)protocol).SendBattleCommand(activeBattler.action);
					EndPhaseThree();
					StartPhase4_Action();
				}
				else
				{
					((RoomClientProtocol)protocol).SendBattleCommand(activeBattler.action);
					StartCommandAckWaiting();
				}
			}
			else
			{
				EndPhaseThree();
				StartPhase4_Action();
			}
		}
		#endregion
		
		#region Phase 1: Ghost Parties
		/// <summary>
		/// Runs when parties have been left by their players. It closes whatever command sub-phase
		/// is open and decides whether the turn will end or restart. Both flags start false and are
		/// set only in Phase3_Command; in any other phase neither is set.
		/// </summary>
		private void StartPhaseGhostParties()
		{
			mustEndTurn = false;
			mustRestartTurn = false;
			switch (phase)
			{
				case Phase.Phase3_Command:
					switch (subPhase)
					{
						case SubPhase.CommandSelection:
							mustRestartTurn = true;
							break;
						case SubPhase.SkillSelection:
							EndSkillSelection();
							mustRestartTurn = true;
							break;
						case SubPhase.SkillAreaSelection:
							EndAreaSelection();
							EndSkillSelection();
							mustRestartTurn = true;
							break;
						case SubPhase.AttackAreaSelection:
							EndAreaSelection();
							mustRestartTurn = true;
							break;
						case SubPhase.Moving:
							EndMoving();
							mustRestartTurn = true;
							break;
						case SubPhase.MoveTargetMovement:
							EndMoveTargetMovement();
							mustRestartTurn = true;
							break;
						case SubPhase.MoveToTarget:
							EndMoveToTarget();
							mustRestartTurn = true;
							break;
						case SubPhase.CommandWaiting:
							// If the party being waited on has itself left, the turn ends.
							// Otherwise it is restarted.
							if (ghostParties.Contains(activeBattler.party))
							{
								mustEndTurn = true;
							}
							else
							{
								mustRestartTurn = true;
							}
							break;
						case SubPhase.CommandAckWaiting:
							EndPhaseThree();
							mustRestartTurn = true;
							break;
						case SubPhase.EquipSelection:
							EndEquipSelection();
							mustRestartTurn = true;
							break;
						case SubPhase.QuitConfirm:
							EndPhaseQuitConfirm();
							mustRestartTurn = true;
							break;
						case SubPhase.Viewing:
							EndPhaseViewing();
							mustRestartTurn = true;
							break;
						case SubPhase.DefensiveStanceSelection:
							EndDefensiveStanceSelection();
							mustRestartTurn = true;
							break;
					}
					EndPhaseThree();
					break;
			}
			// ghostParties must not be empty, since the message reads its first entry.
			List<string> text = new List<string>();
			text.Add(ghostParties[0].player.Username + " left the room.");
			text.Add("Party " + ghostParties[0].name + " defaults.");
			messageWindow.Text = text;
			messageWindow.Show();
			// The message stays up for 2000 ms before the camera starts moving.
			timeout = 2000;
			subPhase = SubPhase.GhostPartyMessage;
			ghostCharacterIndex = 0;
			if (isHost)
			{
				((RoomHostProtocol)protocol).SendPlayersLeftIndication();
			}
			// phase is set last, so the switch above still saw the phase that was interrupted.
			phase = Phase.PhaseGhostParties;
		}
		
		/// <summary>
		/// Steps through each ghost party in turn: the message (2000 ms), the camera moving to a
		/// character, a 300 ms wait once the camera arrives, the kill, a 1000 ms disappearing wait,
		/// then the next character or party, and finally a 2000 ms closing message.
		/// </summary>
		private void UpdatePhaseGhostParties(GameTime gameTime)
		{
			switch (subPhase)
			{
				case SubPhase.GhostPartyMessage:
					UpdateGhostPartyMessage(gameTime);
					break;
				case SubPhase.GhostMovingCamera:
					UpdateGhostMovingCamera(gameTime);
					break;
				case SubPhase.GhostCharacterDisappearing:
					UpdateGhostCharacterDisappearing(gameTime);
					break;
				case SubPhase.AfterGhostMessage:
					UpdateAfterGhostMessage(gameTime);
					break;
			}
		}
		
		private void UpdateGhostPartyMessage(GameTime gameTime)
		{
			float elapsedMillis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			// timeout is a float shared by every timed step here and is reset by each step it
			// hands off to.
			timeout -= elapsedMillis;
			if (timeout <= 0)
			{
				messageWindow.Hide();
				// ghostCharacterIndex must be valid for the first ghost party here; it is reset to
				// 0 when the phase starts and when moving to the next party.
				map.PointOnCharacter(ghostParties[0].characters[ghostCharacterIndex]);
				subPhase = SubPhase.GhostMovingCamera;
				timeout = 300;
			}
		}
		
		private void UpdateGhostMovingCamera(GameTime gameTime)
		{
			// The 300 ms countdown starts only once the camera is on the target character, so a
			// slow camera move stretches this step.
			if (map.IsCameraOnTargetCharacter())
			{
				float elapsedMillis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
				timeout -= elapsedMillis;
				if (timeout <= 0)
				{
					// Only characters still alive are killed, but dead ones still get a camera
					// visit. The index moves forward here, so the next step sees the following
					// character.
					if (ghostParties[0].characters[ghostCharacterIndex].IsAlive)
						ghostParties[0].characters[ghostCharacterIndex].Kill();
					ghostCharacterIndex++;
					timeout = 1000;
					subPhase = SubPhase.GhostCharacterDisappearing;
				}
			}
		}
		
		private void UpdateAfterGhostMessage(GameTime gameTime)
		{
			float elapsedMillis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			timeout -= elapsedMillis;
			if (timeout <= 0)
			{
				messageWindow.Hide();
				// mustEndTurn is checked before mustRestartTurn.
				if (mustEndTurn)
				{
					StartPhase5_TurnEnd();
				}
				else if (mustRestartTurn)
				{
					RestartPhase2_TurnBegin();
				}
			}
		}
		
		private void UpdateGhostCharacterDisappearing(GameTime gameTime)
		{
			float elapsedMillis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			timeout -= elapsedMillis;
			if (timeout <= 0)
			{
				// More characters remain in the current ghost party, so the camera moves to the
				// next one.
				if (ghostCharacterIndex < ghostParties[0].characters.Count)
				{
					map.PointOnCharacter(ghostParties[0].characters[ghostCharacterIndex]);
					subPhase = SubPhase.GhostMovingCamera;
					timeout = 300;
				}
				else
				{
					// The finished party is removed from the front, which keeps ghostParties[0] as
					// the party being processed. Any remaining party gets its own message, and its
					// character index is reset to 0.
					ghostParties.RemoveAt(0);
					if (ghostParties.Count > 0)
					{
						List<string> text = new List<string>();
						text.Add(ghostParties[0].player.Username + " left the room.");
						text.Add("Party " + ghostParties[0].name + " defaults.");
						messageWindow.Text = text;
						messageWindow.Show();
						timeout = 2000;
						subPhase = SubPhase.GhostPartyMessage;
						ghostCharacterIndex = 0;
					}
					else
					{
						StartAfterGhostMessage();
					}
				}
			}
		}
		
		/// <summary>
		/// Shows the closing message that matches the flag chosen in StartPhaseGhostParties, for
		/// 2000 ms.
		/// </summary>
		private void StartAfterGhostMessage()
		{
			subPhase = SubPhase.AfterGhostMessage;
			List<string> text = new List<string>();
			if (mustEndTurn)
			{
				text.Add("The current turn ends here.");
			}
			else if (mustRestartTurn)
			{
				text.Add("The current turn will now be reset.");
			}
			messageWindow.Text = text;
			messageWindow.Show();
			timeout = 2000;
		}
		#endregion
		
		#region Phase 1: Room Closed
		/// <summary>
		/// During results, previousPhase is stored so the player can keep viewing the results after
		/// the message. In any other phase the scene exits once the message ends.
		/// </summary>
		private void StartPhaseRoomClosed()
		{
			List<string> text = new List<string>();
			text.Add("This room has been closed.");
			if (phase == Phase.Phase7_Results)
			{
				previousPhase = Phase.Phase7_Results;
				text.Add("You can still see the results.");
			}
			else
			{
				text.Add("Exiting...");
			}
			messageWindow.Text = text;
			messageWindow.Show();
			timeout = 2000;
			phase = Phase.PhaseRoomClosed;
		}
		
		private void UpdatePhaseRoomClosed(GameTime gameTime)
		{
			float elapsedMillis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			timeout -= elapsedMillis;
			if (timeout <= 0)
			{
				// roomClosed is cleared once the 2000 ms message ends.
				roomClosed = false;
				messageWindow.Hide();
				if (previousPhase == Phase.Phase7_Results)
				{
					ResumePhase7_Results();
				}
				else
				{
					// Leaving the battle: the battle is ended here, the parent is told whether the
					// single-player campaign succeeded, with false as the second argument, and the
					// scene exits.
					BattleEnd();
					parent.BattleEnd(singlePlayerCampaignSuccess, false);
					Exit();
				}
			}
		}
		#endregion
		
		#region Phase 4: Action
		/// <summary>
		/// Starts replaying the walk, then hides the status window, the turn arrow and the thinking
		/// indicator before entering Phase 4.
		/// </summary>
		private void StartPhase4_Action()
		{
			StartPathMovement();
			activeBattlerStatusWindow.Hide();
			activeBattler.HideArrow();
			activeBattler.StopThinking();
			phase = Phase.Phase4_Action;
		}
		
		private void UpdatePhase4_Action(GameTime gameTime)
		{
			switch (subPhase)
			{
				case SubPhase.Path:
					UpdatePathMovement(gameTime);
					break;
				case SubPhase.ActionName:
					UpdateActionName(gameTime);
					break;
				case SubPhase.ActionSequences:
					UpdateActionSequences(gameTime);
					break;
				// A counterattack is played by the same sequence update as the main action.
				case SubPhase.Counterattack:
					UpdateActionSequences(gameTime);
					break;
			}
		}
		
		/// <summary>
		/// A local battler who is neither berserk nor confused has already walked during command
		/// selection through StartMoveToTarget. So the stored path is replayed only for AI, remote,
		/// berserk or confused battlers, and only when it has at least one step.
		/// </summary>
		private void StartPathMovement()
		{
			if ((activeBattler.party.partyControl == PartyControl.AI      ||
				 activeBattler.party.partyControl == PartyControl.Remote  ||
				 (Party.IsLocalPlayer(activeBattler.party.partyControl) &&
				 (activeBattler.HasBerserk() || activeBattler.HasChaos())))
				&& activeBattler.action.preActionPath.Count > 0)
			{
				activeBattler.SetPath(activeBattler.action.preActionPath);
			}
			subPhase = SubPhase.Path;
		}
		
		private void UpdatePathMovement(GameTime gameTime)
		{
			if (!activeBattler.HasPath())
			{
				// Once walking stops, distanceCovered is measured from the initial position to the
				// current tile, whoever did the walking.
				activeBattler.distanceCovered = map.GetDistance(activeBattler, initialActiveBattlerPosition, activeBattler.MapPositionPoint, new Point(-1, -1), new List<Point>());
				StartActionName();
			}
		}
		
		/// <summary>
		/// For skills, waitCount starts at 1200 and an overlay is shown at Z 100. Every character
		/// other than the battler and its targets gets an overlay, and the map is overlaid as well.
		/// </summary>
		private void StartActionName()
		{
			subPhase = SubPhase.ActionName;
			if (activeBattler.action.Type == BattleActionType.Skill)
			{
				waitCount = 1200;
				Overlay(100);
				foreach (Character c in characters)
				{
					if (c != activeBattler && !GetTargets(activeBattler, activeBattler.MapPositionPoint, activeBattler.action).Contains(c))
					{
						c.ShowOverlay();
					}
				}
				map.Overlay();
			}
		}
		
		private void UpdateActionName(GameTime gameTime)
		{
			// The skill name is set on the map once waitCount drops below 950.
			if (activeBattler.action.Type == BattleActionType.Skill && waitCount < 950)
			{
				map.skillName = ((Hartacon)Game).db.SkillData(activeBattler.action.SkillId).name;
			}
			if (waitCount == 0)
			{
				// When waitCount is 0 it is also below 950, so for skills this undoes the overlays
				// from StartActionName, using the same target test.
				if (activeBattler.action.Type == BattleActionType.Skill && waitCount < 950)
				{
					map.skillName = "";
					HideOverlay();
					foreach (Character c in characters)
					{
						if (c != activeBattler && !GetTargets(activeBattler, activeBattler.MapPositionPoint, activeBattler.action).Contains(c))
						{
							c.HideOverlay();
						}
					}
					map.HideOverlay();
				}
				StartActionSequences();
			}
		}
		
		private void StartActionSequences()
		{
			subPhase = SubPhase.ActionSequences;
			actionSequences.Clear();
			// AI, remote, berserk and confused battlers are turned to the action's direction here.
			if (activeBattler.party.partyControl == PartyControl.AI || activeBattler.party.partyControl == PartyControl.Remote || (Party.IsLocalPlayer(activeBattler.party.partyControl) && (activeBattler.HasBerserk() || activeBattler.HasChaos())))
			{
				activeBattler.Turn(activeBattler.action.Direction);
			}
			// Targets are worked out again from the battler's tile after the walk, and the
			// supporter and killed lists are cleared for this action.
			actionTargets = GetTargets(activeBattler, activeBattler.MapPositionPoint, activeBattler.action);
			supporters.Clear();
			killedCharacters.Clear();
			switch (activeBattler.action.Type)
			{
				case BattleActionType.Attack:
					actionSequences.Add(new Sequence(activeBattler, ((Hartacon)Game).db.SequenceData(activeBattler.Weapon.sequenceId)));
					// An attack needs at least one target, because actionTargets[0] is read.
					FindSupporters(activeBattler, actionTargets[0]);
					ShowSupportPopupAnimationsAndTurn();
					foreach(Character c in supporters)
					{
						Sequence s = new Sequence(c, ((Hartacon)Game).db.SequenceData(c.Weapon.sequenceId));
						actionSequences.Add(s);
					}
					int supporterDelay = supporters.Count > 0 ? 500 : 0;
					// Start delays with 2 supporters: the attacker starts at 250 + 500 × (1.5 +
					// 0.5 × 2) = 1500, supporter 1 at 250 + 250 = 500 and supporter 2 at 750.
					// Supporters strike first, and the attacker follows 750 after the last one.
					// With no supporters the attacker starts at 250.
					actionSequences[0].Start( (int) (250 + supporterDelay * (1.5 + 0.5 * supporters.Count)));
					for (int i = 1; i < actionSequences.Count; i++)
					{
						actionSequences[i].Start( (int) (250 + supporterDelay * (0.5 * i)));
					}
					break;
				case BattleActionType.Skill:
					actionSequences.Add(new Sequence(activeBattler, ((Hartacon)Game).db.SequenceData(((Hartacon)Game).db.SkillData(activeBattler.action.SkillId).sequenceId)));
					// MP is spent when the sequence is built, before any of it plays.
					activeBattler.ConsumeSkillMP(activeBattler.action.SkillId);
					actionSequences[0].Start(250);
					break;
				case BattleActionType.Guard:
					// Guard, Skip, Equip and Quit play fixed sequences loaded through the content
					// pipeline, each starting at 250.
					actionSequences.Add(new Sequence(activeBattler, Game.Content.Load<SequenceData>("XML/Sequences/Guard")));
					actionSequences[0].Start(250);
					break;
				case BattleActionType.Skip:
					actionSequences.Add(new Sequence(activeBattler, Game.Content.Load<SequenceData>("XML/Sequences/Skip")));
					actionSequences[0].Start(250);
					break;
				case BattleActionType.Equip:
					actionSequences.Add(new Sequence(activeBattler, Game.Content.Load<SequenceData>("XML/Sequences/Equip")));
					actionSequences[0].Start(250);
					break;
				case BattleActionType.Quit:
					actionSequences.Add(new Sequence(activeBattler, Game.Content.Load<SequenceData>("XML/Sequences/Quit")));
					actionSequences[0].Start(250);
					break;
			}
		}

		/// <summary>
		/// The first target strikes back at the active battler and spends one counterattack. Its
		/// facing is saved in savedOrientation before it turns toward the attacker, and a
		/// counterattack popup plays on it. actionTargets is replaced by the active battler alone,
		/// and the counterattacker's supporters are found fresh.
		/// </summary>
		private void StartCounterattack()
		{
			subPhase = SubPhase.Counterattack;
			actionSequences.Clear();
			counterAttacker = actionTargets[0];
			counterAttacker.counterattacks--;
			counterAttacker.SetActionAttack(activeBattler.MapPositionPoint, new List<Point>(), Iso.GetDirection(counterAttacker.MapPositionPoint, activeBattler.MapPositionPoint));
			actionSequences.Add(new Sequence(counterAttacker, ((Hartacon)Game).db.SequenceData(counterAttacker.Weapon.sequenceId)));
			counterAttacker.savedOrientation = counterAttacker.orientation;
			counterAttacker.Turn(Iso.GetDirection(counterAttacker.MapPositionPoint, activeBattler.MapPositionPoint));
			PopupAnimation pa = new PopupAnimation(Game, PopupAnimationType.Counterattack, 0, "", null, null, 0);
			pa.Initialize();
			pa.Start();
			counterAttacker.AddPopupAnimation(pa);
			actionTargets.Clear();
			actionTargets.Add(activeBattler);
			killedCharacters.Clear();
			supporters.Clear();
			FindSupporters(counterAttacker, activeBattler);
			ShowSupportPopupAnimationsAndTurn();
			foreach(Character c in supporters)
			{
				Sequence s = new Sequence(c, ((Hartacon)Game).db.SequenceData(c.Weapon.sequenceId));
				actionSequences.Add(s);
			}
			int supporterDelay = supporters.Count > 0 ? 500 : 0;
			// Same timing as an attack, but with a base of 750. With one supporter, the
			// counterattacker starts at 750 + 500 × 2.0 = 1750 and the supporter at 750 + 250 =
			// 1000.
			actionSequences[0].Start( (int) (750 + supporterDelay * (1.5 + 0.5 * supporters.Count)));
			for (int i = 1; i < actionSequences.Count; i++)
			{
				actionSequences[i].Start( (int) (750 + supporterDelay * (0.5 * i)));
			}
		}
		#endregion
	}
}

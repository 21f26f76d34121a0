/*
 * Runs a turn-based battle scene one frame at a time. SceneUpdate advances the timers, applies
 * camera zoom and rotation input, and passes control to the handler for the current phase; in
 * online battle types it then updates the network protocol. Each Start method sets phase and
 * subPhase and prepares windows and help text, and the matching Update method polls those fields
 * every frame, moving from the map-name opening through battle start and turn begin to command
 * input. Stage-message windows created from scenario sequence events hold up the phase until the
 * message in the current slot is acknowledged. A turn timeout, when one is configured, closes
 * whichever sub-phase is open, puts the active battler back at the position and orientation
 * recorded at turn begin, and forces the action to be decided.
 */
namespace PrineFen
{
    #region Using Directives
    using System;
    using System.Xml.Schema;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using ValsaRel;
    #endregion

    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public partial class SceneBattle : SceneBase
    {
        #region Update
        /// <summary>
        /// Runs once per frame. Timers are decremented before input and the phase switch, so a turn
        /// timeout that reaches zero forces the action before this frame's phase handler runs.
        /// Camera input is checked ahead of the switch, so zoom and rotation work in every phase.
        /// </summary>
        public override void SceneUpdate(GameTime gameTime)
        {
            base.SceneUpdate(gameTime);

            UpdateCyclingStateTimer(gameTime);

            float elapsedTimeMs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Clamped at zero because the phase handlers test waitCount == 0 exactly. For example,
            // a 500 ms wait at about 16.7 ms per frame reaches 0 after roughly 30 frames.
            waitCount = Math.Max(0, waitCount - elapsedTimeMs);
            if (turnTimeoutActive)
            {
                // The clamp lets the equality test below catch the frame where the countdown runs
                // out, even when the frame time overshoots the remaining time.
                turnTimeout = Math.Max(0, turnTimeout - elapsedTimeMs);
                if (turnTimeout == 0)
                {
                    TurnTimeout();
                }
            }

            // The else-if chain applies at most one camera command per frame. Click also accepts
            // clicks on the command selector.
            if (Click(Command.Up2))
            {
                map.camera.ZoomIn();
            }
            else if (Click(Command.Down2))
            {
                map.camera.ZoomOut();
            }
            else if (Click(Command.Left2))
            {
                // Rotation is a quarter-turn index from 0 to 3. Adding 3 modulo 4 steps back by
                // one without going negative: from 0, (0 + 3) % 4 = 3. InstantCameraUpdate applies
                // the new angle at once.
                map.camera.rotation = (map.camera.rotation + 1) % 4;
                map.InstantCameraUpdate();
            }
            else if (Click(Command.Right2))
            {
                map.camera.rotation = (map.camera.rotation + 3) % 4;
                map.InstantCameraUpdate();
            }

            // Phase values not listed here get no per-frame handling from this switch.
            switch (phase)
            {
                case Phase.Phase0_Open:
                    UpdatePhase0_Open(gameTime);
                    break;
                case Phase.Phase1_BattleStart:
                    UpdatePhase1_BattleStart(gameTime);
                    break;
                case Phase.Phase2_TurnBegin:
                    UpdatePhase2_TurnBegin(gameTime);
                    break;
                case Phase.Phase3_Command:
                    UpdatePhase3(gameTime);
                    break;
                case Phase.Phase4_Action:
                    UpdatePhase4_Action(gameTime);
                    break;
                case Phase.Phase5_TurnEnd:
                    UpdatePhase5_TurnEnd();
                    break;
                case Phase.PhaseGhostParties:
                    UpdatePhaseGhostParties(gameTime);
                    break;
                case Phase.PhaseRoomClosed:
                    UpdatePhaseRoomClosed(gameTime);
                    break;
                case Phase.Phase7_Results:
                    UpdatePhaseResults(gameTime);
                    break;
                case Phase.Phase8_Settings:
                    UpdatePhaseSettings(gameTime);
                    break;
                case Phase.PhaseSessionClosed:
                    UpdatePhaseSessionClosed(gameTime);
                    break;
            }

            // The protocol is updated after the phase logic and only for online battle types.
            // Offline battles never touch protocol here.
            if (Utils.IsOnline(battleOptions.battleType))
            {
                protocol.Update(gameTime);
            }
        }

        #endregion
        #region Draw
        /// <summary>
        /// Opening is refused while settings are already open, so a second press does not restart
        /// them, and while results are shown.
        /// </summary>
        protected override void OpenHelp()
        {
            if (phase != Phase.Phase8_Settings && phase != Phase.Phase7_Results)
            {
                StartPhaseSettings();
            }
        }
        #endregion
        #region Scenario events
        #region Stage messages
        /// <summary>
        /// Picks the speaker and window slot from the event's character identification. None gives
        /// no speaker, slot 0, and a window at (340, 312). The first character of the first party
        /// of alliance 0 uses slot 1 at (0, 504), and alliance 1 uses slot 2 at (640, 504). Any
        /// other identification leaves the speaker null and keeps the previous slot, with the
        /// window at (0, 504). stageMessageWindows must have at least three entries.
        /// </summary>
        private void MakeStageMessageWindow(SequenceEvent sequenceEvent)
        {
            Character character = null;
            int x = 0;
            int y = 504;
            switch (sequenceEvent.data.characterIdentification)
            {
                case EventCharacterIdentification.None:
                    character = null;
                    currentStageMessagePosition = 0;
                    x = 340;
                    y = 312;
                    break;
                case EventCharacterIdentification.Alliance0_Party0_Chararacter0:
                    character = alliances[0].parties[0].characters[0];
                    currentStageMessagePosition = 1;
                    break;
                case EventCharacterIdentification.Alliance1_Party0_Chararacter0:
                    character = alliances[1].parties[0].characters[0];
                    currentStageMessagePosition = 2;
                    x = 640;
                    break;
            }
            // A speaking character starts its talking state, and the camera is pointed at it.
            if (character != null)
            {
                character.StartTalking();
                map.PointOnCharacter(character);
            }

            WindowStageMessage window;
            window = new WindowStageMessage(Game, x, y, character, sequenceEvent.data.text, currentStageMessagePosition);
            window.Initialize();
            window.Z = BattleWindowsZ;
            window.Show();
            // An earlier window in the same slot is removed from Windows before the new one takes
            // its place, so each slot draws at most one window. Windows in other slots stay on
            // screen.
            if (stageMessageWindows[currentStageMessagePosition] != null)
            {
                Windows.Remove(stageMessageWindows[currentStageMessagePosition]);
                stageMessageWindows[currentStageMessagePosition] = null;
            }
            stageMessageWindows[currentStageMessagePosition] = window;
            Windows.Add(window);
        }

        /// <summary>
        /// Only the window in the current slot can be acknowledged, and only once its timeout has
        /// reached 0 and A is triggered. Acknowledging clears StageMessagePending. A window with a
        /// speaker stays visible while the speaker stops talking, and a narrator window is hidden.
        /// Both stay in Windows until RemoveStageMessageWindows runs.
        /// </summary>
        private void UpdateStageMessageWindowAcknowledgment()
        {

            if (stageMessageWindows[currentStageMessagePosition] != null &&
                stageMessageWindows[currentStageMessagePosition].timeout == 0 &&
                Input.Trigger(Command.A))
            {
                stageMessageWindows[currentStageMessagePosition].acknowledged = true;
                stageMessageWindows[currentStageMessagePosition].Refresh();
                if (stageMessageWindows[currentStageMessagePosition].speaker != null)
                {
                    stageMessageWindows[currentStageMessagePosition].speaker.StopTalking();
                }
                else
                {
                    stageMessageWindows[currentStageMessagePosition].Hide();
                }
            }
        }

        /// <summary>
        /// Called when a sequence has finished, to drop every slot's window from the scene at once.
        /// </summary>
        private void RemoveStageMessageWindows()
        {
            for (int i = 0; i < stageMessageWindows.Length; i++)
            {
                if (stageMessageWindows[i] != null)
                {
                    Windows.Remove(stageMessageWindows[i]);
                    stageMessageWindows[i] = null;
                }
            }
        }

        /// <summary>
        /// Checks only the current slot. Both event processing and the exit from the sequence
        /// sub-phases wait while this returns true.
        /// </summary>
        private bool StageMessagePending()
        {
            return stageMessageWindows[currentStageMessagePosition] != null && !stageMessageWindows[currentStageMessagePosition].acknowledged;
        }
        #endregion
        #endregion
        /// <summary>
        /// Cycles every character's shown state on a fixed one-second beat. Adding 1000 instead of
        /// resetting carries the overshoot forward: 5 ms left minus a 16.7 ms frame gives -11.7,
        /// then 988.3, so the average period stays 1000 ms. A frame longer than two seconds still
        /// produces only one cycle.
        /// </summary>
        private void UpdateCyclingStateTimer(GameTime gameTime)
        {
            float elapsedTimeMs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            timerMs -= elapsedTimeMs;
            if (timerMs <= 0)
            {
                timerMs += 1000;

                foreach (Character character in characters)
                {
                    character.CycleShownState();
                }
            }
        }

        #region Command Window
        /// <summary>
        /// コマンドウィンドウカーソル移動制御
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        protected override bool Click(Command command)
        {
            // Either the scene's own click or a click on the current character command selector
            // counts. Every caller of Click, including the camera checks in SceneUpdate, sees both
            // sources.
            return base.Click(command) || characterCommandSelector.Click(command);
        }
        #endregion

        #region Turn Timeout
        private void StartTurnTimeout()
        {
            // int.MaxValue in the options means no timeout. Otherwise seconds are converted to
            // milliseconds, so 30 becomes 30000.
            if (battleOptions.TurnTimeout != int.MaxValue)
            {
                turnTimeout = 1000 * battleOptions.TurnTimeout;
                turnTimeoutActive = true;
            }
        }

        private void StopTurnTimeout()
        {
            // Only the flag is cleared. The remaining turnTimeout value is kept but ignored until
            // StartTurnTimeout reloads it.
            turnTimeoutActive = false;
        }

        private void TurnTimeout()
        {

            // If settings are open when time runs out, they are closed and the phase and sub-phase
            // saved before them are restored. This lets the switch below close the command
            // sub-phase that was really active.
            if (phase == Phase.Phase8_Settings)
            {
                EndPhaseSettings();
                phase = previousPhase;
                subPhase = previousSubPhase;
            }

            // Each sub-phase is unwound through its End method. Skill area selection closes the
            // area first and then the skill list, innermost state first. CommandSelection needs no
            // cleanup, and sub-phases not listed fall through untouched.
            switch (subPhase)
            {
                case SubPhase.SkillSelection:
                    EndSkillSelection();
                    break;
                case SubPhase.SkillAreaSelection:
                    EndAreaSelection();
                    EndSkillSelection();
                    break;
                case SubPhase.AttackAreaSelection:
                    EndAreaSelection();
                    break;
                case SubPhase.Moving:
                    EndMoving();
                    break;
                case SubPhase.MoveTargetMovement:
                    EndMoveTargetMovement();
                    break;
                case SubPhase.MoveToTarget:
                    EndMoveToTarget();
                    break;
                case SubPhase.EquipSelection:
                    EndEquipSelection();
                    break;
                case SubPhase.QuitConfirm:
                    EndPhaseQuitConfirm();
                    break;
                case SubPhase.Viewing:
                    EndPhaseViewing();
                    break;
                case SubPhase.DefensiveStanceSelection:
                    EndDefensiveStanceSelection();
                    break;
                case SubPhase.CommandSelection:
                    break;
            }

            //アクリネに対して行動を停止(歩行中の場合など)
            activeBattler.Stop();
            //アクリネの移動アニメーションをクリア
            activeBattler.ClearPath();
            // Returns the battler to the tile and facing recorded in StartPhase2_TurnBegin,
            // undoing any partial move. It then sets an action with an empty path and the restored
            // orientation before ActionDecided ends the command input.
            activeBattler.MapPosition = new Vector2(initialActiveBattlerPosition.X, initialActiveBattlerPosition.Y);
            activeBattler.orientation = initialActiveBattlerOrientation;
            activeBattler.SetActionSkip(new List<Point>(), (Direction)activeBattler.orientation);
            ActionDecided();
        }
        #endregion
        #region Phase 0: Open
        private void StartPhase0_Open()
        {
            // The opening starts in the MapName sub-phase, which UpdatePhase0_Open handles exactly
            // once before switching to Wait.
            phase = Phase.Phase0_Open;
            subPhase = SubPhase.MapName;

            // The Transition is created at 0 with Value set to 255 and a two-second
            // transitionTime. Each frame in Wait, its value is copied into the alpha of
            // mapNameColor, which starts fully transparent.
            mapNameTransition = new Transition(0);
            mapNameTransition.transitionTime = TimeSpan.FromSeconds(2);
            mapNameTransition.Value = 255;
            mapNameColor = new Color(255, 255, 255, 0);
        }

        /// <summary>
        /// バトル開始演出
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdatePhase0_Open(GameTime gameTime)
        {
            // Runs on the first frame only. It renders the map name into a 400 by 48 render target
            // for later drawing, initialises every character's flash, and switches to Wait.
            if (subPhase == SubPhase.MapName)
            {
                //マップ名のテクスチャ
                mapNameTexture = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, 400, 48);
                mapNameSpriteBatch = new SpriteBatch(Hartacon.graphicsDeviceManager.GraphicsDevice);
                //レンダーターゲットの割り当て先となるようにGraphicsDeviceを設定
                Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(mapNameTexture);
                //GraphicsDeviceをクリア
                Hartacon.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
                //テクスチャに描画
                mapNameSpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
                // With FrontToBack sorting, lower depths are drawn first. The black 3-pixel band
                // at rows 45 to 47 (depth 0.15) goes down first, then the white 1-pixel line at
                // row 46 inset by one pixel (0.155), then the bordered title text on top (0.95).
                Utils.DrawTextBordered(mapNameSpriteBatch,
                    new Rectangle(0, 0, 400, 48), map.Name, titleFont, Color.White, Color.Black, 0.95f, TextAlign.Center);
                mapNameSpriteBatch.Draw(pixel, new Rectangle(0, 45, 400, 3), new Rectangle(0, 0, 1, 1), Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.15f);
                mapNameSpriteBatch.Draw(pixel, new Rectangle(1, 46, 398, 1), new Rectangle(0, 0, 1, 1), Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.155f);
                mapNameSpriteBatch.End();
                // Sets the back buffer as the target again. The render target must be released
                // before the scene draws normally.
                Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);


                foreach (Alliance a in alliances)
                {
                    foreach (Party p in a.parties)
                    {
                        foreach (Character c in p.characters)
                        {
                            c.InitFlash();
                        }
                    }
                }

                subPhase = SubPhase.Wait;
            }
            else if (subPhase == SubPhase.Wait)
            {
                // The fade advances each frame. Phase 1 starts as soon as the camera reaches its
                // target, whether or not the fade has finished.
                mapNameTransition.Update(gameTime);
                mapNameColor.A = (byte)mapNameTransition.Value;

                //カメラの移動が完了すると・・・フェーズ1へ
                if (map.camera.IsOnTarget())
                {
                    StartPhase1_BattleStart();
                }
            }
        }
        #endregion
        #region Phase 1: BattleStart
        /// <summary>
        /// The camera is switched to fast speed for the rest of the battle. Campaign battles first
        /// play the stage's scenario sequence. Other modes go straight to the battle-start
        /// animation.
        /// </summary>
        private void StartPhase1_BattleStart()
        {
            phase = Phase.Phase1_BattleStart;
            map.camera.speed = CameraSpeed.Fast;


            if (battleOptions.battleType == GameMode.SinglePlayerCampaign)
            {
                stageSequence = new Sequence(null, battleOptions.stage.data.stageSequence);

                subPhase = SubPhase.SequenceEvents;
            }
            else
            {
                map.AddAnimation(battleStartAnimation);
                subPhase = SubPhase.Wait;
            }

        }

        /// <summary>
        /// バトル開始
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdatePhase1_BattleStart(GameTime gameTime)
        {
            // In SequenceEvents, fired events that are not yet processed and have the
            // OnBattleStart condition are acted on only while no message is pending. The first
            // message window created makes StageMessagePending true, so at most one new message
            // appears per frame and the rest wait for later frames. Events of any other type are
            // marked processed with no visible effect.
            bool process;
            switch (subPhase)
            {
                case SubPhase.SequenceEvents:
                    stageSequence.Update(gameTime, turn);

                    foreach (SequenceEvent se in stageSequence.firedEvents)
                    {
                        process = false;

                        if (!se.processed)
                        {
                            EventCondition ec = se.data.condition;
                            if (
                                ec == EventCondition.OnBattleStart &&
                                !StageMessagePending())
                            {
                                process = true;
                            }
                        }

                        if (process)
                        {
                            EventType et = se.data.type;
                            if (et == EventType.ShowStageMessage)
                            {
                                MakeStageMessageWindow(se);
                            }

                            se.processed = true;
                        }

                    }

                    UpdateStageMessageWindowAcknowledgment();

                    // Leaves the sequence only when it has stopped playing and the current message
                    // is acknowledged. The windows are then removed and the battle-start animation
                    // is queued.
                    if (!stageSequence.IsPlaying &&
                        !StageMessagePending())
                    {
                        RemoveStageMessageWindows();

                        map.AddAnimation(battleStartAnimation);

                        subPhase = SubPhase.Wait;
                    }
                    break;

                case SubPhase.Wait:
                    // The map stops playing once the battle-start animation is done. The turn and
                    // status windows appear at that point, just before the first turn begins.
                    if (!map.IsPlaying)
                    {
                        turnsWindow.Show();
                        battleStatusWindow.Show();

                        StartPhase2_TurnBegin();
                    }
                    break;
            }


        }
        #endregion
        #region Phase 2: TurnBegin
        private void StartPhase2_TurnBegin()
        {
            // Checks whether the battle has ended before the turn counter is incremented, so a
            // finished battle goes to results without counting an extra turn.
            phase = Phase.Phase2_TurnBegin;
            // 表示順にソートする
            battleStatusWindow.SortAlliances();
            if (CheckBattleEnd())
            {
                StartPhase7_Results();
                return;
            }
            turn++;

            //ターンの開始時にクールタイムを1減らす
            foreach (Alliance a in alliances)
            {
                foreach (Party p in a.parties)
                {
                    // This runs for every party, not only the active one, and this method sets no
                    // lower bound.
                    p.battlePoints += -1;
                }
            }

            // Destructibles are checked before the active battler is chosen.
            CheckDestructibles();

            SelectActiveBattler();
            // This position and orientation are what TurnTimeout and RestartPhase2_TurnBegin
            // restore.
            initialActiveBattlerPosition = activeBattler.MapPositionPoint;
            initialActiveBattlerOrientation = activeBattler.orientation;
            // The walkable positions are computed once per turn, for the battler just selected.
            activeBattlerWalkPositions = GetActiveBattlerWalkPositions();

            // Campaign battles play turn events first. Other modes wait 500 ms while the camera
            // follows the active battler.
            if (battleOptions.battleType == GameMode.SinglePlayerCampaign)
            {
                subPhase = SubPhase.SequenceEvents;
            }
            else
            {
                subPhase = SubPhase.Wait;
                map.cameraMode = CameraMode.ActiveBattler;
                waitCount = 500;
            }
        }

        /// <summary>
        /// Unlike StartPhase2_TurnBegin, this does not increment turn, lower battle points or play
        /// turn events. It selects the active battler again and moves it back to the recorded
        /// starting tile, leaving its orientation unchanged.
        /// </summary>
        private void RestartPhase2_TurnBegin()
        {
            phase = Phase.Phase2_TurnBegin;
            // 表示順にソートする
            battleStatusWindow.SortAlliances();
            if (CheckBattleEnd())
            {
                BattleEnd();
                parent.BattleEnd(singlePlayerCampaignSuccess, false);
                Exit();
            }

            SelectActiveBattler();            
            activeBattler.MapPosition = new Vector2(initialActiveBattlerPosition.X, initialActiveBattlerPosition.Y);
            subPhase = SubPhase.Wait;
            map.cameraMode = CameraMode.ActiveBattler;
            waitCount = 500;
        }

        /// <summary>
        /// フェーズ2:ターン開始
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdatePhase2_TurnBegin(GameTime gameTime)
        {
            // SequenceEvents shows turn messages until they are acknowledged, then sets up the
            // same 500 ms camera wait used outside campaigns.
            switch (subPhase)
            {
                case SubPhase.SequenceEvents:
                    UpdateTurnEvents(gameTime);
                    UpdateStageMessageWindowAcknowledgment();
                    if (!stageSequence.IsPlaying &&
                        !StageMessagePending())
                    {
                        RemoveStageMessageWindows();
                        subPhase = SubPhase.Wait;
                        map.cameraMode = CameraMode.ActiveBattler;
                        waitCount = 500;
                    }
                    break;
                case SubPhase.Wait:
                    // Both the 500 ms wait and the camera's arrival are required, so whichever
                    // finishes later sets when command input starts.
                    if (waitCount == 0 && map.camera.IsOnTarget())
                    {
                        StartPhaseThree();
                    }
                    break;
            }
        }

        /// <summary>
        /// Updates the stage sequence for the current turn. Fired events are handled like those at
        /// battle start: only unprocessed events with the OnBattleStart condition are acted on, and
        /// only while no message is pending, so at most one new message window opens per frame.
        /// </summary>
        private void UpdateTurnEvents(GameTime gameTime)
        {
            stageSequence.Update(gameTime, turn);

            bool process;
            foreach (SequenceEvent se in stageSequence.firedEvents)
            {
                process = false;
                if (!se.processed)
                {
                    EventCondition ec = se.data.condition;
                    if (
                        ec == EventCondition.OnBattleStart &&
                        !StageMessagePending())
                    {
                        process = true;
                    }
                }

                if (process)
                {
                    EventType et = se.data.type;
                    if (et == EventType.ShowStageMessage)
                    {
                        MakeStageMessageWindow(se);
                    }

                    se.processed = true;
                }
            }
        }
        #endregion
        #region Phase 3: Command
        /// <summary>
        /// Chooses who decides the action. A local player whose battler has neither Berserk nor
        /// Chaos selects manually, and a remote party is waited on over the network. Every other
        /// case, including a local battler under Berserk or Chaos, goes to the AI.
        /// </summary>
        private void StartPhaseThree()
        {
            phase = Phase.Phase3_Command;
            activeBattlerStatusWindow.Show();
            if (Party.IsLocalPlayer(activeBattler.party.partyControl) && !activeBattler.HasBerserk() && !activeBattler.HasChaos())
            {
                StartCommandSelection();

            }
            else if (activeBattler.party.partyControl == PartyControl.Remote)
            {
                StartCommandWaiting();
            }
            else
            {
                StartAI();
            }
        }

        private void UpdatePhase3(GameTime gameTime)
        {
            // A closed session takes priority over a closed room, and both take priority over
            // ghost parties. Each one leaves phase 3 before any sub-phase handling this frame.
            if (sessionClosed)
            {
                StartPhaseSessionClosed();
                return;
            }
            else if (roomClosed)
            {
                StartPhaseRoomClosed();
                return;
            }
            else if (ghostParties.Count > 0)
            {
                StartPhaseGhostParties();
                return;
            }
            // AttackAreaSelection and SkillAreaSelection share one handler.
            switch (subPhase)
            {
                case SubPhase.CommandSelection:
                    UpdateCommandSelection();
                    break;
                case SubPhase.MoveTargetMovement:
                    UpdateMoveTargetMovement();
                    break;
                case SubPhase.MoveTargetSelection:
                    UpdateMoveTargetSelection();
                    break;
                case SubPhase.MoveToTarget:
                    UpdateMoveToTarget();
                    break;
                case SubPhase.Moving:
                    UpdateMoving();
                    break;
                case SubPhase.DefensiveStanceSelection:
                    UpdateDefensiveStanceSelection(gameTime);
                    break;
                case SubPhase.QuitConfirm:
                    UpdatePhaseQuitConfirm(gameTime);
                    break;
                case SubPhase.AttackAreaSelection:
                case SubPhase.SkillAreaSelection:
                    UpdateAreaSelection(gameTime);
                    break;
                case SubPhase.SkillSelection:
                    UpdateSkillSelection(gameTime);
                    break;
                case SubPhase.EquipSelection:
                    UpdateEquipSelection(gameTime);
                    break;
                case SubPhase.CommandWaiting:
                    UpdateCommandWaiting(gameTime);
                    break;
                case SubPhase.CommandAckWaiting:
                    UpdateCommandAckWaiting(gameTime);
                    break;
                case SubPhase.Viewing:
                    UpdateViewing();
                    break;
                case SubPhase.AIWorking:
                    UpdateAIWorking();
                    break;
            }

        }

        /// <summary>
        /// フェーズ3終了
        /// </summary>
        private void EndPhaseThree()
        {
            // Both hides the current command selector and deactivates it, so it ignores input
            // after phase 3 ends.
            characterCommandSelector.Hide();
            characterCommandSelector.Active = false;
        }
        #endregion
        #region Phase 3: Subphase CommandSelection
        private void StartCommandSelection()
        {
            subPhase = SubPhase.CommandSelection;

            // Both selector pages take the controlling party's control value as their owner index,
            // which matches the player index used by the Input.Trigger calls in
            // UpdateCommandSelection.
            characterCommandSelector1.ownerIndex = (int)(activeBattler.party.partyControl);
            characterCommandSelector2.ownerIndex = (int)(activeBattler.party.partyControl);
            // Each turn starts on page 1 with index 2 preselected.
            characterCommandSelectorNumber = 1;
            characterCommandSelector = characterCommandSelector1;
            characterCommandSelector.Index = 2;//移動をデフォルトで選択
            characterCommandSelector.Active = true;
            characterCommandSelector.Visible = true;

            // The turn timeout is armed here, at the start of manual selection.
            StartTurnTimeout();
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Select", Command.A));
            CommandHelpListAdd(new CommandHelp(lbrb, "Switch Commands", Command.RB, Command.LB));
            CommandHelpListAdd(new CommandHelp(rsUpDown, "Zoom", Command.Up2, Command.Down2));
            CommandHelpListAdd(new CommandHelp(rsLeftRight, "Rotate", Command.Right2, Command.Left2));
            CommandHelpListAdd(new CommandHelp(start, "Settings", Command.Start));
        }

        private void UpdateCommandSelection()
        {
            // Confirmation can come from the controlling player's A button, a click on the
            // selector, or a scene-level click. The selected command string picks the next
            // sub-phase, and an unknown string does nothing. Guard and Skip both open defensive
            // stance selection.
            if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || characterCommandSelector.SelectionClick || Click(Command.A))
            {
                //選択音
                SoundEffect se = Game.Content.Load<SoundEffect>("Resources/Sounds/Select"); se.Play();

                switch (characterCommandSelector.SelectedCommand)
                {
                    case "Move":
                        StartMoveTargetSelection();
                        break;
                    case "Attack":
                        // Attack sets its sub-phase before StartAreaSelection. UpdatePhase3 sends
                        // both area sub-phases to the same handler.
                        subPhase = SubPhase.AttackAreaSelection;
                        StartAreaSelection();
                        break;
                    case "Guard":
                        StartDefensiveStanceSelection();
                        break;
                    case "Skip":
                        StartDefensiveStanceSelection();
                        break;
                    case "Quit":
                        StartPhaseQuitConfirm();
                        break;
                    case "View":
                        StartViewing();
                        break;
                    case "Equip":
                        StartEquipSelection();
                        break;
                    case "Skill":
                        StartSkillSelection();
                        break;
                }
                return;
            }
            else if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
            {
                //選択音
                SoundEffect se = Game.Content.Load<SoundEffect>("Resources/Sounds/Select"); se.Play();

                StartViewing();
                return;
            }

            // LB only moves from page 1 to page 2, and RB only moves from page 2 back to 1. The
            // pages do not wrap, and the A and B branches return before this point.
            if (characterCommandSelectorNumber == 1)
            {
                if (Input.Trigger(Command.LB, (int)activeBattler.party.partyControl) || Click(Command.LB))
                {
                    characterCommandSelector.Active = false;
                    characterCommandSelector.Hide();
                    characterCommandSelectorNumber = 2;
                    characterCommandSelector = characterCommandSelector2;
                    characterCommandSelector.Activate = true;
                    characterCommandSelector.Show();
                }
            }
            else if (characterCommandSelectorNumber == 2)
            {

                if (Input.Trigger(Command.RB, (int)activeBattler.party.partyControl) || Click(Command.RB))
                {
                    characterCommandSelector.Active = false;
                    characterCommandSelector.Hide();
                    characterCommandSelectorNumber = 1;
                    characterCommandSelector = characterCommandSelector1;
                    characterCommandSelector.Activate = true;
                    characterCommandSelector.Show();
                }
            }
        }

        /// <summary>
        /// 携帯品/スキル変更解除時、コマンド選択に戻る
        /// </summary>
        private void ResumeCommandSelection()
        {
            // Returns to whichever page is current without resetting its index or re-arming the
            // turn timeout, unlike StartCommandSelection. The help list is rebuilt with the same
            // entries.
            subPhase = SubPhase.CommandSelection;
            characterCommandSelector.Active = true;
            characterCommandSelector.Show();
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Select", Command.A));
            CommandHelpListAdd(new CommandHelp(lbrb, "Switch Commands", Command.RB, Command.LB));
            CommandHelpListAdd(new CommandHelp(rsUpDown, "Zoom", Command.Up2, Command.Down2));
            CommandHelpListAdd(new CommandHelp(rsLeftRight, "Rotate", Command.Right2, Command.Left2));
            CommandHelpListAdd(new CommandHelp(start, "Settings", Command.Start));
        }
        #endregion
        #region Phase 3: Subphase CommandWaiting
        private void StartCommandWaiting()
        {
            // Lets the local player inspect the map while a remote battler decides. areaOffset is
            // the cursor position relative to the active battler and starts on the battler's own
            // tile, with the camera following the area centre.
            subPhase = SubPhase.CommandWaiting;
            showingCharacterRangeIndicators = false;
            areaOffset = new Point(0, 0);
            AddViewAreaSprite(new Point(activeBattler.MapPositionPoint.X + areaOffset.X, activeBattler.MapPositionPoint.Y + areaOffset.Y));
            map.cameraMode = CameraMode.AreaCenter;

            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Switch Target", Command.RB, Command.LB));
            CommandHelpListAdd(new CommandHelp(a, "View Range", Command.A));
            CommandHelpListAdd(new CommandHelp(y, "Tactical View", Command.Y));
            CommandHelpListAdd(new CommandHelp(rsUpDown, "Zoom", Command.Up2, Command.Down2));
            CommandHelpListAdd(new CommandHelp(rsLeftRight, "Rotate", Command.Right2, Command.Left2));
            CommandHelpListAdd(new CommandHelp(start, "Settings", Command.Start));
        }

        private void UpdateCommandWaiting(GameTime gameTime)
        {
            //ホスト以外はMessageを受け取る
            if (!isHost)
            {
                ((RoomClientProtocol)protocol).ReceiveMessages(gameTime);
            }

            if (Input.Trigger(Command.LB) || Click(Command.LB))
            {
                showingCharacterRangeIndicators = false;
                // LB steps forward and RB steps back through TargetableCharacters. Adding Count -
                // 1 before the modulo avoids a negative index: index 0 of 4 goes to (0 + 3) % 4 =
                // 3. With no current target, IndexOf returns -1, so LB picks index 0 and RB picks
                // Count - 2, which is 2 for 4 targets. The list must not be empty.
                viewTargetCharacter = TargetableCharacters[
                    (TargetableCharacters.IndexOf(viewTargetCharacter) + 1) % TargetableCharacters.Count];
                map.ClearAreaIndicators();
                AddViewAreaSprite(viewTargetCharacter.MapPositionPoint);
                // areaOffset is recomputed, so later directional moves continue from the chosen
                // target.
                areaOffset = new Point(
                    viewTargetCharacter.MapPositionPoint.X - activeBattler.MapPositionPoint.X,
                    viewTargetCharacter.MapPositionPoint.Y - activeBattler.MapPositionPoint.Y);
                RefreshStatusBattleViewWindow();
            }
            else if (Input.Trigger(Command.RB) || Click(Command.RB))
            {
                showingCharacterRangeIndicators = false;
                viewTargetCharacter = TargetableCharacters[
                    (TargetableCharacters.IndexOf(viewTargetCharacter) + TargetableCharacters.Count - 1) % TargetableCharacters.Count];
                map.ClearAreaIndicators();
                AddViewAreaSprite(viewTargetCharacter.MapPositionPoint);
                areaOffset = new Point(
                    viewTargetCharacter.MapPositionPoint.X - activeBattler.MapPositionPoint.X,
                    viewTargetCharacter.MapPositionPoint.Y - activeBattler.MapPositionPoint.Y);
                RefreshStatusBattleViewWindow();
            }
            else if (Input.Trigger(Command.A) || Click(Command.A))
            {
                ToggleCharacterRangeIndicators();
            }
            else if (Input.Trigger(Command.Y) || Click(Command.Y))
            {
                // Y toggles tactical view on both the scene overlay and the map overlay together.
                if (tacticalView)
                {
                    tacticalView = false;
                    HideOverlay();
                    map.HideOverlay();
                }
                else
                {
                    tacticalView = true;
                    Overlay(100);
                    map.Overlay();
                }
            }

            else
            {
                // Index i maps to up (y - 1), right (x + 1), down (y + 1) and left (x - 1).
                // Input.Rotate turns each command by the camera rotation, so directions follow the
                // view. A direction also fires when its first stick command repeats while the
                // second is held, for example LTUp with LTLeft held.
                bool changed = false;
                //方向によるカーソル移動
                Command[] dCommands = new Command[] { Command.DUp, Command.DRight, Command.DDown, Command.DLeft };
                Command[][] lCommands = new Command[][]
                {
                    new Command[] { Command.LTUp, Command.LTLeft },
                    new Command[] { Command.LTRight, Command.LTUp },
                    new Command[] { Command.LTDown, Command.LTRight },
                    new Command[] { Command.LTLeft, Command.LTDown }
                };
                List<Point> aos = new List<Point>()
                {
                    new Point(areaOffset.X, areaOffset.Y - 1),
                    new Point(areaOffset.X + 1, areaOffset.Y),
                    new Point(areaOffset.X, areaOffset.Y + 1),
                    new Point(areaOffset.X - 1, areaOffset.Y)
                };

                // Every accepted direction is computed from the offset as it was before the loop,
                // so two directions in one frame do not add up. The last one wins: up and right
                // together leave the cursor one tile right.
                for (int i = 0; i < 4; i++)
                {
                    //十字のどれかが長押し、または斜め十字キーが長押しで十字のどちらか一方が長押し
                    if (Input.Repeat(Input.Rotate(dCommands[i], map.camera.rotation))
                        || Input.Repeat(Input.Rotate(lCommands[i][0], map.camera.rotation))
                        && Input.Pressed(Input.Rotate(lCommands[i][1], map.camera.rotation)))
                    {
                        Point p = new Point(activeBattler.MapPositionPoint.X + aos[i].X, activeBattler.MapPositionPoint.Y + aos[i].Y);
                        // Moves that would leave the map are ignored.
                        if (map.IsPositionInMap(p))
                        {
                            areaOffset = aos[i];
                            changed = true;
                        }
                    }
                }

                // Mouse input counts only when no directional move happened this frame. Clicking
                // the tile already selected toggles the range indicators, and clicking any other
                // tile moves the cursor there.
                if (!changed && map.PointedTile != null)
                {
                    Point aoPoint = new Point(map.PointedTile.x - activeBattler.MapPositionPoint.X, map.PointedTile.y - activeBattler.MapPositionPoint.Y);
                    if (Input.MouseLeftClick())
                    {
                        if (areaOffset == aoPoint)
                        {
                            ToggleCharacterRangeIndicators();
                        }
                        else
                        {
                            areaOffset = aoPoint;
                            changed = true;
                        }
                    }
                }

                // Moving the cursor clears the viewed character, then looks for a character that
                // is not buried on the new tile. If several match, the last one in alliance, party
                // and character order is shown.
                if (changed)
                {
                    viewTargetCharacter = null;
                    showingCharacterRangeIndicators = false;
                    characterStatusViewWindow.Visible = false;
                    map.ClearAreaIndicators();
                    AddViewAreaSprite(new Point(activeBattler.MapPositionPoint.X + areaOffset.X, activeBattler.MapPositionPoint.Y + areaOffset.Y));
                    foreach (Alliance a in alliances)
                    {
                        foreach (Party p in a.parties)
                        {
                            foreach (Character c in p.characters)
                            {
                                if (
                                    !c.buried &&
                                    c.MapPositionPoint == new Point(activeBattler.MapPositionPoint.X + areaOffset.X, activeBattler.MapPositionPoint.Y + areaOffset.Y))
                                {
                                    viewTargetCharacter = c;
                                    RefreshStatusBattleViewWindow();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void EndCommandWaiting()
        {
            // Resets the viewing state and returns the camera to the active battler. Tactical view
            // is switched off only if it was on, and showingCharacterRangeIndicators is left as it
            // is.
            map.ClearAreaIndicators();
            viewTargetCharacter = null;
            characterStatusViewWindow.Visible = false;
            map.cameraMode = CameraMode.ActiveBattler;

            if (tacticalView)
            {
                tacticalView = false;
                HideOverlay();
                map.HideOverlay();
            }
        }
        #endregion
        #region Phase 3: Subphase CommandAcknowledgmentWaiting

        //ホストがPartyに指示を送ったときの応答があるまで待機
        private void StartCommandAckWaiting()
        {
            // Nothing in this file leaves this sub-phase. Each frame only pumps incoming messages
            // through the client protocol.
            subPhase = SubPhase.CommandAckWaiting;
        }

        private void UpdateCommandAckWaiting(GameTime gameTime)
        {
            ((RoomClientProtocol)protocol).ReceiveMessages(gameTime);
        }

        #endregion
        #region Phase 3: Subphase DefensiveStanceSelection

        private void StartDefensiveStanceSelection()
        {
            // The command selector is deactivated and hidden while the stance choice is shown. The
            // help lists only the camera and settings commands.
            subPhase = SubPhase.DefensiveStanceSelection;

            characterCommandSelector.Active = false;
            characterCommandSelector.Hide();

            //魔防陣ウィンドウを表示
            activeBattler.ShowDefensiveStance();

            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(rsUpDown, "Zoom", Command.Up2, Command.Down2));
            CommandHelpListAdd(new CommandHelp(rsLeftRight, "Rotate", Command.Right2, Command.Left2));
            CommandHelpListAdd(new CommandHelp(start, "Settings", Command.Start));
        }
        #endregion
    }
}

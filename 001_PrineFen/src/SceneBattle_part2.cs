using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using ValsaRel;
using Microsoft.Xna.Framework;
#if WINDOWS || XBOX
#endif

namespace PrineFen
{
    public partial class SceneBattle : SceneBase
    {
        private void RefreshTargetWindows()
        {
            HideDamageWindows();
            List<Character> targets = new List<Character>();

            foreach (Alliance alliance in alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    foreach (Character character in party.characters)
                    {
                        if (character.targeted) targets.Add(character);
                    }
                }
            }

            #region RefreshTargetWindows

            if (targets.Count > 0)
            {
                for (int i = 0; i < Math.Min(damageWindows.Count, targets.Count); i++)
                {
                    Character target = targets[i];
                    Damage damage;
                    if (activeBattler.action.Type == BattleActionType.Attack)
                        damage = target.AttackEffect(
                            activeBattler, activeBattler.MapPositionPoint, false, true);
                    else
                        damage = target.SkillEffect(
                            activeBattler, ((Hartacon)Game).db.SkillData(activeBattler.action.SkillId), targets.Count,
                            activeBattler.MapPositionPoint, true);
                    damageWindows[i].RefreshData(target, damage);
                    damageWindows[i].Show();
                }

                ResetCommandHelp();
            }
            else
                ResetCommandHelp();
        }

        #endregion
        #region StartViewing

        private void StartViewing()
        {
            subPhase = SubPhase.Viewing;
            characterCommandSelector.Active = false;
            characterCommandSelector.Hide();
            showingCharacterRangeIndicators = false;
            areaOffset = new Microsoft.Xna.Framework.Point(0, 0);
            AddViewAreaSprite(new Microsoft.Xna.Framework.Point(
                activeBattler.MapPositionPoint.X + areaOffset.X,
                activeBattler.MapPositionPoint.Y + areaOffset.Y));

            map.cameraMode = CameraMode.AreaCenter;

            tacticalView = true;
            Overlay(100);
            map.Overlay();
            
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            CommandHelpListAdd(new CommandHelp(lbrb, "Switch Target", Command.RB, Command.LB));
            CommandHelpListAdd(new CommandHelp(y, "Tactical View", Command.Y));
            CommandHelpListAdd(new CommandHelp(rsUpDown, "Zoom", Command.Up2, Command.Down2));
            CommandHelpListAdd(new CommandHelp(rsLeftRight, "Rotate", Command.Right2, Command.Left2));

            viewTargetCharacter = activeBattler;
            RefreshStatusBattleViewWindow();
        }

        #endregion
        #region UpdateViewing

        private void UpdateViewing()
        {
            // RB and LB for viewing different characters.
            if (Input.Trigger(Command.LB, (int)activeBattler.party.partyControl) || Click(Command.LB))
            {
                showingCharacterRangeIndicators = false;

                viewTargetCharacter = TargetableCharacters[(TargetableCharacters.IndexOf(viewTargetCharacter) + 1) % TargetableCharacters.Count];
                map.ClearAreaIndicators();
                AddViewAreaSprite(viewTargetCharacter.MapPositionPoint);
                areaOffset = new Microsoft.Xna.Framework.Point(
                    viewTargetCharacter.MapPositionPoint.X - activeBattler.MapPositionPoint.X,
                    viewTargetCharacter.MapPositionPoint.Y - activeBattler.MapPositionPoint.Y);

                RefreshStatusBattleViewWindow();
            }
            else if (Input.Trigger(Command.RB, (int)activeBattler.party.partyControl) || Click(Command.RB))
            {
                showingCharacterRangeIndicators = false;

                viewTargetCharacter = TargetableCharacters[(TargetableCharacters.IndexOf(viewTargetCharacter) + TargetableCharacters.Count - 1) % TargetableCharacters.Count];
                map.ClearAreaIndicators();
                AddViewAreaSprite(viewTargetCharacter.MapPositionPoint);
                areaOffset = new Microsoft.Xna.Framework.Point(
                    viewTargetCharacter.MapPositionPoint.X - activeBattler.MapPositionPoint.X,
                    viewTargetCharacter.MapPositionPoint.Y - activeBattler.MapPositionPoint.Y);

                RefreshStatusBattleViewWindow();
            }
            else if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || Click(Command.A))
                ToggleCharacterRangeIndicators();
            else if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
            {
                EndPhaseViewing();

                map.cameraMode = CameraMode.ActiveBattler;
                ResumeCommandSelection();
            }
            // Toggle tactical view.
            else if (Input.Trigger(Command.Y, (int)activeBattler.party.partyControl) || Click(Command.Y))
            {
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
            // Check for movement input.
            else
            {
                bool targetMoved = false;
                Command[] dx = { Command.DUp, Command.DRight, Command.DDown, Command.DLeft };
                Command[][] ldx = {
                                    new Command[] { Command.LTUp, Command.LTLeft },
                                    new Command[] { Command.LTRight, Command.LTUp },
                                    new Command[] { Command.LTDown, Command.LTRight },
                                    new Command[] { Command.LTLeft, Command.LTDown } };
                System.Collections.Generic.List<Microsoft.Xna.Framework.Point> newPositions = new System.Collections.Generic.List<Microsoft.Xna.Framework.Point>()
                {
                    new Microsoft.Xna.Framework.Point(areaOffset.X, areaOffset.Y - 1),
                    new Microsoft.Xna.Framework.Point(areaOffset.X + 1, areaOffset.Y),
                    new Microsoft.Xna.Framework.Point(areaOffset.X, areaOffset.Y + 1),
                    new Microsoft.Xna.Framework.Point(areaOffset.X - 1, areaOffset.Y)
                };

                for (int i = 0; i < 4; i++)
                {
                    if (Input.Repeat(Input.Rotate(dx[i], map.camera.rotation), (int)activeBattler.party.partyControl) || 
                        Input.Repeat(Input.Rotate(ldx[i][0], map.camera.rotation), (int)activeBattler.party.partyControl) && 
                        Input.Pressed(Input.Rotate(ldx[i][1], map.camera.rotation), (int)activeBattler.party.partyControl))
                    {
                        Microsoft.Xna.Framework.Point newTargetPosition =
                            new Microsoft.Xna.Framework.Point(activeBattler.MapPositionPoint.X + newPositions[i].X, activeBattler.MapPositionPoint.Y + newPositions[i].Y);
                        if (map.IsPositionInMap(newTargetPosition))
                        {
                            areaOffset = newPositions[i];
                            targetMoved = true;
                        }
                    }
                }

                // Mouse pointer actions.
                if (!targetMoved && map.PointedTile != null)
                {
                    Microsoft.Xna.Framework.Point fromMousePosition = new Microsoft.Xna.Framework.Point(
                        map.PointedTile.x - activeBattler.MapPositionPoint.X,
                        map.PointedTile.y - activeBattler.MapPositionPoint.Y);
                    if (Input.MouseLeftClick())
                    {
                        if (areaOffset == fromMousePosition)
                        {
                            // If we try to view the already viewed area, toggle the move range.
                            ToggleCharacterRangeIndicators();
                        }
                        else
                        {
                            areaOffset = fromMousePosition;
                            targetMoved = true;
                        }
                    }
                }

                // If the target moved, refresh data.
                if (targetMoved)
                {
                    viewTargetCharacter = null;
                    showingCharacterRangeIndicators = false;
                    characterStatusViewWindow.Visible = false;
                    map.ClearAreaIndicators();
                    AddViewAreaSprite(new Microsoft.Xna.Framework.Point(
                        activeBattler.MapPositionPoint.X + areaOffset.X,
                        activeBattler.MapPositionPoint.Y + areaOffset.Y));

                    foreach (Alliance alliance in alliances)
                    {
                        foreach (Party party in alliance.parties)
                        {
                            foreach (Character character in party.characters)
                            {
                                if (!character.buried && character.MapPositionPoint == new Microsoft.Xna.Framework.Point(
                                    activeBattler.MapPositionPoint.X + areaOffset.X, activeBattler.MapPositionPoint.Y + areaOffset.Y))
                                {
                                    viewTargetCharacter = character;
                                    RefreshStatusBattleViewWindow();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ToggleCharacterRangeIndicators()
        {
            if (viewTargetCharacter != null)
            {
                map.ClearAreaIndicators();
                if (showingCharacterRangeIndicators)
                    AddViewAreaSprite(new Microsoft.Xna.Framework.Point(
                        activeBattler.MapPositionPoint.X + areaOffset.X, activeBattler.MapPositionPoint.Y + areaOffset.Y));
                else
                    AddViewAreaMoveSprites(viewTargetCharacter);

                showingCharacterRangeIndicators = !showingCharacterRangeIndicators;
            }
        }

        private void EndPhaseViewing()
        {
            // End the view phase.
            map.ClearAreaIndicators();
            viewTargetCharacter = null;
            characterStatusViewWindow.Visible = false;
            if (tacticalView)
            {
                tacticalView = false;
                HideOverlay();
                map.HideOverlay();
            }
        }

        #region Windows

        private void RefreshStatusBattleViewWindow()
        {
            characterStatusViewWindow.Character = viewTargetCharacter;
            characterStatusViewWindow.Visible = false;
            characterStatusViewWindow.Show();
        }

        #endregion

        #region Area Indicators

        private void AddViewAreaSprite(Microsoft.Xna.Framework.Point position)
        {
            MapObject indicator = new MapObject(Game,
                Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/ViewArea"),
                MapObjectType.AreaIndicator, spriteBatch);
            indicator.Initialize();
            indicator.x = position.X;
            indicator.y = position.Y;
            indicator.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(indicator.x, indicator.y));
            map.AddAreaIndicator(indicator);

            MapObject front = new MapObject(Game,
                Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/ViewAreaFront"),
                MapObjectType.AreaIndicatorFront, spriteBatch);
            front.Initialize();
            front.x = position.X;
            front.y = position.Y;
            front.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(indicator.x, indicator.y));
            map.AddAreaIndicator(front);
        }

        private void AddViewAreaMoveSprites(Character character)
        {
            System.Collections.Generic.List<Microsoft.Xna.Framework.Point> positions =
                map.GetPointsWithinDistance(character, character.MapPositionPoint, new Microsoft.Xna.Framework.Point(-1, -1),
                new System.Collections.Generic.List<Microsoft.Xna.Framework.Point>(), character.WalkRange);
            System.Collections.Generic.List<Microsoft.Xna.Framework.Point> selectedPositions =
                new System.Collections.Generic.List<Microsoft.Xna.Framework.Point>();
            for (int i = -character.WalkRange; i <= character.WalkRange; i++)
                for (int j = -character.WalkRange; j <= character.WalkRange; j++)
                {
                    Microsoft.Xna.Framework.Point newPosition = new Microsoft.Xna.Framework.Point(
                        character.MapPositionPoint.X + i, character.MapPositionPoint.Y + j);
                    if (map.IsPositionInMap(newPosition))
                        foreach (Microsoft.Xna.Framework.Point position in positions)
                            if (position.X == newPosition.X && position.Y == newPosition.Y) selectedPositions.Add(newPosition);
                }

            foreach (Microsoft.Xna.Framework.Point position in selectedPositions)
            {
                MapObject indicator = new MapObject(Game,
                    Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/MoveRange"),
                    MapObjectType.RangeIndicator, spriteBatch);
                indicator.Initialize();
                indicator.x = position.X;
                indicator.y = position.Y;
                indicator.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(indicator.x, indicator.y));
                map.AddAreaIndicator(indicator);
            }
        }

        #endregion
        #endregion
        #region Start Moving

        private void StartMoving()
        {
            subPhase = SubPhase.Moving;
            characterCommandSelector.Active = false;

            // Add move range indicators.
            foreach (Microsoft.Xna.Framework.Point position in activeBattlerWalkPositions)
            {
                MapObject indicator = new MapObject(Game,
                    Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/MoveRange"),
                    MapObjectType.RangeIndicator, spriteBatch);
                indicator.Initialize();
                indicator.x = position.X;
                indicator.y = position.Y;
                indicator.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(indicator.x, indicator.y));
                map.AddAreaIndicator(indicator);

                Microsoft.Xna.Framework.Point[] adjacents = Iso.DistanceTwoPositions(position);
                for (int i = 0; i < 4; i++)
                {
                    if (map.IsPositionInMap(adjacents[i]) && !map.AttackObstacleCheckOk(adjacents[i], position))
                    {
                        MapObject cover = new MapObject(Game,
                            Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/Cover"),
                            MapObjectType.Cover, spriteBatch);
                        cover.Initialize();
                        cover.x = position.X;
                        cover.y = position.Y;
                        cover.orientation = i;
                        cover.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(cover.x, cover.y));
                        map.AddAreaIndicator(cover);
                    }
                }
            }

            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Back", Command.A));
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
        }

        #endregion
        #region UpdateMoving

        private void UpdateMoving()
        {
            if (!activeBattler.IsMoving())
            {
                if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Input.Trigger(Command.A, (int)activeBattler.party.partyControl))
                {
                    if (map.IsPositionAvailable(activeBattler.MapPositionPoint, activeBattler))
                    {
                        EndMoving();
                        ResumeCommandSelection();
                        return;
                    }
                }
                if (Input.Pressed(Input.Rotate(Command.DUp, map.camera.rotation), (int)activeBattler.party.partyControl) ||
                    Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl))
                {
                    Microsoft.Xna.Framework.Point newPosition = new Microsoft.Xna.Framework.Point();
                    newPosition.X = activeBattler.MapPositionPoint.X;
                    newPosition.Y = activeBattler.MapPositionPoint.Y - 1;
                    if (map.IsPositionInMap(newPosition) && activeBattlerWalkPositions.Contains(newPosition) && map.MoveHeightCheckOk(activeBattler, activeBattler.MapPositionPoint, newPosition))
                    {
                        activeBattler.Walk(Direction.East);
                    }
                }
                if (Input.Pressed(Input.Rotate(Command.DDown, map.camera.rotation), (int)activeBattler.party.partyControl) || Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl))
                {
                    Microsoft.Xna.Framework.Point newPosition = new Microsoft.Xna.Framework.Point();
                    newPosition.X = activeBattler.MapPositionPoint.X;
                    newPosition.Y = activeBattler.MapPositionPoint.Y + 1;
                    if (map.IsPositionInMap(newPosition) && activeBattlerWalkPositions.Contains(newPosition) && map.MoveHeightCheckOk(activeBattler, activeBattler.MapPositionPoint, newPosition))
                    {
                        activeBattler.Walk(Direction.West);
                    }
                }
                if (Input.Pressed(Input.Rotate(Command.DRight, map.camera.rotation), (int)activeBattler.party.partyControl) || Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl))
                {
                    Microsoft.Xna.Framework.Point newPosition = new Microsoft.Xna.Framework.Point();
                    newPosition.X = activeBattler.MapPositionPoint.X + 1;
                    newPosition.Y = activeBattler.MapPositionPoint.Y;
                    if (map.IsPositionInMap(newPosition) && activeBattlerWalkPositions.Contains(newPosition) && map.MoveHeightCheckOk(activeBattler, activeBattler.MapPositionPoint, newPosition))
                    {
                        activeBattler.Walk(Direction.North);
                    }
                }
                if (Input.Pressed(Input.Rotate(Command.DLeft, map.camera.rotation), (int)activeBattler.party.partyControl) || Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl))
                {
                    Microsoft.Xna.Framework.Point newPosition = new Microsoft.Xna.Framework.Point();
                    newPosition.X = activeBattler.MapPositionPoint.X - 1;
                    newPosition.Y = activeBattler.MapPositionPoint.Y;
                    if (map.IsPositionInMap(newPosition) && activeBattlerWalkPositions.Contains(newPosition) && map.MoveHeightCheckOk(activeBattler, activeBattler.MapPositionPoint, newPosition))
                    {
                        activeBattler.Walk(Direction.South);
                    }
                }
            }
        }

        #region End Moving

        private void EndMoving()
        {
            map.ClearAreaIndicators();
        }

        #endregion
        #endregion
        #region Start Move Target Movement

        private void StartMoveTargetMovement()
        {
            subPhase = SubPhase.MoveTargetMovement;
            moveTargetPosition = activeBattler.MapPositionPoint;
            areaOffset = Microsoft.Xna.Framework.Point.Zero;

            map.cameraMode = CameraMode.AreaCenter;
            characterCommandSelector.Active = false;
            characterCommandSelector.Hide();

            // Add move range indicators.
            foreach (Microsoft.Xna.Framework.Point position in activeBattlerWalkPositions)
            {
                MapObject indicator = new MapObject(Game,
                    Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/MoveRange"),
                    MapObjectType.RangeIndicator, spriteBatch);
                indicator.Initialize();
                indicator.x = position.X;
                indicator.y = position.Y;
                indicator.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(indicator.x, indicator.y));
                map.AddRangeIndicator(indicator);

                Microsoft.Xna.Framework.Point[] adjacents = Iso.DistanceTwoPositions(position);
                for (int i = 0; i < 4; i++)
                {
                    if (map.IsPositionInMap(adjacents[i]) && !map.AttackObstacleCheckOk(adjacents[i], position))
                    {
                        MapObject cover = new MapObject(Game,
                            Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/Cover"),
                            MapObjectType.Cover, spriteBatch);
                        cover.Initialize();
                        cover.x = position.X;
                        cover.y = position.Y;
                        cover.orientation = i;
                        cover.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(cover.x, cover.y));
                        map.AddRangeIndicator(cover);
                    }
                }
            }
            AddMoveTargetSprite(moveTargetPosition);

            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(x, "Reset Move", Command.X));
        }

        #endregion
        #region UpdateMoveTargetMovement

        private void UpdateMoveTargetMovement()
        {
            // Reset to initial.
            if (Input.Trigger(Command.X, (int)activeBattler.party.partyControl) || Click(Command.X))
            {
                activeBattler.MapPosition = new Microsoft.Xna.Framework.Vector2(initialActiveBattlerPosition.X, initialActiveBattlerPosition.Y);
                activeBattler.orientation = initialActiveBattlerOrientation;
                EndMoveTargetMovement();
                ResumeCommandSelection();
            }
            // Cancel.
            else if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
            {
                EndMoveTargetMovement();
                ResumeCommandSelection();
            }
            // Confirm movement.
            else if ((Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || Click(Command.A)) &&
                map.IsPositionAvailable(moveTargetPosition, activeBattler))
            {
                EndMoveTargetMovement();
                StartMoveToTarget();
            }
            // Move target.
            else
            {
                bool targetMoved = false;
                Command[] dx = { Command.DUp, Command.DRight, Command.DDown, Command.DLeft };
                Command[][] ldx = {
                                      new Command[] { Command.LTUp, Command.LTLeft },
                                      new Command[] { Command.LTRight, Command.LTUp },
                                      new Command[] { Command.LTDown, Command.LTRight },
                                      new Command[] { Command.LTLeft, Command.LTDown } };
                
                // Single axis movements.
                for (int i = 0; i < 4; i++)
                {
                    if (Input.Repeat(Input.Rotate(dx[i], map.camera.rotation), (int)activeBattler.party.partyControl) || 
                        Input.Repeat(Input.Rotate(ldx[i][0], map.camera.rotation), (int)activeBattler.party.partyControl) && 
                        Input.Pressed(Input.Rotate(ldx[i][1], map.camera.rotation), (int)activeBattler.party.partyControl) ||
                        Input.MouseLeftClick() && Utils.IsInside(arrowRects[Input.InverseRotate(i, map.camera.rotation)], Input.MousePosition()))
                    {
                        Microsoft.Xna.Framework.Point[] newPositions = {
                           new Microsoft.Xna.Framework.Point(moveTargetPosition.X, moveTargetPosition.Y - 1),
                           new Microsoft.Xna.Framework.Point(moveTargetPosition.X + 1, moveTargetPosition.Y),
                           new Microsoft.Xna.Framework.Point(moveTargetPosition.X, moveTargetPosition.Y + 1),
                           new Microsoft.Xna.Framework.Point(moveTargetPosition.X - 1, moveTargetPosition.Y)
                        };
                        if (activeBattlerWalkPositions.Contains(newPositions[i]))
                        {
                            moveTargetPosition = newPositions[i];
                            targetMoved = true;
                        }
                    }
                }

                // Diagonal axis movements.
                if (!targetMoved)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (Input.Repeat(Input.Rotate(dx[i], map.camera.rotation), (int)activeBattler.party.partyControl) || 
                            Input.Repeat(Input.Rotate(ldx[i][0], map.camera.rotation), (int)activeBattler.party.partyControl) && 
                            Input.Pressed(Input.Rotate(ldx[i][1], map.camera.rotation), (int)activeBattler.party.partyControl))
                        {
                            Microsoft.Xna.Framework.Point[][] newPositions = {
                                new Microsoft.Xna.Framework.Point[] 
                                { new Microsoft.Xna.Framework.Point(moveTargetPosition.X - 1, moveTargetPosition.Y - 1), 
                                  new Microsoft.Xna.Framework.Point(moveTargetPosition.X + 1, moveTargetPosition.Y - 1) },
                                new Microsoft.Xna.Framework.Point[] 
                                { new Microsoft.Xna.Framework.Point(moveTargetPosition.X + 1, moveTargetPosition.Y - 1), 
                                  new Microsoft.Xna.Framework.Point(moveTargetPosition.X + 1, moveTargetPosition.Y + 1) },
                                new Microsoft.Xna.Framework.Point[] 
                                { new Microsoft.Xna.Framework.Point(moveTargetPosition.X - 1, moveTargetPosition.Y + 1), 
                                  new Microsoft.Xna.Framework.Point(moveTargetPosition.X + 1, moveTargetPosition.Y + 1) },
                                new Microsoft.Xna.Framework.Point[] 
                                { new Microsoft.Xna.Framework.Point(moveTargetPosition.X - 1, moveTargetPosition.Y - 1), 
                                  new Microsoft.Xna.Framework.Point(moveTargetPosition.X - 1, moveTargetPosition.Y + 1) }
                            };
                            if (activeBattlerWalkPositions.Contains(newPositions[i][0]))
                            {
                                moveTargetPosition = newPositions[i][0];
                                targetMoved = true;
                            }
                            if (activeBattlerWalkPositions.Contains(newPositions[i][1]))
                            {
                                moveTargetPosition = newPositions[i][1];
                                targetMoved = true;
                            }
                        }
                    }
                }

                areaOffset = new Microsoft.Xna.Framework.Point(
                    moveTargetPosition.X - activeBattler.MapPositionPoint.X,
                    moveTargetPosition.Y - activeBattler.MapPositionPoint.Y);
                RefreshMovementTarget(targetMoved);
            }
        }

        #region End Move Target Movement

        private void EndMoveTargetMovement()
        {
            map.ClearRangeIndicators();
            map.ClearAreaIndicators();
        }

        #endregion
        #region Window Actions

        private void RefreshMovementTarget(bool targetMoved)
        {
            // Refresh data.
            if (targetMoved)
            {
                SoundEffect bleep = Game.Content.Load<SoundEffect>("Resources/Sounds/click");
                bleep.Play();
                map.ClearAreaIndicators();
                AddMoveTargetSprite(moveTargetPosition);
            }
        }

        #endregion
        #region Area Indicators

        private void AddMoveTargetSprite(Microsoft.Xna.Framework.Point position)
        {
            MapObject indicator = new MapObject(Game,
                Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/Move"),
                MapObjectType.AreaIndicator, spriteBatch);
            indicator.Initialize();
            indicator.x = position.X;
            indicator.y = position.Y;
            indicator.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(indicator.x, indicator.y));
            map.AddAreaIndicator(indicator);

            MapObject front = new MapObject(Game,
                Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/MoveFront"),
                MapObjectType.AreaIndicatorFront, spriteBatch);
            front.Initialize();
            front.x = position.X;
            front.y = position.Y;
            front.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(indicator.x, indicator.y));
            map.AddAreaIndicator(front);
        }

        #endregion
        #endregion
        #region Start Move Target Selection

        private void StartMoveTargetSelection()
        {
            subPhase = SubPhase.MoveTargetSelection;
            moveTargetPosition = activeBattler.MapPositionPoint;
            areaOffset = Microsoft.Xna.Framework.Point.Zero;
            map.cameraMode = CameraMode.ActiveBattler;
            characterCommandSelector.Active = false;
            characterCommandSelector.Hide();

            // Add move range indicators.
            foreach (Microsoft.Xna.Framework.Point position in activeBattlerWalkPositions)
            {
                MapObject indicator = new MapObject(Game,
                    Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/MoveRange"),
                    MapObjectType.RangeIndicator, spriteBatch);
                indicator.Initialize();
                indicator.x = position.X;
                indicator.y = position.Y;
                indicator.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(indicator.x, indicator.y));
                map.AddRangeIndicator(indicator);

                Microsoft.Xna.Framework.Point[] adjacents = Iso.DistanceTwoPositions(position);
                for (int i = 0; i < 4; i++)
                {
                    if (map.IsPositionInMap(adjacents[i]) && !map.AttackObstacleCheckOk(adjacents[i], position))
                    {
                        MapObject cover = new MapObject(Game,
                            Game.Content.Load<IsoMapEditor.Classes.TileData>("XML/Animations/Tiles/Cover"),
                            MapObjectType.Cover, spriteBatch);
                        cover.Initialize();
                        cover.x = position.X;
                        cover.y = position.Y;
                        cover.orientation = i;
                        cover.height = map.TerrainHeight(new Microsoft.Xna.Framework.Point(cover.x, cover.y));
                        map.AddRangeIndicator(cover);
                    }
                }
            }
            AddMoveTargetSprite(moveTargetPosition);

            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(x, "Reset Move", Command.X));
            CommandHelpListAdd(new CommandHelp(rsUpDown, "Zoom", Command.Up2, Command.Down2));
            CommandHelpListAdd(new CommandHelp(rsLeftRight, "Rotate", Command.Right2, Command.Left2));
        }

        #endregion
    }
}

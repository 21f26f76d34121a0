using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IsoMapEditor.Classes;
using ValsaRel;
namespace PrineFen
{
    public partial class SceneBattle
    {
        private void UpdateDefensiveStanceSelection(GameTime gameTime)
        {
            // The arrow rectangles are indexed by screen position, so InverseRotate maps this
            // direction to the arrow that shows it under the current camera rotation. The D-pad
            // and left-trigger commands are rotated the same way, so "up" always means the same
            // screen direction. Hovering the mouse over an arrow is enough to turn; a click is not
            // needed.
            if (
                Input.Pressed(Input.Rotate(Command.DUp, map.camera.rotation), (int)activeBattler.party.partyControl)
                || (Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl))
                || Utils.IsInside(arrowRects[Input.InverseRotate(0, map.camera.rotation)], Input.MousePosition())
                )
            {
                // Move the active character in the upper left diagonal.
                if (activeBattler.Turn(Direction.North))
                {
                    // ContentManager caches loaded assets, so loading the sound on every turn does
                    // not reload the file.
                    SoundEffect sfx = Game.Content.Load<SoundEffect>("Resources/Sounds/turn");
                    sfx.Play();
                }
            }

            if (
                Input.Pressed(Input.Rotate(Command.DRight, map.camera.rotation), (int)activeBattler.party.partyControl)
                || (Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl))
                || Utils.IsInside(arrowRects[Input.InverseRotate(1, map.camera.rotation)], Input.MousePosition())
                )
            {
                // Move the active character in the upper right diagonal.
                if (activeBattler.Turn(Direction.East))
                {
                    SoundEffect sfx = Game.Content.Load<SoundEffect>("Resources/Sounds/turn");
                    sfx.Play();
                }
            }

            if (
                Input.Pressed(Input.Rotate(Command.DDown, map.camera.rotation), (int)activeBattler.party.partyControl)
                || (Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl))
                || Utils.IsInside(arrowRects[Input.InverseRotate(2, map.camera.rotation)], Input.MousePosition())
                )
            {
                // Move the active character in the lower right diagonal.
                if (activeBattler.Turn(Direction.South))
                {
                    SoundEffect sfx = Game.Content.Load<SoundEffect>("Resources/Sounds/turn");
                    sfx.Play();
                }
            }

            if (
                Input.Pressed(Input.Rotate(Command.DLeft, map.camera.rotation), (int)activeBattler.party.partyControl)
                || (Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl))
                || Utils.IsInside(arrowRects[Input.InverseRotate(3, map.camera.rotation)], Input.MousePosition())
                )
            {
                // Move the active character in the lower left diagonal.
                if (activeBattler.Turn(Direction.West))
                {
                    SoundEffect sfx = Game.Content.Load<SoundEffect>("Resources/Sounds/turn");
                    sfx.Play();
                }
            }

            // Any click on one of the four arrows confirms, so the raw indexes are checked here
            // without rotation. A click also counts as a hover, so the facing under the cursor was
            // already applied by the checks above.
            if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || Click(Command.A) || (Input.MouseLeftClick() && (Utils.IsInside(arrowRects[0], Input.MousePosition()) || Utils.IsInside(arrowRects[1], Input.MousePosition()) || Utils.IsInside(arrowRects[2], Input.MousePosition()) || Utils.IsInside(arrowRects[3], Input.MousePosition()))))
            {
                // End the defensive stance selection after pressing (A).
                // RefreshTargets() will deal with re-adding the orientation sprite, if any.
                EndDefensiveStanceSelection();
                // These strings must match the command names used by the command selector, or
                // neither action is set. A Guard or Skip takes no targets and keeps the facing
                // chosen above.
                if (characterCommandSelector.SelectedCommand == "Guard")
                {
                    activeBattler.SetActionGuard(new List<Point>(), (Direction)activeBattler.orientation);
                }
                if (characterCommandSelector.SelectedCommand == "Skip")
                {
                    activeBattler.SetActionSkip(new List<Point>(), (Direction)activeBattler.orientation);
                }
                // The action has to be set before ActionDecided is called.
                ActionDecided();
            }

            if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
            {
                // End the defensive stance selection after pressing (B).
                EndDefensiveStanceSelection();
                ResumeCommandSelection();
            }
        }

        private void EndDefensiveStanceSelection()
        {
            activeBattler.HideDefensiveStance();
        }

        private void StartPhaseQuitConfirm()
        {
            // Setup.
            this.subPhase = SubPhase.QuitConfirm;
            characterCommandSelector.Active = false;

            // The warning about losing fallen units appears only in Game mode at difficulty 2, and
            // only alliance 0 is checked. Every other case shows the plain prompt.
            if (battleOptions.battleType == GameMode.Game && difficulty == 2)
            {
                // Check for dead allies that would be lost if the player chooses to quit.
                bool check = false;
                foreach (Party party in alliances[0].parties)
                {
                    foreach (Character character in party.characters)
                    {
                        if (character.IsDead)
                        {
                            check = true;
                        }
                    }
                }
                if (check)
                {
                    quitConfirmWindow.Text = new List<string> { "Are you sure?", "All units with 0 HP will be lost." };
                }
                else
                {
                    quitConfirmWindow.Text = new List<string> { "Are you sure?" };
                }
            }
            else
            {
                quitConfirmWindow.Text = new List<string> { "Are you sure?" };
            }

            // Show.
            quitConfirmWindow.Active = true;
            quitConfirmWindow.Show();
            ResetCommandHelp();
        }

        private void UpdatePhaseQuitConfirm(GameTime gameTime)
        {
            // The window is ended before acting on its index so it is hidden whichever branch
            // runs.
            if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || quitConfirmWindow.SelectionClick || Click(Command.A))
            {
                // End quit confirm and either quit the current battle or resume command selection.
                EndPhaseQuitConfirm();
                // Index 0 of the confirm window is the quit choice. Any other index returns to
                // command selection.
                if (quitConfirmWindow.Index == 0)
                {
                    activeBattler.SetActionQuit();
                    ActionDecided();
                }
                else
                {
                    ResumeCommandSelection();
                }
            }

            if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
            {
                // End quit confirm and resume command selection.
                EndPhaseQuitConfirm();
                ResumeCommandSelection();
            }
        }

        private void EndPhaseQuitConfirm()
        {
            quitConfirmWindow.Active = false;
            quitConfirmWindow.Hide();
        }

        private void StartAreaSelection()
        {
            // Setup.
            areaOffset = Point.Zero;
            characterCommandSelector.Hide();
            switch (subPhase)
            {
                case SubPhase.AttackAreaSelection:
                    {
                        characterCommandSelector.Active = false;
                        // The weapon's range tiles are drawn once here and stay until
                        // EndAreaSelection. Only the area indicators are redrawn when the cursor
                        // moves.
                        var rangePositions = GetWeaponRangePositions(activeBattler, ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id), activeBattler.MapPositionPoint);
                        AddAttackRangeSprites(rangePositions);
                        // A placeholder attack on the battler's own tile is set so that
                        // RefreshTargets at the end has an action to evaluate before the player
                        // moves. The direction from a point to itself is whatever Iso.GetDirection
                        // returns for equal points.
                        activeBattler.SetActionAttack(activeBattler.MapPositionPoint, new List<Point>(), Iso.GetDirection(activeBattler.MapPositionPoint, activeBattler.MapPositionPoint));
                        var areaPositions = new List<Point> { activeBattler.MapPositionPoint };
                        AddAttackAreaSprites(areaPositions);
                        break;
                    }
                case SubPhase.SkillAreaSelection:
                    {
                        var skill = skillsWindow.Skill;
                        switch (skill.areaType)
                        {
                            case AreaType.Range:
                                {
                                    var positions = GetSkillRangePositions(skill, ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id), activeBattler.MapPositionPoint);
                                    AddSkillRangeSprites(skill, positions);
                                    // The first call registers the skill as the current action so
                                    // target marking works. The area is then computed from the
                                    // battler's current orientation, not from the South passed
                                    // here.
                                    activeBattler.SetActionSkill(activeBattler.MapPositionPoint, Direction.South, skill, new List<Point>());
                                    positions = GetSkillAreaPositions(skill, activeBattler.MapPositionPoint, (Direction)activeBattler.orientation, areaOffset);
                                    AddSkillAreaSprites(skill, ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id), positions);
                                    break;
                                }
                            case AreaType.Blink:
                                {
                                    // Blink skills are aimed by facing rather than by offset. Both
                                    // the area and the support tiles follow the battler's
                                    // orientation.
                                    var dir = (Direction)activeBattler.orientation;
                                    activeBattler.SetActionSkill(activeBattler.MapPositionPoint, dir, skill, new List<Point>());
                                    var positions = GetSkillAreaPositions(skill, activeBattler.MapPositionPoint, dir, areaOffset);
                                    AddSkillAreaSprites(skill, ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id), positions);
                                    positions = GetSkillSupportPositions(skill, activeBattler.MapPositionPoint, dir);
                                    AddSkillSupportSprites(skill, activeBattler.MapPositionPoint, dir, positions);
                                    break;
                                }

                        }
                        selectedSkillWindow.SkillData = skill;
                        selectedSkillWindow.Show();
                        break;
                    }
            }
            ResetCommandHelp();
            // Targets are refreshed after all indicators and the placeholder action are in place,
            // so the right units are marked on the first frame.
            RefreshTargets();
            map.cameraMode = CameraMode.ActiveBattler;
        }

        private void UpdateAreaSelection(GameTime gameTime)
        {
            // Defaults for variables needed to accomodate all cases.
            int rangeSquaredDistance = 0, rangeRadius = 0;
            AreaType areaType = AreaType.Range;
            SkillData skill = null;
            var keyMoveCommands = new[] { Command.DUp, Command.DRight, Command.DDown, Command.DLeft };
            var leftTriggerMoveCommands = new[] { new[] { Command.LTUp, Command.LTLeft }, new[] { Command.LTRight, Command.LTUp }, new[] { Command.LTDown, Command.LTRight }, new[] { Command.LTLeft, Command.LTDown } };
            bool areaMoved = false;

            // Exit area selection.
            if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || Click(Command.B))
            {
                EndAreaSelection();
                if (subPhase == SubPhase.AttackAreaSelection)
                {
                    ResumeCommandSelection();
                }
                else if (subPhase == SubPhase.SkillAreaSelection)
                {
                    ResumeSkillSelection();
                }
                return;
            }

            switch (subPhase)
            {
                case SubPhase.AttackAreaSelection:
                    {
                        areaType = AreaType.Range;
                        // For attacks the limit is the weapon's maxRange, compared against
                        // Iso.Distance. The radius is 0 because an attack covers a single tile.
                        rangeSquaredDistance = ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id).maxRange;
                        rangeRadius = 0;
                        break;
                    }
                case SubPhase.SkillAreaSelection:
                    {
                        // Just needed for the window. I know, this is flead.
                        skillsWindow.Update(gameTime);

                        // Change the skill to select another one.
                        skill = skillsWindow.Skill;
                        areaType = skill.areaType;
                        // Skills of other area types leave the range and radius at their defaults
                        // of 0.
                        if (areaType == AreaType.Range)
                        {
                            // A skill flagged weaponRange uses the equipped weapon's maxRange
                            // instead of its own.
                            rangeSquaredDistance = (skill.weaponRange) ? ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id).maxRange : skill.maxRange;
                            rangeRadius = skill.area;
                        }
                        break;
                    }
            }

            switch (areaType)
            {
                case AreaType.Range:
                    {
                        // Jump with keyboard or diagonal arrows.
                        for (var idx = 0; idx < 4; idx++)
                        {
                            // A direction fires either from a repeating D-pad key, or from a
                            // repeating left-trigger direction combined with its held partner,
                            // which gives a diagonal. When several directions fire in one frame,
                            // the later index wins because each one overwrites areaOffset.
                            if (Input.Repeat(Input.Rotate(keyMoveCommands[idx], map.camera.rotation), (int)activeBattler.party.partyControl) || (Input.Repeat(Input.Rotate(leftTriggerMoveCommands[idx][0], map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(leftTriggerMoveCommands[idx][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
                            {
                                // The offsets are indexed in the same order as keyMoveCommands: up
                                // (Y-1), right (X+1), down (Y+1), left. For example, with
                                // the offset at (2,0), pressing right tries (3,0).
                                Point[] newAreaOffsetPoints = { new Point(areaOffset.X, areaOffset.Y - 1), new Point(areaOffset.X + 1, areaOffset.Y), new Point(areaOffset.X, areaOffset.Y + 1), new Point(areaOffset.X - 1, areaOffset.Y) };
                                var landPosition = new Point(activeBattler.MapPositionPoint.X + newAreaOffsetPoints[idx].X, activeBattler.MapPositionPoint.Y + newAreaOffsetPoints[idx].Y);
                                if (map.IsPositionInMap(landPosition))
                                {
                                    // A move is accepted only if it stays on the map and within
                                    // the range limit. Otherwise the cursor stays where it is.
                                    if (Iso.Distance(activeBattler.MapPositionPoint, landPosition) <= rangeSquaredDistance)
                                    {
                                        areaOffset = newAreaOffsetPoints[idx];
                                        areaMoved = true;
                                    }
                                }
                            }
                        }
                        // Jump diagonally when the straight jump was not possible.
                        if (!areaMoved)
                        {
                            for (var idx = 0; idx < 4; idx++)
                            {
                                if (Input.Repeat(Input.Rotate(keyMoveCommands[idx], map.camera.rotation), (int)activeBattler.party.partyControl) || (Input.Repeat(Input.Rotate(leftTriggerMoveCommands[idx][0], map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(leftTriggerMoveCommands[idx][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
                                {
                                    // Each pair holds the two diagonal neighbours in the pressed
                                    // direction, e.g. up gives (X-1,Y-1) and (X+1,Y-1). If both
                                    // are valid, the second one is kept because it is assigned
                                    // last.
                                    Point[][] newAreaOffsetPoints =
                                    {
                                        new[]
                                        {
                                            new Point(areaOffset.X - 1, areaOffset.Y - 1), new Point(areaOffset.X + 1, areaOffset.Y - 1)
                                        },
                                        new[]
                                        {
                                            new Point(areaOffset.X + 1, areaOffset.Y - 1), new Point(areaOffset.X + 1, areaOffset.Y + 1)
                                        },
                                        new[]
                                        {
                                            new Point(areaOffset.X - 1, areaOffset.Y + 1), new Point(areaOffset.X + 1, areaOffset.Y + 1)
                                        },
                                        new[]
                                        {
                                            new Point(areaOffset.X - 1, areaOffset.Y - 1), new Point(areaOffset.X - 1, areaOffset.Y + 1)
                                        }
                                    };
                                    var landPosition1 = new Point(activeBattler.MapPositionPoint.X + newAreaOffsetPoints[idx][0].X, activeBattler.MapPositionPoint.Y + newAreaOffsetPoints[idx][0].Y);
                                    if (map.IsPositionInMap(landPosition1))
                                    {
                                        if (Iso.Distance(activeBattler.MapPositionPoint, landPosition1) <= rangeSquaredDistance)
                                        {
                                            areaOffset = newAreaOffsetPoints[idx][0];
                                            areaMoved = true;
                                        }
                                    }
                                    var landPosition2 = new Point(activeBattler.MapPositionPoint.X + newAreaOffsetPoints[idx][1].X, activeBattler.MapPositionPoint.Y + newAreaOffsetPoints[idx][1].Y);
                                    if (map.IsPositionInMap(landPosition2))
                                    {
                                        if (Iso.Distance(activeBattler.MapPositionPoint, landPosition2) <= rangeSquaredDistance)
                                        {
                                            areaOffset = newAreaOffsetPoints[idx][1];
                                            areaMoved = true;
                                        }
                                    }
                                }
                            }
                        }
                        // Jump with mouse left click.
                        if (map.PointedTile != null)
                        {
                            var mapPosition = new Point(map.PointedTile.x, map.PointedTile.y);
                            if (Iso.Distance(activeBattler.MapPositionPoint, mapPosition) <= rangeSquaredDistance)
                            {
                                var newAreaOffset = new Point(mapPosition.X - activeBattler.MapPositionPoint.X, mapPosition.Y - activeBattler.MapPositionPoint.Y);
                                if (areaOffset != newAreaOffset)
                                {
                                    areaOffset = newAreaOffset;
                                    areaMoved = true;
                                }
                            }
                        }
                        break;
                    }
                case AreaType.Blink:
                    {
                        // Change direction with keyboard or diagonal arrows.
                        for (var idx = 0; idx < 4; idx++)
                        {
                            // For Blink, the input turns the battler instead of moving an offset.
                            // areaOffset stays at its starting value.
                            if (Input.Repeat(Input.Rotate(keyMoveCommands[idx], map.camera.rotation), (int)activeBattler.party.partyControl) || (Input.Repeat(Input.Rotate(leftTriggerMoveCommands[idx][0], map.camera.rotation), (int)activeBattler.party.partyControl) && Input.Pressed(Input.Rotate(leftTriggerMoveCommands[idx][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
                            {
                                Direction[] newDirections = { Direction.North, Direction.East, Direction.South, Direction.West };
                                var directionChanged = activeBattler.Turn(newDirections[idx]);
                                if (directionChanged)
                                {
                                    areaMoved = true;
                                }
                            }
                            // Change direction with mouse left click.
                            if (map.PointedTile != null)
                            {
                                var mapPosition = new Point(map.PointedTile.x, map.PointedTile.y);
                                var newDirection = Iso.GetDirection(activeBattler.MapPositionPoint, mapPosition);
                                var directionChanged = activeBattler.Turn(newDirection);
                                if (directionChanged)
                                {
                                    areaMoved = true;
                                }
                            }
                        }
                        break;
                    }
            }

            // The area is redrawn before the selection is checked, so a confirm in this frame uses
            // the destination just moved to.
            RefreshArea(areaType, rangeRadius, skill, areaMoved);
            ManageSelection(areaType, skill);
        }

        private void EndAreaSelection()
        {
            // Range, area and target markers are all cleared, so whoever calls this must do it
            // before setting the final action.
            map.ClearRangeIndicators();
            map.ClearAreaIndicators();
            ResetTargetedCharacters();
            ClearCommandHelp();
            selectedSkillWindow.Visible = false;
            map.cameraMode = CameraMode.ActiveBattler;
            characterCommandSelector.Show();
        }

        private void RefreshArea(AreaType rangeType, int area, SkillData skill, bool areaMoved)
        {
            // Indicators and targets are rebuilt only when something moved. This avoids creating
            // new sprites every frame.
            if (areaMoved)
            {
                var sfx = Game.Content.Load<SoundEffect>("Resources/Sounds/click");
                sfx.Play();

                // Clear the target indicator sprites.
                map.ClearAreaIndicators();
                switch (subPhase)
                {
                    case SubPhase.AttackAreaSelection:
                        {
                            var dest = new Point(activeBattler.MapPositionPoint.X + areaOffset.X, activeBattler.MapPositionPoint.Y + areaOffset.Y);
                            // The battler is turned toward the destination before the action is
                            // set, so the stored direction and the drawn facing agree.
                            activeBattler.Turn(Iso.GetDirection(activeBattler.MapPositionPoint, dest));
                            activeBattler.SetActionAttack(dest, new List<Point>(), Iso.GetDirection(activeBattler.MapPositionPoint, dest));
                            var positions = new List<Point> { dest };
                            AddAttackAreaSprites(positions);
                            break;
                        }
                    case SubPhase.SkillAreaSelection:
                        {
                            switch (rangeType)
                            {
                                case AreaType.Range:
                                    {
                                        var dest = new Point(activeBattler.MapPositionPoint.X + areaOffset.X, activeBattler.MapPositionPoint.Y + areaOffset.Y);
                                        // Turning first is needed because GetSkillAreaPositions
                                        // reads the orientation just set, which can rotate
                                        // non-symmetric areas.
                                        activeBattler.Turn(Iso.GetDirection(activeBattler.MapPositionPoint, dest));
                                        activeBattler.SetActionSkill(dest, (Direction)activeBattler.orientation, skill, new List<Point>());
                                        var positions = GetSkillAreaPositions(skill, activeBattler.MapPositionPoint, (Direction)activeBattler.orientation, areaOffset);
                                        AddSkillAreaSprites(skill, ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id), positions);
                                        break;
                                    }
                                case AreaType.Blink:
                                    {
                                        var dir = (Direction)activeBattler.orientation;
                                        activeBattler.SetActionSkill(activeBattler.MapPositionPoint, dir, skill, new List<Point>());
                                        var positions = GetSkillAreaPositions(skill, activeBattler.MapPositionPoint, dir, areaOffset);
                                        AddSkillAreaSprites(skill, ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id), positions);
                                        positions = GetSkillSupportPositions(skill, activeBattler.MapPositionPoint, dir);
                                        AddSkillSupportSprites(skill, activeBattler.MapPositionPoint, dir, positions);
                                        break;
                                    }
                            }
                            break;
                        }
                }

                RefreshTargets();
            }
        }

        private void AddAttackAreaSprites(List<Point> positions)
        {
            foreach (var position in positions)
            {
                MapObject mapObject;
                // A tile is marked valid only when the height, obstacle and range checks all pass.
                // The range-indicator version below omits the range check because those tiles
                // already come from the range list.
                if (map.AttackHeightCheckOk(activeBattler, activeBattler.MapPositionPoint, position) && map.AttackObstacleCheckOk(activeBattler.MapPositionPoint, position) && map.AttackRangeCheckOk(activeBattler, activeBattler.MapPositionPoint, position))
                {
                    mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackArea"), MapObjectType.AreaIndicator, spriteBatch);
                    mapObject.Initialize();
                }
                else
                {
                    mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackAreaInvalid"), MapObjectType.AreaIndicator, spriteBatch);
                    mapObject.Initialize();
                }
                mapObject.x = position.X;
                mapObject.y = position.Y;
                // Each indicator takes the terrain height of its tile so it is drawn on the
                // surface.
                mapObject.height = map.TerrainHeight(new Point(mapObject.x, mapObject.y));
                map.AddAreaIndicator(mapObject);
            }
        }

        private void AddAttackRangeSprites(List<Point> positions)
        {
            foreach (var position in positions)
            {
                MapObject mapObject;
                if (map.AttackHeightCheckOk(activeBattler, activeBattler.MapPositionPoint, position) && map.AttackObstacleCheckOk(activeBattler.MapPositionPoint, position))
                {
                    mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackRange"), MapObjectType.RangeIndicator, spriteBatch);
                    mapObject.Initialize();
                }
                else
                {
                    mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackRangeInvalid"), MapObjectType.RangeIndicator, spriteBatch);
                    mapObject.Initialize();
                }
                mapObject.x = position.X;
                mapObject.y = position.Y;
                mapObject.height = map.TerrainHeight(new Point(mapObject.x, mapObject.y));
                map.AddRangeIndicator(mapObject);
            }
        }

        private void AddSkillSupportSprites(SkillData skill, Point origin, Direction direction, List<Point> positions)
        {
            foreach (var position in positions)
            {
                // Support positions off the map are skipped, so no indicator is drawn for them.
                if (map.IsPositionInMap(position))
                {
                    MapObject mapObject;
                    // Support tiles that overlap the skill's own area only need to be passable.
                    // The rest also need to be free for the battler and to pass the height and
                    // obstacle checks. This must stay in step with
                    // AreSupportTilesReachableAndAvailable, or the drawn validity will not match
                    // what confirming allows.
                    if (GetSkillAreaPositions(skill, origin, direction, Point.Zero).Contains(position))
                    {
                        if (map.IsPositionPassable(position))
                        {
                            mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportArea"), MapObjectType.SupportIndicator, spriteBatch);
                            mapObject.Initialize();
                        }
                        else
                        {
                            mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportAreaInvalid"), MapObjectType.SupportIndicator, spriteBatch);
                            mapObject.Initialize();
                        }
                    }
                    else
                    {
                        if (map.SkillHeightCheckOk(activeBattler.MapPositionPoint, position, skill) && map.SkillObstacleCheckOk(activeBattler.MapPositionPoint, position, skill) && map.IsPositionAvailable(position, activeBattler))
                        {
                            mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportArea"), MapObjectType.SupportIndicator, spriteBatch);
                            mapObject.Initialize();
                        }
                        else
                        {
                            mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportAreaInvalid"), MapObjectType.SupportIndicator, spriteBatch);
                            mapObject.Initialize();
                        }
                    }
                    mapObject.x = position.X;
                    mapObject.y = position.Y;
                    mapObject.height = map.TerrainHeight(new Point(mapObject.x, mapObject.y));
                    map.AddAreaIndicator(mapObject);
                }
            }
        }

        private void AddSkillAreaSprites(SkillData skill, WeaponData weapon, List<Point> positions)
        {
            foreach (var position in positions)
            {
                MapObject mapObject;
                // The range check uses AreaCenter rather than each tile, so all tiles of one area
                // share the same range result and differ only in height and obstacle checks.
                if (map.SkillHeightCheckOk(activeBattler.MapPositionPoint, position, skill) && map.SkillObstacleCheckOk(activeBattler.MapPositionPoint, position, skill) && map.SkillRangeCheckOk(activeBattler.MapPositionPoint, AreaCenter, skill, weapon))
                {
                    mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillArea"), MapObjectType.AreaIndicator, spriteBatch);
                    mapObject.Initialize();
                }
                else
                {
                    mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillAreaInvalid"), MapObjectType.AreaIndicator, spriteBatch);
                    mapObject.Initialize();
                }
                mapObject.x = position.X;
                mapObject.y = position.Y;
                mapObject.height = map.TerrainHeight(new Point(mapObject.x, mapObject.y));
                map.AddAreaIndicator(mapObject);
            }
        }

        private void AddSkillRangeSprites(SkillData skill, List<Point> positions)
        {
            foreach (var position in positions)
            {
                MapObject mapObject;
                if (map.SkillHeightCheckOk(activeBattler.MapPositionPoint, position, skill) && map.SkillObstacleCheckOk(activeBattler.MapPositionPoint, position, skill))
                {
                    mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillRange"), MapObjectType.RangeIndicator, spriteBatch);
                    mapObject.Initialize();
                }
                else
                {
                    mapObject = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillRangeInvalid"), MapObjectType.RangeIndicator, spriteBatch);
                    mapObject.Initialize();
                }
                mapObject.x = position.X;
                mapObject.y = position.Y;
                mapObject.height = map.TerrainHeight(new Point(mapObject.x, mapObject.y));
                map.AddRangeIndicator(mapObject);
            }
        }

        private void ManageSelection(AreaType areaType, SkillData skill)
        {
            var dest = new Point(activeBattler.MapPositionPoint.X + areaOffset.X, activeBattler.MapPositionPoint.Y + areaOffset.Y);

            // Accept selection.
            var mouseClick = false;
            if (areaType == AreaType.Range)
            {
                // A Range click confirms only on the current destination tile. Since hovering
                // already moved the cursor to any in-range tile, a click outside range is ignored.
                if (map.PointedTile != null && Input.MouseLeftClick())
                {
                    Point selectedTilePoint = new Point(map.PointedTile.x, map.PointedTile.y);
                    if (selectedTilePoint == dest)
                    {
                        mouseClick = true;
                    }
                }
            }
            if (areaType == AreaType.Blink)
            {
                // For Blink, any left click confirms, because the facing was already taken from
                // the pointer.
                if (Input.MouseLeftClick())
                {
                    mouseClick = true;
                }
            }
            if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl) || Click(Command.A) || mouseClick)
            {
                switch (subPhase)
                {
                    case SubPhase.AttackAreaSelection:
                        {
                            // An attack is confirmed only when the checks pass and a living
                            // character other than the attacker stands on the destination.
                            // Otherwise the press does nothing and selection continues.
                            if (map.AttackHeightCheckOk(activeBattler, activeBattler.MapPositionPoint, dest) && map.AttackRangeCheckOk(activeBattler, activeBattler.MapPositionPoint, dest) && map.AttackObstacleCheckOk(activeBattler.MapPositionPoint, dest))
                            {
                                foreach (var alliance in alliances)
                                {
                                    foreach (var party in alliance.parties)
                                    {
                                        foreach (var character in party.characters)
                                        {
                                            if (character.MapPositionPoint == dest && character != activeBattler && character.IsAlive)
                                            {
                                                // Area selection is ended before the action is set,
                                                // because ending it clears the target flags and
                                                // indicators.
                                                EndAreaSelection();
                                                activeBattler.SetActionAttack(dest, new List<Point>(), Iso.GetDirection(activeBattler.MapPositionPoint, dest));
                                                ActionDecided();
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case SubPhase.SkillAreaSelection:
                        {
                            switch (areaType)
                            {
                                case AreaType.Range:
                                    {
                                        // A Range skill can be confirmed even with nobody on the
                                        // destination tile. Only the range check decides.
                                        if (map.SkillRangeCheckOk(activeBattler.MapPositionPoint, dest, skill, ((Hartacon)Game).db.WeaponData(activeBattler.Weapon.id)))
                                        {
                                            EndAreaSelection();
                                            // Skill selection is closed as well, so the skills
                                            // window does not come back after the action.
                                            EndSkillSelection();
                                            activeBattler.SetActionSkill(dest, (Direction)activeBattler.orientation, skill, new List<Point>());
                                            ActionDecided();
                                        }
                                        break;
                                    }
                                case AreaType.Blink:
                                    {
                                        if (AreSupportTilesReachableAndAvailable(skill, activeBattler.MapPositionPoint, (Direction)activeBattler.orientation))
                                        {
                                            // You can activate the command if no character (other than you, maybe) is on the destination point.
                                            EndAreaSelection();
                                            EndSkillSelection();
                                            activeBattler.SetActionSkill(dest, (Direction)activeBattler.orientation, skill, new List<Point>());
                                            ActionDecided();
                                        }
                                        break;
                                    }

                            }
                            break;
                        }
                }
            }
        }

        private bool AreSupportTilesReachableAndAvailable(SkillData skill, Point origin, Direction direction)
        {
            // All support tiles are checked, using the same rules as AddSkillSupportSprites. A
            // skill with no support tiles always passes.
            var r = true;
            var supportPositions = GetSkillSupportPositions(skill, origin, direction);
            foreach (var position in supportPositions)
            {
                // If the area and support can overlap, check for terrain.
                if (GetSkillAreaPositions(skill, origin, direction, Point.Zero).Contains(position))
                {
                    if (!map.IsPositionPassable(position))
                    {
                        r = false;
                    }
                }
                else // Otherwise, check for available tiles.
                {
                    if (!(map.IsPositionAvailable(position, activeBattler) && map.SkillHeightCheckOk(origin, position, skill) && map.SkillObstacleCheckOk(origin, position, skill)))
                    {
                        r = false;
                    }
                }
            }
            return r;
        }

        private void RefreshTargets()
        {
            // Flags are set before the windows are refreshed, since the windows are built from the
            // targeted flags.
            RefreshTargetFlags();
            RefreshTargetWindows();
        }

        private void HideDamageWindows()
        {
            foreach (var damageWindow in damageWindows)
            {
                damageWindow.Visible = false;
            }
        }

        private void RefreshTargetFlags()
        {
            foreach (var alliance in alliances)
            {
                foreach (var party in alliance.parties)
                {
                    foreach (var character in party.characters)
                    {
                        // Every character on every side is re-evaluated against the current
                        // action, so units left outside the area are unmarked.
                        character.targeted = GetTargets(activeBattler, activeBattler.MapPositionPoint, activeBattler.action).Contains(character);
                    }
                }
            }
        }
    }
}

// Contains all of the main code for running a battle
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using IsoMapEditor.Classes;
using BelveVik;
using ValsaRel;

namespace PrineFen
{
    public partial class SceneBattle : SceneBase
    {
        // Update the action sequences of player characters(execution of actions)
        void UpdateActionSequences(GameTime gameTime)
        {
            // The character whose action is being resolved in this pass: the active battler during
            // the main action sequences, and the counterattacker otherwise. Attack events only
            // take effect for sequences whose performer is this character, and experience is
            // credited to it when the pass ends.
            Character c = subPhase == SubPhase.ActionSequences ? activeBattler : counterAttacker;
            // Each sequence is advanced first, and then its fired events are handled. An event is
            // marked processed only after its effect runs, so an event that is not ready yet is
            // picked up again on a later update.
            foreach (Sequence sequence in actionSequences)
            {
                sequence.Update(gameTime, turn);
                // When the map has nothing playing, the camera is treated as free, and only then
                // may keyframe events fire.
                bool cameraFreeMode = !map.IsPlaying;
                foreach (SequenceEvent evt in sequence.firedEvents)
                {
                    bool evtActionPerformerInit = false;
                    // Only ActionPerformerInit and Keyframe conditions can make an event run.
                    // Events with any other condition are never handled and never marked
                    // processed. Keyframe events wait, unprocessed, while the map is playing.
                    if (!evt.processed)
                    {
                        switch (evt.data.condition)
                        {
                            case EventCondition.ActionPerformerInit:
                                evtActionPerformerInit = true;
                                break;
                            case EventCondition.Keyframe:
                                evtActionPerformerInit = cameraFreeMode;
                                break;
                            default:
                                break;
                        }
                    }
                    else continue;
                    // All effects below run at most once per event, because processed is set to
                    // true right after this block.
                    if (evtActionPerformerInit)
                    {
                        switch (evt.data.type)
                        {
                            case EventType.Surrender:
                                sequence.actionPerformer.party.Surrender();
                                break;
                            case EventType.AddAnimation:
                                // Each target gets its own Animation instance, built and
                                // initialized separately, rather than one shared animation.
                                switch (evt.data.target)
                                {
                                    case EventTarget.ActionTargets:
                                        foreach (Character t in actionTargets)
                                        {
                                            Animation animation = new Animation(Game, ((Hartacon)Game).db.SkillAnimationData(evt.data.id));
                                            animation.Initialize();
                                            t.AddAnimation(animation);
                                        }
                                        break;
                                    case EventTarget.ActionPerformer:
                                        Animation animation2 = new Animation(Game, ((Hartacon)Game).db.SkillAnimationData(evt.data.id));
                                        animation2.Initialize();
                                        sequence.actionPerformer.AddAnimation(animation2);
                                        break;
                                    case EventTarget.SkillArea:
                                        SkillData skillData2 = ((Hartacon)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
                                        // The last argument is the offset from the performer to
                                        // the chosen area centre. For example, a performer at
                                        // (5,5) with areaCenter (7,4) gives (2,-1).
                                        foreach (var pt in GetSkillAreaPositions(skillData2, sequence.actionPerformer.MapPositionPoint, sequence.actionPerformer.action.Direction, new Point(sequence.actionPerformer.action.areaCenter.X - sequence.actionPerformer.MapPositionPoint.X, sequence.actionPerformer.action.areaCenter.Y - sequence.actionPerformer.MapPositionPoint.Y)))
                                        {
                                            // Tiles that are not empty get no animation, so a
                                            // skill area partly covered by characters shows
                                            // effects only on the free tiles.
                                            if (map.IsPositionEmpty(pt))
                                            {
                                                Animation animation3 = new Animation(Game, ((Hartacon)Game).db.SkillAnimationData(evt.data.id));
                                                animation3.Initialize();
                                                // A pivot map object carries the animation so that
                                                // it can sit on a tile with no character. Its height
                                                // follows the terrain at that tile.
                                                MapObject animationPivot = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/Pivot"), MapObjectType.AnimationPivot, spriteBatch);
                                                animationPivot.Initialize();
                                                animationPivot.x = pt.X;
                                                animationPivot.y = pt.Y;
                                                animationPivot.height = map.TerrainHeight(new Point(animationPivot.x, animationPivot.y));
                                                animationPivot.sprite = animation3;
                                                map.AddPivot(animationPivot);
                                            }
                                        }
                                        break;
                                }
                                break;
                            case EventType.AddPopupAnimation:
                                switch (evt.data.target)
                                {
                                    case EventTarget.ActionPerformer:
                                        // The popup shows the event's name as cast text over the
                                        // performer.
                                        PopupAnimation popupAnimation = new PopupAnimation(Game, PopupAnimationType.Cast, 0, evt.data.name, null, null, 0);
                                        popupAnimation.Initialize();
                                        sequence.actionPerformer.AddPopupAnimation(popupAnimation);
                                        break;
                                }
                                break;
                            case EventType.Attack:
                                // Attack events from sequences whose performer is not the current
                                // character still fall through and get marked processed, so they
                                // are consumed with no effect.
                                if (sequence.actionPerformer == c)
                                {
                                    switch (sequence.actionPerformer.action.Type)
                                    {
                                        case BattleActionType.Attack:
                                            switch (evt.data.target)
                                            {
                                                case EventTarget.ActionTargets:
                                                    foreach (Character t in actionTargets)
                                                    {
                                                        // The third flag passes whether this pass is the
                                                        // counterattack, because c equals counterAttacker
                                                        // only in that sub-phase.
                                                        Damage damage = t.AttackEffect(sequence.actionPerformer, sequence.actionPerformer.MapPositionPoint, c == counterAttacker, false);
                                                        // Hits are OR-ed across targets, so once one target
                                                        // is hit the flag stays true for the rest of the
                                                        // sequence. PlaySoundEffect reads this flag for its
                                                        // OnlyIfHit sounds.
                                                        sequence.lastAttackHit = sequence.lastAttackHit || (!damage.miss && !damage.dodged);
                                                        if (damage.miss || damage.dodged)
                                                        {
                                                            // The miss sound plays at once. The damage is still
                                                            // queued, so misses also reach the Damage case
                                                            // below, which reads the event's damage and
                                                            // character.
                                                            SoundEffect soundEffect = Game.Content.Load<SoundEffect>("Resources/Sounds/Miss");
                                                            soundEffect.Play();
                                                            sequence.AddEvent(new SequenceEvent(damage, t), 50f);
                                                        }
                                                        else
                                                        {
                                                            // Plain attacks shake the target only when some HP
                                                            // damage was dealt. A zero-HP hit does not shake.
                                                            if (damage.HpDamage > 0)
                                                            {
                                                                t.Shake();
                                                            }
                                                            // Each non-allied target that is hit gives the
                                                            // performer's party 4 battle points. Hitting allies
                                                            // earns none.
                                                            if (!AreAllies(sequence.actionPerformer, t))
                                                            {
                                                                sequence.actionPerformer.party.battlePoints += 4;
                                                            }
                                                            sequence.AddEvent(new SequenceEvent(damage, t), 50f);
                                                            // Experience per hit is the level gap, with a floor
                                                            // of 1. A level 5 attacker hitting level 8 stores 3.
                                                            // Hitting level 3 gives -2, which is raised to 1.
                                                            sequence.actionPerformer.storedExp += Math.Max(1, t.level - sequence.actionPerformer.level);
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                            break;
                                        case BattleActionType.Skill:
                                            SkillData skillData = ((Hartacon)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
                                            switch (evt.data.target)
                                            {
                                                case EventTarget.ActionTargets:
                                                    foreach (Character t in actionTargets)
                                                    {
                                                        // The target count is passed so that the skill
                                                        // effect can take into account how many characters
                                                        // share the skill.
                                                        Damage damage = t.SkillEffect(sequence.actionPerformer, skillData, actionTargets.Count, sequence.actionPerformer.MapPositionPoint, false);
                                                        sequence.lastAttackHit = sequence.lastAttackHit || (!damage.miss && !damage.dodged);
                                                        if (damage.miss || damage.dodged)
                                                        {
                                                            SoundEffect soundEffect = Game.Content.Load<SoundEffect>("Resources/Sounds/Miss");
                                                            soundEffect.Play();
                                                            sequence.AddEvent(new SequenceEvent(damage, t), 50f);
                                                        }
                                                        else
                                                        {
                                                            // For skills, the shake depends on the skill's
                                                            // attackF being positive rather than on the HP
                                                            // damage dealt, so skills with no attack factor
                                                            // never shake their targets.
                                                            if (skillData.attackF > 0)
                                                            {
                                                                t.Shake();
                                                            }
                                                            if (!AreAllies(sequence.actionPerformer, t))
                                                            {
                                                                sequence.actionPerformer.party.battlePoints += 4;
                                                            }
                                                            sequence.AddEvent(new SequenceEvent(damage, t), 50f);
                                                            sequence.actionPerformer.storedExp += Math.Max(1, t.level - sequence.actionPerformer.level);
                                                        }
                                                    }
                                                    break;
                                                case EventTarget.ActionPerformer:
                                                    // A self-targeted skill is evaluated with a target
                                                    // count of 1, and the performer acts as both the
                                                    // source and the receiver.
                                                    Damage damage2 = sequence.actionPerformer.SkillEffect(sequence.actionPerformer, skillData, 1, sequence.actionPerformer.MapPositionPoint, false);
                                                    sequence.lastAttackHit = sequence.lastAttackHit || (!damage2.miss && !damage2.dodged);
                                                    if (damage2.miss || damage2.dodged)
                                                    {
                                                        SoundEffect soundEffect = Game.Content.Load<SoundEffect>("Resources/Sounds/Miss");
                                                        soundEffect.Play();
                                                        sequence.AddEvent(new SequenceEvent(damage2, sequence.actionPerformer), 50f);
                                                    }
                                                    else
                                                    {
                                                        // A self-targeted skill that lands earns a flat 1
                                                        // experience and no battle points, unlike skills on
                                                        // other targets.
                                                        sequence.AddEvent(new SequenceEvent(damage2, sequence.actionPerformer), 50f);
                                                        sequence.actionPerformer.storedExp += 1;
                                                    }
                                                    break;
                                            }
                                            break;
                                    }
                                }
                                break;
                            case EventType.Drain:
                                // Drain events are not limited to the current character, and they
                                // do not check for misses or update lastAttackHit. Their damage
                                // events are queued 650 units later instead of 50.
                                switch (sequence.actionPerformer.action.Type)
                                {
                                    case BattleActionType.Skill:
                                        SkillData skillData = ((Hartacon)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
                                        switch (evt.data.target)
                                        {
                                            case EventTarget.ActionTargets:
                                                // The drain list is rebuilt for each Drain event, so
                                                // a later ApplyDrain event uses only the results of
                                                // the latest drain.
                                                drainDamages.Clear();
                                                foreach (Character t in actionTargets)
                                                {
                                                    Damage damage = t.SkillEffect(sequence.actionPerformer, skillData, actionTargets.Count, sequence.actionPerformer.MapPositionPoint, false);
                                                    sequence.AddEvent(new SequenceEvent(damage, t), 650f);
                                                    sequence.actionPerformer.storedExp += Math.Max(1, t.level - sequence.actionPerformer.level);
                                                    if (!AreAllies(sequence.actionPerformer, t))
                                                    {
                                                        sequence.actionPerformer.party.battlePoints += 4;
                                                    }
                                                    // One drain entry is stored per target, in target
                                                    // order. ApplyDrain on the performer later walks all
                                                    // of these entries.
                                                    drainDamages.Add(MakeDrainFromDamage(damage, t));
                                                }
                                                break;
                                            case EventTarget.ActionPerformer:
                                                // Self-drain leaves exactly one entry in the list,
                                                // built from the performer's own damage.
                                                drainDamages.Clear();
                                                Damage selfDamage = sequence.actionPerformer.SkillEffect(sequence.actionPerformer, skillData, 1, sequence.actionPerformer.MapPositionPoint, false);
                                                sequence.AddEvent(new SequenceEvent(selfDamage, sequence.actionPerformer), 650f);
                                                sequence.actionPerformer.storedExp += 1;
                                                drainDamages.Add(MakeDrainFromDamage(selfDamage, sequence.actionPerformer));
                                                break;
                                        }
                                        break;
                                }
                                break;
                            case EventType.Damage:
                                {
                                    int delay = 0;
                                    // The damage is determined first. The popups are built next,
                                    // and the damage is applied last.
                                    evt.character.DetermineDamage(evt.damage);
                                    foreach (PopupAnimation popupAnimation in MakeDamageAnimations(evt.damage, evt.character))
                                    {
                                        // Popups are staggered 500 units apart: the first at 0,
                                        // the second at 500, the third at 1000.
                                        popupAnimation.Delay(delay);
                                        delay += 500;
                                        evt.character.AddPopupAnimation(popupAnimation);
                                    }
                                    evt.character.ApplyDamage(evt.damage);
                                }
                                break;
                            case EventType.ApplyDrain:
                                switch (evt.data.target)
                                {
                                    case EventTarget.ActionPerformer:
                                        int m = 0;
                                        // The delay m keeps running across all drain entries. Two
                                        // entries with two popups each appear at 0, 500, 1000 and
                                        // 1500.
                                        foreach (Damage drainDamage in drainDamages)
                                        {
                                            foreach (PopupAnimation popupAnimation in MakeDamageAnimations(drainDamage, sequence.actionPerformer))
                                            {
                                                popupAnimation.Delay(m);
                                                m += 500;
                                                sequence.actionPerformer.AddPopupAnimation(popupAnimation);
                                            }
                                            // Drain damage is applied once per drain entry, however
                                            // many popups it makes.
                                            sequence.actionPerformer.ApplyDrainDamage(drainDamage);
                                        }
                                        break;
                                    case EventTarget.ActionTargets:
                                        // Only the first drain entry is used, and its HP and MP
                                        // amounts are split across all targets. For example, 90 HP
                                        // over 3 targets gives 30 each. These target popups are
                                        // not staggered.
                                        Damage drainDamage2 = drainDamages[0];
                                        if (actionTargets.Count > 0)
                                        {
                                            drainDamage2.HpDamage /= actionTargets.Count;
                                            drainDamage2.MpDamage /= actionTargets.Count;
                                            foreach (Character t in actionTargets)
                                            {
                                                foreach (PopupAnimation popupAnimation in MakeDamageAnimations(drainDamage2, t))
                                                {
                                                    t.AddPopupAnimation(popupAnimation);
                                                }
                                                t.ApplyDrainDamage(drainDamage2);
                                            }
                                        }
                                        break;
                                }
                                break;
                            case EventType.Pose:
                                switch (evt.data.target)
                                {
                                    case EventTarget.ActionPerformer:
                                        // Each pose is passed straight to StartPose. Only
                                        // CastAnimation also passes the event id. Pose values not
                                        // listed here are ignored.
                                        switch (evt.data.pose)
                                        {
                                            case EventPose.Walk:
                                                sequence.actionPerformer.StartPose(EventPose.Walk);
                                                break;
                                            case EventPose.Stand:
                                                sequence.actionPerformer.StartPose(EventPose.Stand);
                                                break;
                                            case EventPose.Cast:
                                                sequence.actionPerformer.StartPose(EventPose.Cast);
                                                break;
                                            case EventPose.CastAnimation:
                                                sequence.actionPerformer.StartPose(EventPose.CastAnimation, evt.data.id);
                                                break;
                                            case EventPose.Sprinkle:
                                                sequence.actionPerformer.StartPose(EventPose.Sprinkle);
                                                break;
                                            case EventPose.Dash:
                                                sequence.actionPerformer.StartPose(EventPose.Dash);
                                                break;
                                        }
                                        break;
                                }
                                break;
                            case EventType.PlaySoundEffect:
                                // The sound is skipped only when it is marked OnlyIfHit, nothing
                                // has hit yet, and the sequence belongs to the current character.
                                // Sounds from other performers' sequences always play.
                                if (evt.data.soundCondition != EventSoundCondition.OnlyIfHit || sequence.lastAttackHit || sequence.actionPerformer != c)
                                {
                                    // The sound asset is looked up by the event name under
                                    // Resources/Sounds.
                                    SoundEffect soundEffect = Game.Content.Load<SoundEffect>("Resources/Sounds/" + evt.data.name);
                                    soundEffect.Play();
                                }
                                break;
                            case EventType.Projectile:
                                switch (evt.data.target)
                                {
                                    case EventTarget.ActionTargets:
                                        foreach (Character t in actionTargets)
                                        {
                                            ProjectileData projectileData = ((Hartacon)Game).db.ProjectileData(evt.data.id);
                                            // The animation asset name pads the id to four digits,
                                            // so id 7 loads Projectile0007.
                                            Animation projectileAnimation = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Projectiles/Projectile" + projectileData.animationId.ToString("d4")));
                                            projectileAnimation.Initialize();
                                            // The projectile flies from the performer's tile to
                                            // the target's tile, and both ends are raised to their
                                            // terrain heights.
                                            Projectile projectile = new Projectile(Game, projectileAnimation, new Vector3(sequence.actionPerformer.MapPosition.X, sequence.actionPerformer.MapPosition.Y, (float)map.TerrainHeight(sequence.actionPerformer.MapPositionPoint)), new Vector3(t.MapPosition.X, t.MapPosition.Y, (float)map.TerrainHeight(t.MapPositionPoint)), projectileData.isArrow, projectileData.speed);
                                            projectile.Initialize();
                                            map.AddProjectile(projectile);
                                        }
                                        break;
                                    case EventTarget.SkillArea:
                                        SkillData skillData = ((Hartacon)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
                                        var positions = GetSkillAreaPositions(skillData, sequence.actionPerformer.MapPositionPoint, sequence.actionPerformer.action.Direction, new Point(sequence.actionPerformer.action.areaCenter.X - sequence.actionPerformer.MapPositionPoint.X, sequence.actionPerformer.action.areaCenter.Y - sequence.actionPerformer.MapPositionPoint.Y));
                                        // Area projectiles aim at the last position in the skill
                                        // area list, and one projectile is fired no matter how
                                        // large the area is.
                                        Point pt = positions[positions.Count - 1];
                                        ProjectileData projectileData2 = ((Hartacon)Game).db.ProjectileData(evt.data.id);
                                        Animation projectileAnimation2 = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Projectiles/Projectile" + projectileData2.animationId.ToString("d4")));
                                        projectileAnimation2.Initialize();
                                        Projectile projectile2 = new Projectile(Game, projectileAnimation2, new Vector3(sequence.actionPerformer.MapPosition.X, sequence.actionPerformer.MapPosition.Y, (float)map.TerrainHeight(sequence.actionPerformer.MapPositionPoint)), new Vector3(pt.X, pt.Y, (float)map.TerrainHeight(pt)), projectileData2.isArrow, projectileData2.speed);
                                        projectile2.Initialize();
                                        map.AddProjectile(projectile2);
                                        break;
                                }
                                break;
                            case EventType.CameraMode:
                                switch (evt.data.cameraMode)
                                {
                                    case EventCameraMode.FocusOnTarget:
                                        foreach (Character t in actionTargets)
                                        {
                                            // Each target is focused in turn, so the last target
                                            // in the list is the one focused last.
                                            map.PointOnCharacter(t);
                                        }
                                        break;
                                }
                                break;
                            case EventType.Movement:
                                switch (evt.data.target)
                                {
                                    case EventTarget.ActionTargets:
                                        foreach (Character t in actionTargets)
                                        {
                                            // The direction for targets is the event rotation
                                            // added to the active battler's orientation, not the
                                            // target's own. For example, rotation 1 with
                                            // orientation 3 gives 4 % 4 = 0.
                                            int rotation = ((int)evt.data.movement.rotation + activeBattler.orientation) % 4;
                                            if (evt.data.movement.turn)
                                            {
                                                t.Turn((Direction)rotation);
                                            }
                                            Vector2 increment = Vector2.Zero;
                                            // Only results 0 to 3 set a step. Any other value
                                            // leaves the increment at zero, so the character does
                                            // not move.
                                            switch (rotation)
                                            {
                                                case 0:
                                                    increment = new Vector2(-1, 0);
                                                    break;
                                                case 1:
                                                    increment = new Vector2(0, 1);
                                                    break;
                                                case 2:
                                                    increment = new Vector2(1, 0);
                                                    break;
                                                case 3:
                                                    increment = new Vector2(0, -1);
                                                    break;
                                            }
                                            // The unit step is scaled by the event length.
                                            // Rotation 2 with length 2 gives (2,0).
                                            increment *= evt.data.movement.length;
                                            Vector2 newPosition = t.MapPosition + increment;
                                            // If the destination tile is not available for this
                                            // character, the move is skipped, but the turn above
                                            // has still happened.
                                            if (map.IsPositionAvailable(Iso.ToPoint(newPosition), t))
                                            {
                                                if (evt.data.movement.duration == 0)
                                                {
                                                    // A zero duration is replaced by the character's
                                                    // default, and the value is stored on the event
                                                    // data.
                                                    evt.data.movement.duration = t.DefaultMovementDuration;
                                                }
                                                t.RawMove(increment, evt.data.movement.duration, evt.data.movement.jump);
                                            }
                                        }
                                        break;
                                    case EventTarget.ActionPerformer:
                                        {
                                            // The performer's direction is relative to its own
                                            // orientation, using the same four-way mapping as for
                                            // targets.
                                            int rotation = ((int)evt.data.movement.rotation + sequence.actionPerformer.orientation) % 4;
                                            if (evt.data.movement.turn)
                                            {
                                                sequence.actionPerformer.Turn((Direction)rotation);
                                            }
                                            Vector2 increment = Vector2.Zero;
                                            switch (rotation)
                                            {
                                                case 0:
                                                    increment = new Vector2(-1, 0);
                                                    break;
                                                case 1:
                                                    increment = new Vector2(0, 1);
                                                    break;
                                                case 2:
                                                    increment = new Vector2(1, 0);
                                                    break;
                                                case 3:
                                                    increment = new Vector2(0, -1);
                                                    break;
                                            }
                                            increment *= evt.data.movement.length;
                                            Vector2 newPosition = sequence.actionPerformer.MapPosition + increment;
                                            if (map.IsPositionAvailable(Iso.ToPoint(newPosition), sequence.actionPerformer))
                                            {
                                                if (evt.data.movement.duration == 0)
                                                {
                                                    evt.data.movement.duration = sequence.actionPerformer.DefaultMovementDuration;
                                                }
                                                sequence.actionPerformer.RawMove(increment, evt.data.movement.duration, evt.data.movement.jump);
                                            }
                                        }
                                        break;
                                }
                                break;
                            case EventType.Shake:
                                switch (evt.data.target)
                                {
                                    case EventTarget.ActionTargets:
                                        foreach (Character t in actionTargets)
                                        {
                                            t.Shake();
                                        }
                                        break;
                                }
                                break;
                            case EventType.Destructible:
                                {
                                    SkillData skillData = ((Hartacon)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
                                    var positions = GetSkillAreaPositions(skillData, sequence.actionPerformer.MapPositionPoint, sequence.actionPerformer.action.Direction, new Point(sequence.actionPerformer.action.areaCenter.X - sequence.actionPerformer.MapPositionPoint.X, sequence.actionPerformer.action.areaCenter.Y - sequence.actionPerformer.MapPositionPoint.Y));
                                    foreach (var pt in positions)
                                    {
                                        // Only empty tiles in the skill area receive a
                                        // destructible. Every one of them uses the same
                                        // destructible data and the same asset, padded to four
                                        // digits.
                                        if (map.IsPositionEmpty(pt))
                                        {
                                            DestructibleData destructibleData = ((Hartacon)Game).db.DestructibleData(evt.data.id);
                                            MapObject destructible = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/Destructibles/Destructible" + destructibleData.animationId.ToString("d4")), MapObjectType.Destructible, spriteBatch);
                                            destructible.Initialize();
                                            destructible.x = pt.X;
                                            destructible.y = pt.Y;
                                            destructible.height = map.TerrainHeight(new Point(destructible.x, destructible.y));
                                            map.AddDestructible(destructible);
                                            // Hit points come from the skill rather than from the
                                            // destructible data, and they are set after the object
                                            // is added to the map.
                                            destructible.hp = skillData.destructibleHp;
                                        }
                                    }
                                }
                                break;
                            case EventType.EquipWeapon:
                                // The equip work is done on the active battler, while the popup
                                // below is attached to this sequence's performer.
                                EquipWeapon(sequence.actionPerformer.action.weaponId, sequence.actionPerformer.action.weaponHealth);
                                PopupAnimation equip = new PopupAnimation(Game, PopupAnimationType.Equip, 0, "", sequence.actionPerformer, null, 0);
                                equip.Initialize();
                                sequence.actionPerformer.AddPopupAnimation(equip);
                                break;
                        }
                        // Marks the event so that later updates skip it, whichever case ran.
                        evt.processed = true;
                    }
                }
                // While any sequence or the map is still playing, waitCount is set back to 400,
                // which holds off the end-of-pass step below.
                if (sequence.IsPlaying || map.IsPlaying)
                {
                    waitCount = 400f;
                }
            }
            // The pass ends only when waitCount is exactly zero. First it clears targeting and
            // restores the supporters' facing, then it credits experience to the character that
            // acted.
            if (waitCount == 0)
            {
                ResetTargetedCharacters();
                ResetOrientation(supporters);
                StoreSupportAndKilledExperience(c);
                switch (subPhase)
                {
                    case SubPhase.ActionSequences:
                        // A counterattack comes only from the first target, and only when it
                        // agrees to counter the active battler's action from that battler's
                        // position. With no targets, the turn simply ends.
                        if (actionTargets.Count > 0 && actionTargets[0].ShouldCounterattack(activeBattler, activeBattler.MapPositionPoint, activeBattler.action.Type))
                        {
                            StartCounterattack();
                        }
                        else
                        {
                            StartPhase5_TurnEnd();
                        }
                        break;
                    case SubPhase.Counterattack:
                        // The counterattacker's facing is restored before the turn ends. This
                        // sub-phase never chains into another counterattack.
                        ResetOrientation(new List<Character> { counterAttacker });
                        StartPhase5_TurnEnd();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each supporter stores 1 experience, and the performer stores 1 per supporter. Each kill
        /// adds 5 plus any positive level gap, and 80 battle points. Two supporters and one level 7
        /// kill by a level 5 performer gives 2 + 5 + 2 = 9 experience and 80 points.
        /// </summary>
        void StoreSupportAndKilledExperience(Character actionPerformer)
        {
            foreach (Character supporter in supporters)
            {
                supporter.storedExp++;
            }
            actionPerformer.storedExp += supporters.Count;

            foreach (Character killedCharacter in killedCharacters)
            {
                actionPerformer.storedExp += 5 + Math.Max(0, killedCharacter.level - actionPerformer.level);
            }
            actionPerformer.party.battlePoints += killedCharacters.Count * 80;
        }

        /// <summary>
        /// Supporters are allies in the attacker's alliance, other than the attacker, that are
        /// alive, have a positive support multiplier, stand on a tile adjacent to the target, and
        /// pass the map's height and range checks from their own tile. Matches are added to
        /// supporters, which is not cleared here.
        /// </summary>
        void FindSupporters(Character attacker, Character target)
        {
            foreach (Alliance a in alliances)
            {
                if (a == attacker.party.alliance)
                {
                    foreach (Party p in a.parties)
                    {
                        foreach (Character c in p.characters)
                        {
                            if (c != attacker && c.IsAlive && c.SupportMultiplier > 0f && Array.IndexOf(Iso.AdjacentPositions(target.MapPositionPoint), c.MapPositionPoint) > -1 && map.AttackHeightCheckOk(c, c.MapPositionPoint, target.MapPositionPoint) && map.AttackRangeCheckOk(c, c.MapPositionPoint, target.MapPositionPoint))
                            {
                                supporters.Add(c);
                            }
                        }
                    }
                }
            }
        }

        // Equip a weapon
        void EquipWeapon(int weaponId, int weaponHealth)
        {
            // A weapon id of 0 means unequip. The current weapon is taken off the active battler.
            if (weaponId == 0)
            {
                Weapon unequippedWeapon = activeBattler.Weapon;
                activeBattler.Unequip(unequippedWeapon);
                // Only locally controlled parties have their inventories changed. Remote parties
                // equip and unequip without any inventory bookkeeping.
                if (Party.IsLocal(activeBattler.party.partyControl))
                {
                    activeBattler.party.inventory.Add(unequippedWeapon);
                }
            }
            else
            {
                // The weapon is rebuilt from its data and the health recorded in the action, so
                // its wear carries over.
                Weapon weapon = new Weapon(((Hartacon)Game).db.WeaponData(weaponId), Game);
                weapon.health = weaponHealth;
                if (Party.IsLocal(activeBattler.party.partyControl))
                {
                    // A matching item is removed from the local inventory before equipping, so the
                    // same weapon is not counted both in the bag and in the hand.
                    activeBattler.party.inventory.RemoveLike(weapon);
                }
                // Equipping into slot 0 returns whatever was there before. A non-null result goes
                // back to the local inventory.
                EquipmentItem unequippedWeapon = activeBattler.Equip(weapon, 0);
                if (Party.IsLocal(activeBattler.party.partyControl) && unequippedWeapon != null)
                {
                    activeBattler.party.inventory.Add(unequippedWeapon);
                }
            }
        }

        // Create supporting finger pointing animations and turn supporters in the direction of the attacked character
        void ShowSupportPopupAnimationsAndTurn()
        {
            // Each supporter's facing is saved before it turns toward the first target, so
            // ResetOrientation can put it back later. This needs at least one action target
            // whenever there are supporters.
            foreach (Character supporter in supporters)
            {
                PopupAnimation popupAnimation = new PopupAnimation(Game, PopupAnimationType.Support, 0, "", null, null, 0);
                popupAnimation.Initialize();
                supporter.AddPopupAnimation(popupAnimation);
                supporter.savedOrientation = supporter.orientation;
                supporter.Turn(Iso.GetDirection(supporter.MapPositionPoint, actionTargets[0].MapPositionPoint));
            }
        }

        /// <summary>
        /// Restores each character's savedOrientation. The result is only meaningful for characters
        /// whose orientation was saved earlier.
        /// </summary>
        void ResetOrientation(List<Character> characters)
        {
            foreach (Character c in characters)
            {
                c.orientation = c.savedOrientation;
            }
        }

        // Phase 5 (turn end)
        // ==================================================================================
        void StartPhase5_TurnEnd()
        {
            // Turn end starts in the Bury sub-phase, which UpdatePhase5_TurnEnd steps through.
            phase = Phase.Phase5_TurnEnd;
            subPhase = SubPhase.Bury;

            foreach (Alliance a in alliances)
            {
                foreach (Party p in a.parties)
                {
                    foreach (Character c in p.characters)
                    {
                        if (c.storedExp > 0)
                        {
                            // Experience is granted only in Adventure, Local and Online modes. In
                            // other modes the stored experience is thrown away.
                            if (battleOptions.battleType == GameMode.Adventure || battleOptions.battleType == GameMode.Local || battleOptions.battleType == GameMode.Online)
                            {
                                // The multiplied experience is cut down to an int. A multiplier of
                                // 1.5 on 7 stored gives 10.
                                int exp = (int)(c.ExpMultiplier * c.storedExp);
                                c.Exp += exp;
                                PopupAnimation gainExp = new PopupAnimation(Game, PopupAnimationType.Exp, exp, "", null, null, 0);
                                gainExp.Initialize();
                                c.AddPopupAnimation(gainExp);
                            }
                            // The stored experience is cleared in every mode, so it is never
                            // carried into the next turn.
                            c.storedExp = 0;
                        }
                    }
                }
            }
            // A battler that quit skips the action delay and all end-of-turn effects.
            if (activeBattler.action.Type != BattleActionType.Quit)
            {
                activeBattler.ApplyActionDelay();
                if (activeBattler.IsAlive)
                {
                    // These effects apply only to a battler still alive after the action. Slip
                    // damage reports MP recovery through its out value, which is then applied.
                    activeBattler.DoomDamage();
                    int mpRecovery = 0;
                    activeBattler.SlipDamage(out mpRecovery);
                    activeBattler.MpRecovery(mpRecovery);
                    activeBattler.SpontaneousStatesRemoval();
                }
            }
            // The counterattack allowance is reset to one for battlers with a positive
            // counterattack multiplier, and to zero for all others.
            activeBattler.counterattacks = activeBattler.CounterattackMultiplier > 0f ? 1 : 0;
            activeBattler.IsActiveBattler = false;
        }

        // Update Phase 5 : turn end
        void UpdatePhase5_TurnEnd()
        {
            // Nothing advances until every map animation has finished.
            if (!map.IsPlaying)
            {
                if (IsBattleEnd())
                {
                    // The switch below still runs after this call, on whatever subPhase
                    // StartPhase2_TurnBegin leaves behind.
                    StartPhase2_TurnBegin();
                }
                switch (subPhase)
                {
                    case SubPhase.Bury:
                        // Burying happens in one update and moving on happens in a later one, so
                        // turn end takes at least two updates with the map idle.
                        CheckBuriedCharacters();
                        subPhase = SubPhase.Wait;
                        break;
                    case SubPhase.Wait:
                        StartPhase2_TurnBegin();
                        break;
                }
            }
        }

        /// <summary>
        /// Every party whose player id matches is put into ghostParties, so a player who owns
        /// several parties adds all of them.
        /// </summary>
        public void PlayerLeftIndication(ulong playerId)
        {
            foreach (Alliance a in alliances)
            {
                foreach (Party p in a.parties)
                {
                    if (p.player.Id == playerId)
                    {
                        ghostParties.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Same matching as PlayerLeftIndication, run once for each player in the list.
        /// </summary>
        public void PlayersLeftIndication(List<Player> players)
        {
            foreach (Player pl in players)
            {
                foreach (Alliance a in alliances)
                {
                    foreach (Party p in a.parties)
                    {
                        if (p.player.Id == pl.Id)
                        {
                            ghostParties.Add(p);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag is read at the start of UpdatePhaseResults, where it takes priority over the
        /// results screen.
        /// </summary>
        public void RoomClosedIndication()
        {
            roomClosed = true;
        }

        public void SessionClosedIndication()
        {
            sessionClosed = true;
        }

        /// <summary>
        /// Settings and command waiting are closed first. The received action is stored on the
        /// active battler before StartPhase4_Action runs.
        /// </summary>
        public void BattleCommandIndication(BattleAction action)
        {
            EndPhaseSettings();
            EndCommandWaiting();
            activeBattler.action = action;
            EndPhaseThree();
            StartPhase4_Action();
        }

        /// <summary>
        /// Moves on to the action phase using the action the active battler already holds. Unlike
        /// BattleCommandIndication, it does not assign an action.
        /// </summary>
        public void BattleCommandAckIndication()
        {
            EndPhaseThree();
            StartPhase4_Action();
        }

        // Phase 7: results & prizes
        // ===================================================================
        void StartPhase7_Results()
        {
            phase = Phase.Phase7_Results;
            subPhase = SubPhase.ResultsAnimation;
            battleStatusWindow.Hide();
            turnsWindow.Hide();
            // The active battler is cleared, so results code must not depend on it.
            activeBattler = null;
            map.cameraMode = CameraMode.Free;
            map.camera.speed = CameraSpeed.Slow;
            map.camera.Pan();
            map.AddAnimation(battleOverAnimation);
            Overlay(BattleOverlayZ);
            ClearCommandHelp();
            // A failure to start the results song is caught and ignored, so the results screen
            // continues without music.
            try
            {
                MediaPlayer.Play(((Hartacon)Game).db.resultsSong);
            }
            catch
            {
            }
            musicType = MusicType.Menu;
            soundEffectInstance.Stop();
            // Only the host of an online battle sends the alliances and results to its setup
            // scene.
            if (Utils.IsOnline(battleOptions.battleType) && isHost)
            {
                ((SceneBattleSetupHost)parent).SendBattleResults(alliances, results);
            }
        }

        // Update Phase 7: results & prizes
        void UpdatePhaseResults(GameTime gameTime)
        {
            if (roomClosed)
            {
                StartPhaseRoomClosed();
                return;
            }
            switch (subPhase)
            {
                case SubPhase.ResultsAnimation:
                    // The prizes are shown once the map has nothing playing, which includes the
                    // battle-over animation added at the start of this phase.
                    if (!map.IsPlaying)
                    {
                        StartResultsPrizes();
                    }
                    break;
                case SubPhase.ResultsPrizes:
                    if (Input.Trigger(Command.A) || Click(Command.A))
                    {
                        // Confirming ends the battle, reports the campaign result to the parent,
                        // and leaves the scene, in that order.
                        BattleEnd();
                        parent.BattleEnd(singlePlayerCampaignSuccess, false);
                        Exit();
                    }
                    break;
            }
        }

        void StartResultsPrizes()
        {
            subPhase = SubPhase.ResultsPrizes;
            resultsWindow = new WindowResults(Game, alliances, battleOptions);
            resultsWindow.Initialize();
            // The high Z places the results window above the other battle windows.
            resultsWindow.Z = 226000;
            resultsWindow.Center();
            resultsWindow.Show();
            Windows.Add(resultsWindow);
            foreach (Alliance a in alliances)
            {
                foreach (Party p in a.parties)
                {
                    // Negative battle points are raised to zero for every party, local or not.
                    if (p.battlePoints < 0)
                    {
                        p.battlePoints = 0;
                    }
                    if (Party.IsLocalPlayer(p.partyControl))
                    {
                        // Only local player parties receive prizes and gold. A defeated alliance
                        // gets the losers' lists and everyone else gets the winners' lists.
                        List<Prize> prizes = p.alliance.IsDefeated() ? battleOptions.losersPrizes : battleOptions.winnerPrizes;
                        foreach (Prize prize in prizes)
                        {
                            // Any prize that is not a weapon is built as a protection item.
                            if (prize.equipmentType == EquipmentType.Weapon)
                            {
                                Weapon weapon = new Weapon(((Hartacon)Game).db.WeaponData(prize.equipmentId), Game);
                                p.inventory.Add(weapon);
                            }
                            else
                            {
                                Protection armour = new Protection(((Hartacon)Game).db.ProtectionData(prize.equipmentId), Game);
                                p.inventory.Add(armour);
                            }
                        }
                        int gold = p.alliance.IsDefeated() ? battleOptions.losersGold : battleOptions.winnersGold;
                        p.gold += gold;
                    }
                }
            }
            ClearCommandHelp();
            // The only command left is Continue on A, which UpdatePhaseResults waits for.
            CommandHelpListAdd(new CommandHelp(a, "Continue", Command.A));
        }

        // Resume Phase 7: results & prizes
        void ResumePhase7_Results()
        {
            // Only the phase is restored. The sub-phase keeps whatever value it already had.
            phase = Phase.Phase7_Results;
        }

        // Phase 8: settings
        // ==============================================================================
        void StartPhaseSettings()
        {
            // The current phase and sub-phase are saved so that leaving settings can return to
            // them.
            previousPhase = phase;
            previousSubPhase = subPhase;
            phase = Phase.Phase8_Settings;
            subPhase = SubPhase.SettingsCommandSelection;
            // All selectable windows stop taking input while settings are open.
            foreach (Window w in Windows)
            {
                if (w is WindowSelectable)
                {
                    ((WindowSelectable)w).DisabledInput = true;
                }
            }
            characterCommandSelector.DisabledInput = true;
            // The settings window is enabled after the loop, so it is not left disabled even if
            // the loop reached it.
            settingsCommandWindow.Show();
            settingsCommandWindow.Active = true;
            settingsCommandWindow.DisabledInput = false;
            // The current command help is saved before being reset, so it can be restored later.
            SaveCommandHelp();
            ResetCommandHelp();
            HelpOverlay(SettingsOverlayZ);
        }

        // Update Phase 8: settings
        void UpdatePhaseSettings(GameTime gameTime)
        {
            // Sub-phases not listed here do nothing in this phase.
            switch (subPhase)
            {
                case SubPhase.SettingsCommandSelection:
                    UpdateSubPhaseSettingsCommandSelection();
                    break;
                case SubPhase.Options:
                    UpdateSubPhaseOptions();
                    break;
                case SubPhase.SettingsConfirm:
                    UpdateSubPhaseSettingsConfirm();
                    break;
                case SubPhase.Help:
                    UpdateSubPhaseHelp();
                    break;
                default:
                    break;
            }
        }
    }
}

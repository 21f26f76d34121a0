/*
 * Models one party member as a drawable game component that holds both lasting data and per-battle
 * state. The lasting data is class, level, stat growth, equipment, learned skills, elemental
 * affinities and UP; the battle state is HP/MP in battleStatus, action timing, movement and
 * animations. Derived stats are recomputed on every read from class base, growth, equipment
 * bonuses and active-state percentage factors, so nothing is cached. Battle code calls BattleInit,
 * then per turn TurnInit, a SetAction method and ApplyActionDelay, while SkillEffect and
 * AttackEffect build a Damage that battleStatus determines and applies. HP, MP and equipment wear
 * are queued as pending amounts and drained gradually in Update, which also interpolates movement,
 * picks the pose and places every attached animation before Draw.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Equipment slots must keep the weapon at index 0 and shield, armor and helmet at 1, 2 and 3,
    /// because the Weapon, Shield, Armor and Helmet properties index the slot list directly; both
    /// constructors build that list in the order of the class data's defaultEquipment.
    /// </summary>
    public class Character : DrawableGameComponent
    {
        /// <summary>
        /// Milliseconds given to a one-tile step when Walk finds a height difference above 1,
        /// replacing DefaultMovementDuration for that step.
        /// </summary>
        private const int defaultJumpDuration = 600;

        //Character data
        public Party party;
        public bool selectedForBattle;
        public int id;
        public string name;
        public CharacterClass characterClass;
        public int rank;
        public int level;
        public int exp;
        /// <summary>
        /// Unspent UP: raised by UpIncrement on each level (capped at 999) and lowered by
        /// ApplyDevelopment and LearnSkill.
        /// </summary>
        public int up;
        private Texture2D face;

        //Development
        public float maxHpPlus;
        /// <summary>
        /// These growth fields, like maxHpPlus above, sit on top of the class base and are floats
        /// so the small multiplicative per-level gains accumulate; each stat property truncates
        /// base plus growth to int before adding equipment.
        /// </summary>
        public float maxMpPlus;
        public float strengthPlus;
        public float intelligencePlus;
        public float resistPlus;
        public float accuracyPlus;
        public float dexterityPlus;
        public float speedPlus;
        public float vitalityPlus;
        /// <summary>
        /// Learned affinity entries built by LearnSkill; ElementalAffinity adds each entry's
        /// affinity minus 100 to the class value, so 100 is neutral.
        /// </summary>
        public List<ElementalAffinity> elementalAffinities;

        //Rank bonuses
        public float maxHpRankBonus;
        /// <summary>
        /// Rank bonuses are rolled once in the generating constructor; within this class they are
        /// read only to seed the growth fields, which is why growth already includes them.
        /// </summary>
        public float maxMpRankBonus;
        public float strengthRankBonus;
        public float intelligenceRankBonus;
        public float resistRankBonus;
        public float accuracyRankBonus;
        public float dexterityRankBonus;
        public float speedRankBonus;
        public float vitalityRankBonus;

        //Equipment
        public List<EquipmentSlot> equipmentSlots;
        /// <summary>
        /// Scratch list that every read of Protections clears and refills, so the same instance is
        /// handed out each time.
        /// </summary>
        private List<Protection> protections;

        //Skills
        private List<int> skillIds;

        //Position
        public GameMap map;
        /// <summary>
        /// Logical tile position, committed only when a step finishes; realPosition is the
        /// interpolated position used for drawing.
        /// </summary>
        private Vector2 mapPosition;
        public Vector2 realPosition;
        /// <summary>
        /// Holds a Direction cast to int; (orientation + 2) % 4 is taken as the opposite facing,
        /// and camera rotation is added modulo 4 for drawing.
        /// </summary>
        public int orientation;
        public int savedOrientation;
        private int screenX;
        private int screenY;
        private int screenZ;
        /// <summary>
        /// Horizontal offset applied to the pose only, recomputed every frame by UpdateShaking.
        /// </summary>
        private int shakeOffset;

        //delays
        private float shakeRemainingTimeMs;

        //Battle Action
        private int movementDurationMs;
        /// <summary>
        /// Time into the current step, capped at movementDurationMs; the ratio of the two drives
        /// interpolation in UpdatePositionAndMovementStatus.
        /// </summary>
        private float movementElapsedTimeMs;
        private MovementStatus movementStatus;
        /// <summary>
        /// Offset of the step in progress (a unit vector for Walk, any vector for RawMove);
        /// Vector2.Zero when standing.
        /// </summary>
        public Vector2 movement;
        /// <summary>
        /// Tiles still to visit; path[0] is the next target and UpdatePathMovement removes it once
        /// reached.
        /// </summary>
        private List<Vector2> path;
        private bool jumping;
        /// <summary>
        /// Arc scale of the current jump; jumpHeight is the vertical offset produced from it each
        /// frame, heightDiff is destination tile height minus current tile height, and stepHeight
        /// is the offset a walking step uses after its halfway point.
        /// </summary>
        private float jump;
        private float jumpHeight;
        private float heightDiff;
        private float stepHeight;

        //Animations
        public Animation characterPose;
        public Animation tombStone;
        public Animation shadow;
        public DefensiveStanceIndicator defensiveStanceIndicator;
        public Animation activeIndicatorBack;
        public Animation activeIndicatorFront;
        public ArrowIndicatorPopupAnimation arrowIndicator;
        public Animation thinkingAnimation;
        public bool thinking;
        public Animation talkingAnimation;
        public bool talking;
        public LifeIndicator lifeIndicator;
        /// <summary>
        /// Index of the one active state whose icon Draw shows; CycleShownState advances it and
        /// Draw takes it modulo the current count.
        /// </summary>
        public int shownState;
        List<Animation> animations;
        List<PopupAnimation> popupAnimations;

        //Battle
        public BattleStatus battleStatus;
        /// <summary>
        /// Set by BattleInit and cleared by BattleEnd; while false, equipment changes top HP and MP
        /// up and the battle-only indicators are not positioned.
        /// </summary>
        private bool inBattle;
        /// <summary>
        /// Countdown text drawn on the tombstone; it is reset to burialTimeoutMax at death and
        /// stays hidden while it still equals that maximum.
        /// </summary>
        public int burialTimeout;
        public int burialTimeoutMax;
        public bool buried;
        /// <summary>
        /// Scheduling value: BattleInit seeds it randomly from Speed, ApplyActionDelay adds to it,
        /// and SortByNextActionTime orders characters by it ascending.
        /// </summary>
        public float nextActionTime;
        public BattleAction action;
        /// <summary>
        /// Generator supplied by BattleInit; hit, evade and variance rolls and the battleStatus
        /// damage calls rely on BattleInit having run.
        /// </summary>
        private HTRandom rng;
        /// <summary>
        /// Milliseconds below one damageTic carried from frame to frame by UpdateDamage.
        /// </summary>
        private float damageElapsedTime = 0;
        /// <summary>
        /// Length in milliseconds of one step of draining pending HP, MP and equipment wear.
        /// </summary>
        private int damageTic = 40;
        public bool targeted;
        private bool isActiveBattler;
        public int storedExp;
        public int lastSkillsPage;
        /// <summary>
        /// Counterattacks still available; BattleInit sets it to 1 when some learned skill has a
        /// positive counterattack multiplier, otherwise 0, and ShouldCounterattack requires it
        /// above zero.
        /// </summary>
        public int counterattacks;
        /// <summary>
        /// Movement count that ApplyActionDelay charges at 20000 / Speed each.
        /// </summary>
        public int distanceCovered;

        /// <summary>
        /// Scratch list rebuilt from equipment on every AutoStatesIds call.
        /// </summary>
        List<int> autoStatesIds;

        /// <summary>
        /// Shared SpriteBatch fetched from the game services in Initialize; Draw and InitFlash need
        /// Initialize to have run.
        /// </summary>
        private SpriteBatch spriteBatch;

        #region Static methods

        /// <summary>
        /// Comparison for List.Sort ordering by ascending nextActionTime; equal values return 0,
        /// leaving their relative order to the sort.
        /// </summary>
        public static int SortByNextActionTime(Character a, Character b)
        {
            if (a.nextActionTime < b.nextActionTime)
                return -1;
            if (a.nextActionTime > b.nextActionTime)
                return 1;
            return 0;
        }

        /// <summary>
        /// Same ascending three-way comparison, on level.
        /// </summary>
        public static int SortByLevel(Character a, Character b)
        {
            if (a.level < b.level)
                return -1;
            if (a.level > b.level)
                return 1;
            return 0;
        }

        /// <summary>
        /// Same ascending comparison, on the class id.
        /// </summary>
        public static int SortByClass(Character a, Character b)
        {
            if (a.characterClass.id < b.characterClass.id)
                return -1;
            if (a.characterClass.id > b.characterClass.id)
                return 1;
            return 0;
        }

        /// <summary>
        /// Same ascending comparison, on rank.
        /// </summary>
        public static int SortByRank(Character a, Character b)
        {
            if (a.rank < b.rank)
                return -1;
            if (a.rank > b.rank)
                return 1;
            return 0;

        }

        #endregion

        #region Properties: Character general data

        public int HP
        {
            get { return battleStatus.hp; }
        }

        public int MP
        {
            get { return battleStatus.mp; }
        }

        public int UP
        {
            get { return up; }
        }

        /// <summary>
        /// Dead and alive are tested as hp == 0 and hp &gt; 0; UpdateDamage keeps hp within
        /// 0..MaxHP, so the two are complementary there.
        /// </summary>
        public bool IsDead
        {
            get
            {
                return HP == 0;
            }
        }

        public bool IsAlive
        {
            get
            {
                return HP > 0;
            }
        }

        /// <summary>
        /// Surrender is decided by the party, so every member of one party reports the same value.
        /// </summary>
        public bool Surrendered
        {
            get 
            {
                return party.HasSurrendered();
            }
        }

        /// <summary>
        /// Setting experience levels up in steps of 30: while the value exceeds 30, InBattleLevelUp
        /// runs and 30 is removed, so setting 65 gives two level-ups and leaves 5, while exactly 30
        /// gives none.
        /// </summary>
        public int Exp
        {
            get
            {
                return exp;
            }
            set
            {
                exp = value;
                while (exp > 30)
                {
                    InBattleLevelUp();
                    exp -= 30;
                }
            }
        }

        /// <summary>
        /// Computed on each read as class base plus growth, plus every equipped item's bonus, then
        /// each active state's maxHpF percent applied in turn with truncation after each, finally
        /// clamped to 0..9999. Base 120, growth 10.6 and a +20 item give 150; one state at 80 makes
        /// it 120.
        /// </summary>
        public int MaxHP
        {
            get
            {
                int result = (int)(characterClass.maxHp + maxHpPlus);

                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.MaxHpPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).maxHpF / 100f);

                return Math.Max(0, Math.Min(result, 9999));
            }
        }

        /// <summary>
        /// Same pipeline as MaxHP with the item MP bonus and maxMpF, clamped to 0..999.
        /// </summary>
        public int MaxMP
        {
            get
            {
                int result = (int)(characterClass.maxMp + maxMpPlus);

                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.MaxMpPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).maxMpF / 100f);

                return Math.Max(0, Math.Min(result, 999));
            }
        }

        /// <summary>
        /// Strength and the following Intelligence, Accuracy, Dexterity, Vitality and Resist all
        /// use the MaxHP pipeline with their own item bonus and state factor, clamped to 0..999.
        /// </summary>
        public int Strength
        {
            get
            {
                int result = (int)(characterClass.strength + strengthPlus);
                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.StrenghtPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).strengthF / 100f);

                return Math.Max(0, Math.Min(result, 999));
            }
        }

        public int Intelligence
        {
            get
            {
                int result = (int)(characterClass.intelligence + intelligencePlus);
                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.IntelligencePlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).intelligenceF / 100f);

                return Math.Max(0, Math.Min(result, 999));
            }
        }

        public int Accuracy
        {
            get
            {
                int result = (int)(characterClass.accuracy + accuracyPlus);
                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.AccuracyPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).accuracyF / 100f);

                return Math.Max(0, Math.Min(result, 999));
            }
        }

        public int Dexterity
        {
            get
            {
                int result = (int)(characterClass.dexterity + dexterityPlus);
                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.DexterityPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).dexterityF / 100f);

                return Math.Max(0, Math.Min(result, 999));
            }
        }

        public int Vitality
        {
            get
            {
                int result = (int)(characterClass.vitality + vitalityPlus);
                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.VitalityPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).vitalityF / 100f);

                return Math.Max(0, Math.Min(result, 999));
            }
        }

        public int Resist
        {
            get
            {
                int result = (int)(characterClass.resist + resistPlus);
                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.ResistPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).resistF / 100f);

                return Math.Max(0, Math.Min(result, 999));
            }
        }

        /// <summary>
        /// Unlike the other stats, Speed is clamped to at least 1, which keeps the divisions by
        /// Speed in BattleInit and ApplyActionDelay away from zero.
        /// </summary>
        public int Speed
        {
            get
            {
                int result = (int)(characterClass.speed + speedPlus);
                foreach (EquipmentSlot es in equipmentSlots)
                    if (es.equippedObject != null)
                        result += es.equippedObject.SpeedPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).speedF / 100f);

                return Math.Max(1, Math.Min(result, 999));
            }
        }

        /// <summary>
        /// Weapon-dependent blend of stats, truncated and then added to the weapon's attack: a
        /// one-handed sword with Strength 40, Dexterity 20 and Attack 12 gives 30 + 5 + 12 = 47.
        /// Bare, and any category not listed, contributes only Weapon.Attack.
        /// </summary>
        public int Power
        {
            get
            {
                float result = 0;

                switch (Weapon.Category)
                {
                    case WeaponCategory.OneHandedSword: result = 0.75f * Strength + 0.25f * Dexterity; break;
                    case WeaponCategory.TwoHandedSword: result = 0.50f * Strength + 0.50f * Dexterity; break;
                    case WeaponCategory.Axe: result = 0.75f * Strength + 0.25f * Dexterity; break;
                    case WeaponCategory.Knife: result = 0.25f * Strength + 0.75f * Dexterity; break;
                    case WeaponCategory.Gun: result = 0.75f * Accuracy + 0.25f * Strength; break;
                    case WeaponCategory.Polearm: result = 0.50f * Strength + 0.50f * Dexterity; break;
                    case WeaponCategory.Saxhorn: result = 0.25f * Strength + 0.50f * Dexterity + 0.25f * Accuracy; break;
                    case WeaponCategory.Bare: break;
                }

                return (int)result + Weapon.Attack;
            }
        }

        /// <summary>
        /// Slot 0 holds the weapon; an empty slot yields a new Weapon built from weapon data 0 on
        /// every read, so changes made to that fallback object are not kept between reads.
        /// </summary>
        public Weapon Weapon
        {
            get
            {
                if (equipmentSlots[0].equippedObject != null)
                    return (Weapon)equipmentSlots[0].equippedObject;
                else
                    return new Weapon(((Hartacon)Game).db.WeaponData(0), Game);
            }
        }

        /// <summary>
        /// Shield, Armor and Helmet read fixed slots 1, 2 and 3 and return null when empty, so
        /// callers test for null before using them, as SkillEffect does before setting crush
        /// damage.
        /// </summary>
        public Protection Shield
        {
            get
            {
                if (equipmentSlots[1].equippedObject != null)
                    return (Protection)equipmentSlots[1].equippedObject;
                else
                    return null;
            }
        }

        public Protection Armor
        {
            get
            {
                if (equipmentSlots[2].equippedObject != null)
                    return (Protection)equipmentSlots[2].equippedObject;
                else
                    return null;
            }
        }

        public Protection Helmet
        {
            get
            {
                if (equipmentSlots[3].equippedObject != null)
                    return (Protection)equipmentSlots[3].equippedObject;
                else
                    return null;
            }
        }

        /// <summary>
        /// Collects every equipped Protection from all slots into the shared protections list. Each
        /// read clears and refills that same list, so a caller still iterating a previous result
        /// sees it change if Protections is read again.
        /// </summary>
        public List<Protection> Protections
        {
            get
            {
                protections.Clear();
                foreach (EquipmentSlot equipmentSlot in equipmentSlots)
                    if (equipmentSlot.equippedObject != null && equipmentSlot.equippedObject is Protection)
                        protections.Add((Protection)equipmentSlot.equippedObject);
                return protections;
            }
        }

        public int Attack
        {
            get
            {
                return Weapon.Attack;
            }
        }

        /// <summary>
        /// PDef, MDef and Evasion sum the matching value over Protections only and return 0 with
        /// nothing equipped; state factors do not touch them.
        /// </summary>
        public int PDef
        {
            get
            {
                int result = 0;
                foreach (Protection p in Protections)
                    result += p.PDef;

                return result;
            }
        }

        public int MDef
        {
            get
            {
                int result = 0;
                foreach (Protection p in Protections)
                    result += p.MDef;

                return result;
            }
        }

        public int Evasion
        {
            get
            {
                int result = 0;
                foreach (Protection p in Protections)
                    result += p.Eva;

                return result;
            }
        }

        /// <summary>
        /// Bonuses combine additively around 1: each protection and the weapon add their expBonus
        /// minus 1, so two items at 1.1 and a weapon at 1.0 give 1.2.
        /// </summary>
        public float ExpMultiplier
        {
            get
            {
                float result = 1;
                foreach (Protection p in Protections)
                    result += ((Hartacon)Game).db.ProtectionData(p.id).expBonus - 1f;

                result += ((Hartacon)Game).db.WeaponData(Weapon.id).expBonus - 1f;
                return result;
            }
        }

        /// <summary>
        /// Same additive scheme with upBonus; UpIncrement multiplies level-up UP by it.
        /// </summary>
        public float UpMultiplier
        {
            get
            {
                float result = 1;
                foreach (Protection p in Protections)
                    result += ((Hartacon)Game).db.ProtectionData(p.id).upBonus - 1f;

                result += ((Hartacon)Game).db.WeaponData(Weapon.id).upBonus - 1f;
                return result;
            }
        }

        /// <summary>
        /// Counterattack, support and MP-recovery multipliers take the largest value among all
        /// learned skills rather than a sum, and stay 0 for a character without such a skill;
        /// callers treat 0 as lacking the ability.
        /// </summary>
        public float CounterattackMultiplier
        {
            get
            {
                float result = 0;
                foreach (int skillId in skillIds)
                    result = Math.Max(result, ((Hartacon)Game).db.SkillData(skillId).counterattackMultiplier);
                return result;
            }
        }

        public float SupportMultiplier
        {
            get
            {
                float result = 0;
                foreach (int skillId in skillIds)
                    result = Math.Max(result, ((Hartacon)Game).db.SkillData(skillId).supportMultiplier);
                return result;
            }
        }

        public float MpRecoveryMultiplier
        {
            get
            {
                float result = 0;
                foreach (int skillId in skillIds)
                    result = Math.Max(result, ((Hartacon)Game).db.SkillData(skillId).mpRecoveryMultiplier);
                return result;
            }
        }

        /// <summary>
        /// Weapon hit rate scaled by each active state's hitRateF percent; unlike the stats it is
        /// not clamped.
        /// </summary>
        public int HitRate
        {
            get
            {
                int result = Weapon.HitRate;

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).hitRateF / 100f);

                return result;
            }
        }

        public bool HasJumpAttack
        {
            get
            {
                return Weapon.JumpAttack;
            }
        }

        public int MaxAttackHeight
        {
            get
            {
                return Weapon.MaxAttackHeight;
            }
        }

        public int MinAttackHeight
        {
            get
            {
                return Weapon.MinAttackHeight;
            }
        }

        /// <summary>
        /// Class walk range plus protection bonuses, scaled by each state's walkRangeF and floored
        /// at 0; a result of 0 makes CanUseSkill refuse skills whose sequence moves the target.
        /// </summary>
        public int WalkRange
        {
            get 
            {
                int result = characterClass.walkRange;

                foreach (Protection p in Protections)
                    result += p.WalkRangePlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).walkRangeF / 100f);

                return Math.Max(0, result); 
            }
        }

        /// <summary>
        /// Same pattern as WalkRange using the class jump value, protection jump bonuses and
        /// jumpRangeF.
        /// </summary>
        public int Jump
        {
            get
            {
                int result = characterClass.jump;

                foreach (Protection p in Protections)
                    result += p.JumpPlus();

                foreach (State s in battleStatus.GetActiveStates())
                    result = (int)(result * ((Hartacon)Game).db.StateData(s.id).jumpRangeF / 100f);

                return Math.Max(0, result);
            }
        }

        public Texture2D Face
        {
            get { return face; }
        }

        /// <summary>
        /// Setting it teleports: realPosition snaps to the same spot, so any interpolated drawing
        /// offset is dropped.
        /// </summary>
        public Vector2 MapPosition
        {
            get
            {
                return mapPosition;
            }
            set
            {
                mapPosition = value;
                realPosition = mapPosition;
            }
        }

        public Point MapPositionPoint
        {
            get
            {
                return Iso.ToPoint(mapPosition);
            }
        }


        /// <summary>
        /// The arrow is managed only for parties that Party.IsLocalPlayer accepts: becoming active
        /// creates one that stays suspended for 2000 ms, and losing the role removes it.
        /// </summary>
        public bool IsActiveBattler
        {
            get
            { return isActiveBattler; }
            set
            {
                isActiveBattler = value;
                if (Party.IsLocalPlayer(party.partyControl))
                {
                    if (value)
                        ShowArrow(2000);
                    else
                        HideArrow();
                }
            }
        }

        /// <summary>
        /// Value from rank, level and resale of gear: 200 * (1 + 0.125 * rank) * (0.5 + 0.5 *
        /// level)^1.5, truncated, plus SELL_RATE times each price. Level 1 at rank 0 gives 200;
        /// rank 2 at level 3 gives 200 * 1.25 * 2^1.5, about 707, before equipment.
        /// </summary>
        public int Cost
        {
            get
            {
                int result;

                result = (int)(200 * (1 + 0.125 * rank) * Math.Pow((0.5 + 0.5 * level), 1.5));

                result += (int)(GameValues.SELL_RATE * Weapon.Price());

                foreach (Protection protection in protections)
                    result += (int)(GameValues.SELL_RATE * protection.Price());

                return result;
            }
        }

        /// <summary>
        /// Returns the character movemement delay in milliseconds due to game movement preferences
        /// </summary>
        public int DefaultMovementDuration
        {
            // Each MovementSpeed step shortens a step by 50 ms: 0 gives 350 ms and 2 gives 250 ms.
            get
            {
                return 350 - 50 * ((Hartacon)Game).gameOptions.MovementSpeed;
            }
        }

        #endregion

        /// <summary>
        /// Builds a new character of the given class and level: a random name by gender, rank
        /// bonuses, level-1 skills and default equipment. It then grows the character to the target
        /// level, optionally rolls extra gear and skills, and ends with a full-HP, full-MP battle
        /// status.
        /// </summary>
        public Character(Game game, int id, CharacterClassData data, int level, int rank, bool extras, HTRandom rng)
            : base(game)
        {
            this.id = id;
            this.rank = rank;

            characterClass = new CharacterClass(game, data);
            protections = new List<Protection>();
            autoStatesIds = new List<int>();
            animations = new List<Animation>();
            popupAnimations = new List<PopupAnimation>();
            equipmentSlots = new List<EquipmentSlot>();
            skillIds = new List<int>();
            elementalAffinities = new List<ElementalAffinity>();

            if (data.gender == Gender.Male)
                name = ((Hartacon)Game).db.maleNames[rng.Next(((Hartacon)Game).db.maleNames.Count)];
            else
                name = ((Hartacon)Game).db.femaleNames[rng.Next(((Hartacon)Game).db.femaleNames.Count)];

            // Set rank bonus
            maxHpRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.maxHp;
            // Each stat's bonus is an independent rng.Next(1 + rank) draw times a tenth of the
            // class base; a draw of 2 on base strength 30 gives 6.
            maxMpRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.maxMp;
            strengthRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.strength;
            intelligenceRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.intelligence;
            accuracyRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.accuracy;
            dexterityRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.dexterity;
            vitalityRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.vitality;
            resistRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.resist;
            speedRankBonus = rng.Next(1 + rank) * 0.1f * characterClass.speed;

            // Initialize stat bonuses with rank bonus so that stat growth is carried over when leveling up
            maxHpPlus = maxHpRankBonus;
            maxMpPlus = maxMpRankBonus;
            strengthPlus = strengthRankBonus;
            intelligencePlus = intelligenceRankBonus;
            accuracyPlus = accuracyRankBonus;
            dexterityPlus = dexterityRankBonus;
            vitalityPlus = vitalityRankBonus;
            resistPlus = resistRankBonus;
            speedPlus = speedRankBonus;

            // Starting UP, to which SetLevel adds UpIncrement for every level gained.
            up = 10;

            this.level = 1; // start with base level to involve all learning ups in the process in the SetLevel method

            // Only level-1 entries are learned here; SetLevel learns the later ones level by
            // level.
            foreach (Learning l in data.defaultSkills)
                if (l.level == 1)
                    skillIds.Add(l.skillId);

            // Equipment must exist before SetLevel because UpIncrement reads UpMultiplier, which
            // walks Protections and reads Weapon from slot 0.
            GetDefaultEquipment(data);

            SetLevel(level);

            // Extra gear is chosen for the final level, and LearnExtraSkills then spends the UP
            // that SetLevel accumulated.
            if (extras)
            {
                GetExtraEquipment(rng);
                LearnExtraSkills(rng);
            }

            // The battle status must exist before MaxHP and MaxMP are read, since they apply
            // active states, and before the auto states are added to it.
            battleStatus = new BattleStatus(game);
            // Auto states come from the gear just chosen and must be active before MaxHP and MaxMP
            // are read, so their factors count toward the starting values.
            AddAllAutoStates();
            battleStatus.hp = MaxHP;
            battleStatus.mp = MaxMP;

            selectedForBattle = true;
        }

        /// <summary>
        /// Restores a character from save data; battle-only members are left for LoadBattleContent
        /// and BattleInit.
        /// </summary>
        public Character(Game game, CharacterSavedata data)
            : base(game)
        {
            protections = new List<Protection>();
            autoStatesIds = new List<int>();
            animations = new List<Animation>();
            popupAnimations = new List<PopupAnimation>();

            // Restore character

            id = data.id;
            characterClass = new CharacterClass(game, ((Hartacon)Game).db.CharacterClassData(data.classId));
            rank = data.rank;
            skillIds = new List<int>(data.skills);
            elementalAffinities = new List<ElementalAffinity>(data.elementalAffinities);

            name = data.name;
            level = data.level;
            exp = data.exp;
            up = data.up;

            maxHpPlus = data.hpPlus;
            maxMpPlus = data.mpPlus;
            strengthPlus = data.strenghtPlus;
            intelligencePlus = data.magicPlus;
            resistPlus = data.resistPlus;
            accuracyPlus = data.accuracyPlus;
            dexterityPlus = data.dexterityPlus;
            speedPlus = data.speedPlus;
            vitalityPlus = data.vitalityPlus;

            maxHpRankBonus = data.maxHpRankBonus;
            maxMpRankBonus = data.maxMpRankBonus;
            strengthRankBonus = data.strengthRankBonus;
            intelligenceRankBonus = data.intelligenceRankBonus;
            resistRankBonus = data.resistRankBonus;
            accuracyRankBonus = data.accuracyRankBonus;
            dexterityRankBonus = data.dexterityRankBonus;
            speedRankBonus = data.speedRankBonus;
            vitalityRankBonus = data.vitalityRankBonus;

            // Restore equipment

            equipmentSlots = new List<EquipmentSlot>();
            // Working copy so matched entries can be removed: each slot takes the first remaining
            // saved item of its type, so two slots of one type receive distinct items in saved
            // order, and saved items with no matching slot are not restored.
            List<EquipmentItemSavedata> equipmentListCopy = new List<EquipmentItemSavedata>(data.equipmentItemSavedataList);
                        
            foreach (EquipmentSlotData esd in ((Hartacon)Game).db.CharacterClassData(characterClass.id).defaultEquipment)
            {
                EquipmentSlot temp = new EquipmentSlot(esd.equipmentType, null, esd.slotName);

                // Look for matching saved equipment object for each slot type in the list
                for (int i = 0; i < equipmentListCopy.Count; i++)
                {
                    EquipmentItemSavedata equipmentObjectSavedata = equipmentListCopy[i];
                    if (equipmentObjectSavedata.equipmentType == esd.equipmentType)
                    {
                        if (esd.equipmentType == EquipmentType.Weapon)
                            temp.equippedObject = new Weapon(((Hartacon)Game).db.WeaponData(equipmentObjectSavedata.id), Game);
                        else
                            temp.equippedObject = new Protection(((Hartacon)Game).db.ProtectionData(equipmentObjectSavedata.id), Game);

                        equipmentListCopy.RemoveAt(i);
                        break;
                    }
                }

                equipmentSlots.Add(temp);
            }

            // The status is rebuilt with auto states from the restored gear, after which the saved
            // HP and MP replace the values.
            battleStatus = new BattleStatus(game);
            AddAllAutoStates();
            battleStatus.hp = data.battleStatusSavedata.hp;
            battleStatus.mp = data.battleStatusSavedata.mp;

            selectedForBattle = data.selectedForBattle;
        }

        /// <summary>
        /// Clones by round-tripping through CharacterSavedata, so the copy carries only what save
        /// data holds; Initialize is called so the copy has its SpriteBatch.
        /// </summary>
        public Character Duplicate()
        {
            CharacterSavedata data = new CharacterSavedata(this);
            Character result = new Character(Game, data);
            result.Initialize();
            return result;
        }

        public override void Initialize()
        {
            base.Initialize();

            spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            characterClass.Initialize();
            // The face asset path is built from the class name, so each class needs a picture of
            // that name.
            face = Game.Content.Load<Texture2D>("Resources/Pictures/Faces/" + characterClass.name);
        }

        public void LoadBattleContent() // only after characterClass gets initialized
        {
            characterClass.LoadBattleContent();

            activeIndicatorBack = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Active"));
            activeIndicatorBack.Initialize();

            activeIndicatorFront = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/ActiveFront"));
            activeIndicatorFront.Initialize();

            thinkingAnimation = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/thinking"));
            thinkingAnimation.Initialize();

            talkingAnimation = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/talking"));
            talkingAnimation.Initialize();

            // The tombstone asset is chosen by the alliance id, so party and its alliance must be
            // set before this runs.
            tombStone = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Tombstone-" + party.alliance.id.ToString()));
            tombStone.Initialize();

            shadow = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Shadow"));
            shadow.Initialize();

            lifeIndicator = new LifeIndicator(Game, this);
            lifeIndicator.Initialize();
        }

        /// <summary>
        /// Prepares flash effects for the idle, guard and tombstone poses with the shared
        /// SpriteBatch; needs Initialize and LoadBattleContent first.
        /// </summary>
        public void InitFlash()
        {
            characterClass.idleAnimation.InitFlash(spriteBatch);
            characterClass.guardAnimation.InitFlash(spriteBatch);
            tombStone.InitFlash(spriteBatch);
        }

        #region Battle initialization & re-initialization methods

        /// <summary>
        /// Resets per-battle state. LoadBattleContent must already have run, since the indicators,
        /// pose and life bar touched here come from it, and the rng stored here serves every later
        /// roll.
        /// </summary>
        public void BattleInit(HTRandom rng, BattleOptions options)
        {
            this.rng = rng;

            inBattle = true;

            // Going through the property also removes any arrow for local-player parties.
            IsActiveBattler = false;

            movementStatus = MovementStatus.Idle;
            // A random start frame keeps the idle animations of different characters from running
            // in step.
            characterClass.idleAnimation.frameOffset = rng.Next(characterClass.idleAnimation.frames);
            buried = false;
            burialTimeoutMax = options.RaiseTimeout;

            targeted = false;
            counterattacks = CounterattackMultiplier > 0 ? 1 : 0;

            action = new BattleAction();

            // Integer 100000 / Speed times a random fraction: Speed 100 gives a base of 1000, and
            // a draw of 37 gives 370.
            nextActionTime = (100000 / Speed) * ((float)rng.Next(100) / 100);
            characterPose = characterClass.idleAnimation;

            path = new List<Vector2>();

            lastSkillsPage = -1;

            // HideOverlay uses characterPose and lifeIndicator, so it has to follow the pose
            // assignment above.
            HideDefensiveStance();
            HideArrow();
            StopThinking();
            StopTalking();
            HideOverlay();
        }

        /// <summary>
        /// Leaves battle mode, refills HP and MP except in the tutorial mode, and drops every state
        /// that equipment does not grant.
        /// </summary>
        public void BattleEnd(BattleOptions options)
        {
            inBattle = false;

            // Protect single PC parties restored from configs
            if (options.battleType != GameMode.SinglePcTutorial)
            {
                battleStatus.hp = MaxHP;
                battleStatus.mp = MaxMP;
            }

            RemoveAllStatesExceptAuto();
        }

        /// <summary>
        /// Starts this character's turn: it becomes the active battler, the previous action is
        /// cleared and movement returns to idle.
        /// </summary>
        public void TurnInit()
        {
            IsActiveBattler = true;
            action.Clear();
            movementStatus = MovementStatus.Idle;
        }

        #endregion

        #region Action management methods

        /// <summary>
        /// Each SetAction method clears the previous action before recording the new one, so only
        /// the latest choice is held.
        /// </summary>
        public void SetActionGuard(List<Point> preActionPath, Direction guardDirection)
        {
            action.Clear();
            action.Guard(preActionPath, guardDirection);
        }

        public void SetActionSkip(List<Point> preActionPath, Direction guardDirection)
        {
            action.Clear();
            action.Skip(preActionPath, guardDirection);
        }

        public void SetActionEquip(List<Point> preActionPath, Direction guardDirection, int weaponId, int weaponHealth)
        {
            action.Clear();
            action.Equip(preActionPath, guardDirection, weaponId, weaponHealth);
        }

        public void SetActionQuit()
        {
            action.Clear();
            action.Quit();
        }

        public void SetActionAttack(Point areaCenter, List<Point> preActionPath, Direction direction)
        {
            action.Clear();
            action.Attack(areaCenter, preActionPath, direction);
        }

        public void SetActionSkill(Point areaCenter, Direction direction, SkillData skill, List<Point> preActionPath)
        {
            action.Clear();
            action.Skill(areaCenter, direction, skill, preActionPath);
        }

        /// <summary>
        /// Pushes nextActionTime later by an action cost plus a cost per distanceCovered, both
        /// integer-divided by Speed: Speed 100 attacking after 3 moves adds 1000 + 3 * 200 = 1600.
        /// Action types not listed, such as Quit, pay only the distance part.
        /// </summary>
        public void ApplyActionDelay()
        {
            float delta = 0;
            float distanceDelay = 20000 / Speed;

            switch (action.Type)
            {
                case BattleActionType.Skip: delta = 20000 / Speed; break;
                case BattleActionType.Guard: delta = 40000 / Speed; break;
                case BattleActionType.Attack: delta = 100000 / Speed; break;
                case BattleActionType.Skill: delta = 150000 / Speed; break;
                case BattleActionType.Equip: delta = 40000 / Speed; break;
            }

            nextActionTime += delta + distanceCovered * distanceDelay;
        }

        #endregion

        /// <summary>
        /// Only characters with an MP-recovery skill regain MP. The share of MaxMP depends on the
        /// action (Attack 100%, Skip and Equip 50%, Guard 25%, Skill 0%) and is scaled by the
        /// multiplier, so MaxMP 40 while guarding with 0.5 gives 5. Nothing is queued at full MP.
        /// </summary>
        public void MpRecovery(int timeOffset)
        {
            if (MpRecoveryMultiplier > 0)
            {
                int mpRecovery = 0;

                switch (action.Type)
                {
                    case BattleActionType.Skip: mpRecovery = (int)(0.5f * MaxMP); break;
                    case BattleActionType.Guard: mpRecovery = (int)(0.25f * MaxMP); break;
                    case BattleActionType.Attack: mpRecovery = (int)(1f * MaxMP); break;
                    case BattleActionType.Skill: mpRecovery = (int)(0f * MaxMP); break;
                    case BattleActionType.Equip: mpRecovery = (int)(0.5f * MaxMP); break;
                }

                mpRecovery = (int)(mpRecovery * MpRecoveryMultiplier);

                if (mpRecovery != 0 && battleStatus.mp != MaxMP)
                {
                    PopupAnimation animation = new PopupAnimation(Game, PopupAnimationType.MPDamage, -mpRecovery, "", null, null, timeOffset);
                    animation.Initialize();
                    AddPopupAnimation(animation);

                    // Negative pending damage makes UpdateDamage raise MP gradually, clamped to
                    // MaxMP; the popup shows the same negative value.
                    battleStatus.currentMpDamage -= mpRecovery;
                }
            }
        }

        #region Damage estimation methods

        /// <summary>
        /// Computes the effect of the user's skill on this character, the target. With
        /// damageEstimation the hit and evade rolls short-circuit and variance is skipped, so
        /// previews draw no random numbers and show the unvaried result. Otherwise a failed hit
        /// roll sets miss and a failed evade roll sets dodged, both leaving damage at zero; chance
        /// is always filled.
        /// </summary>
        public Damage SkillEffect(Character user, SkillData skill, int targetsCount, Point userPosition, bool damageEstimation)
        {
            Damage damage = new Damage();

            // Physical skills (attackF > 0) scale the skill's hit rate by the user's HitRate
            // percent and can be evaded; other skills use the skill's rate as is and ignore
            // evasion.
            int userHitRate = skill.attackF > 0 ? (int)(skill.hitRate * user.HitRate / 100f) : skill.hitRate;
            int targetEvadeRate = skill.attackF > 0 ? GetEvadeRate(user, userPosition) : 0;

            if (damageEstimation || rng.Next(100) < userHitRate)
            {
                if (damageEstimation || rng.Next(100) >= targetEvadeRate)
                {
                    // The base is power times the stat-weighted sum, divided by 10000: power 100
                    // with attackF 100 and user Power 50 gives 50. Negative amounts are treated as
                    // healing, as the curse step below shows, and keep their sign through the
                    // chain.
                    float rawDamage = skill.power * (
                        skill.attackF * user.Power +
                        skill.strenghtF * user.Strength +
                        skill.intF * user.Intelligence +
                        skill.resistF * user.Resist +
                        skill.accuracyF * user.Accuracy +
                        skill.dexterityF * user.Dexterity +
                        skill.vitalityF * user.Vitality +
                        skill.speedF * user.Speed) / 100f / 100f;
                    damage.HpDamage = (int)rawDamage;
                    
                    // The chain truncates to int after each step: user affinity, target damage
                    // factor, terrain height (physical only, 5% per level above the target),
                    // direction, skill class multiplier, support-skill class multiplier, distance
                    // decay, variance, defence, guard, area spreading and curse. Being 2 levels
                    // above gives 1.10. Variance moves the amount by up to skill.variance percent
                    // using rng.Next(-100, 100) / 100. The whole chain is skipped when the base
                    // truncates to 0.
                    if (damage.HpDamage != 0)
                    {
                        // g.a.
                        damage.HpDamage = (int)(damage.HpDamage * ActiveElementalCorrection(skill.elements, user));

                        // g.a.
                        damage.HpDamage = (int)(damage.HpDamage * PassiveElementalCorrection(skill.elements));

                        // skill rating
                        if (skill.attackF > 0) // Only affect physical attacks
                            damage.HpDamage = (int)(damage.HpDamage * (1 + (map.TerrainHeight(userPosition) - map.TerrainHeight(MapPositionPoint)) * 0.05));

                        // skill rating
                        damage.HpDamage = (int)(damage.HpDamage * GetSkillDirectionalMultiplier(skill, userPosition));

                        // skill rating
                        damage.HpDamage = (int)(damage.HpDamage * ClassMultiplier(skill));

                        // character rating
                        damage.HpDamage = (int)(damage.HpDamage * ClassMultiplier(user));

                        // Distance decay divides by 2 raised to distance over maxRange, so a
                        // target at maxRange takes half. Defence then subtracts PDef + Vitality
                        // for physical skills or MDef + Resist otherwise, only from positive
                        // amounts and never below 0. Guard keeps 65% of physical damage. Area
                        // spreading multiplies by (1 + targets) / (2 * targets): one target keeps
                        // all, three get 4/6.
                        if (skill.distanceDamageDecay)
                            damage.HpDamage = (int)(damage.HpDamage / Math.Pow(2, Iso.Distance(userPosition, MapPositionPoint) / skill.maxRange));

                        // + or - variance
                        if (!damageEstimation)
                            damage.HpDamage = (int)(damage.HpDamage * (1 + skill.variance / 100f * (rng.Next(-100, 100) / 100f)));

                        // protection deduction
                        if (damage.HpDamage > 0)
                            if (skill.attackF > 0)
                                damage.HpDamage = Math.Max(0, damage.HpDamage - PDef - Vitality);
                            else
                                damage.HpDamage = Math.Max(0, damage.HpDamage - MDef - Resist);

                        // guard reduction
                        if (skill.attackF > 0 && action.Type == BattleActionType.Guard)
                            damage.HpDamage = (int)(damage.HpDamage * 0.65);

                        // area spreading (AR = (0.5C + 0.5)/C)
                        damage.HpDamage = (int)(damage.HpDamage * (1 + targetsCount) / (2.0 * targetsCount));

                        // Nullify healing during Curse
                        if (HasCurse() && damage.HpDamage < 0)
                            damage.HpDamage = 0;
                    }

                    // MP damage uses the same stat sum with mPower and a shorter chain: elemental
                    // corrections, variance, defence and area spreading only, with no height,
                    // direction, class, distance, guard or curse step.
                    rawDamage = skill.mPower * (
                        skill.attackF * user.Power +
                        skill.strenghtF * user.Strength +
                        skill.intF * user.Intelligence +
                        skill.resistF * user.Resist +
                        skill.accuracyF * user.Accuracy +
                        skill.dexterityF * user.Dexterity +
                        skill.vitalityF * user.Vitality +
                        skill.speedF * user.Speed) / 100f / 100f;
                    damage.MpDamage = (int)rawDamage;

                    if (damage.MpDamage != 0)
                    {
                        // g.a.
                        damage.MpDamage = (int)(damage.MpDamage * ActiveElementalCorrection(skill.elements, user));

                        // g.a.
                        damage.MpDamage = (int)(damage.MpDamage * PassiveElementalCorrection(skill.elements));

                        // + or - variance
                        if (!damageEstimation)
                            damage.MpDamage = (int)(damage.MpDamage * (1 + skill.variance / 100f * (rng.Next(-100, 100) / 100f)));

                        // protection deduction
                        if (damage.MpDamage > 0)
                            if (skill.attackF > 0)
                                damage.MpDamage = Math.Max(0, damage.MpDamage - PDef - Vitality);
                            else
                                damage.MpDamage = Math.Max(0, damage.MpDamage - MDef - Resist);

                        // area spreading (AR = (0.5C + 0.5)/C)
                        damage.MpDamage = (int)(damage.MpDamage * (1 + targetsCount) / (2.0 * targetsCount));
                    }

                    // Cured and inflicted state lists are filled only when the skill connects;
                    // they are data for the caller to apply later.
                    damage.curedStates.AddRange(GetSkillCureStatesEffect(skill));
                    damage.inflictedStates.AddRange(GetSkillStatesEffect(skill, user.Weapon));

                    if (skill.attackF > 0)
                        damage.inflictedStates.AddRange(GetContagiousStatesEffect(user));

                    if (Weapon.id > 0) // Applying skill crushing only when on target you have a weapon
                        damage.WeaponDamage = skill.weaponCrushPower;
                    // Armor, shield and helmet crush amounts are set only for occupied slots,
                    // since UpdateDamage wears down the equipped object itself.
                    if (Armor != null)
                        damage.ArmorDamage = skill.armorCrushPower;
                    if (Shield != null)
                        damage.ShieldDamage = skill.shieldCrushPower;
                    if (Helmet != null)
                        damage.HelmetDamage = skill.helmetCrushPower;
                }
                else
                    damage.dodged = true;
            }
            else
                damage.miss = true;

            // The chance shown combines both rolls: hit 90 against evade 20 gives 72.
            damage.chance = (int)(userHitRate * (100 - targetEvadeRate) / 100f);

            return damage;
        }

        /// <summary>
        /// Plain weapon attack by attacker on this character with the same roll rules as
        /// SkillEffect. The base is attacker.Power, scaled by CounterattackMultiplier when it is a
        /// counterattack.
        /// </summary>
        public Damage AttackEffect(Character attacker, Point attackerPosition, bool isCounterAttack, bool damageEstimation)
        {
            Damage damage = new Damage();

            if (damageEstimation || rng.Next(100) < attacker.HitRate)
            {
                if (damageEstimation || rng.Next(100) >= GetEvadeRate(attacker, attackerPosition))
                {
                    damage.HpDamage = attacker.Power;

                    if (isCounterAttack)
                        damage.HpDamage = (int)(damage.HpDamage * attacker.CounterattackMultiplier);

                    // Support bonus: each other living member of the attacker's alliance with a
                    // support skill who stands next to the target and passes the height and range
                    // checks to it adds 0.75 * SupportMultiplier * its Power, so an ally with
                    // multiplier 1 and Power 40 adds 30.
                    foreach (Alliance alliance in ((SceneBattle)map.scene).alliances)
                        if (alliance == attacker.party.alliance)
                            foreach (Party party in alliance.parties)
                                foreach (Character c in party.characters)
                                    if (c != attacker && c.IsAlive && c.SupportMultiplier > 0 &&
                                        Array.IndexOf(Iso.AdjacentPositions(MapPositionPoint), c.MapPositionPoint) > -1 &&
                                        map.AttackHeightCheckOk(c, c.MapPositionPoint, MapPositionPoint) &&
                                        map.AttackRangeCheckOk(c, c.MapPositionPoint, MapPositionPoint))
                                        damage.HpDamage += (int)(0.75 * c.SupportMultiplier * c.Power);

                    // g.a.
                    damage.HpDamage = (int)(damage.HpDamage * PassiveElementalCorrection(attacker.Weapon.Elements));

                    // skill rating
                    damage.HpDamage = (int)(damage.HpDamage * (1 + (map.TerrainHeight(attackerPosition) - map.TerrainHeight(MapPositionPoint)) * 0.05));

                    // character rating
                    damage.HpDamage = (int)(damage.HpDamage * ClassMultiplier(attacker));
                    
                    // + or - variance
                    if (!damageEstimation)
                        damage.HpDamage = (int)(damage.HpDamage * (1 + attacker.Weapon.Variance / 100f * (rng.Next(-100, 100) / 100f)));

                    // Here the physical defence pair always applies, including a floor at 0, and
                    // guarding then keeps 65%.
                    damage.HpDamage = Math.Max(0, damage.HpDamage - PDef - Vitality);

                    if (action.Type == BattleActionType.Guard)
                        damage.HpDamage = (int)(damage.HpDamage * 0.65);

                    // A landed attack clears shock-release states, may inflict the weapon's states
                    // and the attacker's contagious ones, and wears equipped armor by 1.
                    damage.curedStates.AddRange(GetShockRemoveStatesEffect());
                    damage.inflictedStates.AddRange(GetWeaponStatesEffect(attacker.Weapon));
                    damage.inflictedStates.AddRange(GetContagiousStatesEffect(attacker));
                    if (Armor != null)
                        damage.ArmorDamage = 1;
                }
                else
                    damage.dodged = true;
            }
            else
                damage.miss = true;

            damage.chance = (int)(attacker.HitRate * (100 - GetEvadeRate(attacker, attackerPosition)) / 100f);

            // Counterattack eligibility is evaluated even when the attack missed or was dodged.
            damage.counterattack = ShouldCounterattack(attacker, attackerPosition, BattleActionType.Attack);

            return damage;
        }

        /// <summary>
        /// The height and range checks pass this character as the one attacking, so its own weapon
        /// decides whether it can strike back.
        /// </summary>
        public bool ShouldCounterattack(Character attacker, Point attackerMapPosition, BattleActionType actionType)
        {
            return
                // Action is not counterattack
                actionType == BattleActionType.Attack &&
                // Target can still fight
                IsAlive &&
                // Target is not the attacker
                this != attacker &&
                // Target is not guarding
                action.Type != BattleActionType.Guard &&
                // Target can counterattack
                counterattacks > 0 &&
                // The attacker is not in the target's face
                GetAttackDirection(attackerMapPosition) != AttackDirection.Front &&

                // The attacker is not too distant from the target
                map.AttackHeightCheckOk(this, MapPositionPoint /* target position */, attackerMapPosition) &&
                // If the attacker is obstructed, the attack won't go through
                map.AttackObstacleCheckOk(MapPositionPoint, attackerMapPosition) && // Target position last (as Obstacle Z-start reference) -> apparently 2 different references
                // The attacker is within the target's attack range
                map.AttackRangeCheckOk(this, MapPositionPoint /* target position */, attackerMapPosition);
        }

        /// <summary>
        /// Averages the user's affinity over the skill's elements. Each int affinity is divided by
        /// the element count before summing, so 125 and 75 over two elements give 62 + 37 = 99, a
        /// factor of 0.99; with no elements the factor is 1.
        /// </summary>
        private float ActiveElementalCorrection(Element[] elements, Character user)
        {
            float result = 100;

            if (elements.Length > 0)
            {
                result = 0;

                foreach (Element element in elements)
                    result += user.ElementalAffinity(element) / elements.Length;
            }

            return result / 100f;
        }

        /// <summary>
        /// Averages this target's damage factor (200 minus affinity) in the same way: affinity 125
        /// means 75% damage, and affinity 0 doubles it.
        /// </summary>
        private float PassiveElementalCorrection(Element[] elements)
        {
            float result = 100;

            if (elements.Length > 0)
            {
                result = 0;

                foreach (Element element in elements)
                    result += ElementalDamageFactor(element) / elements.Length;
            }

            return result / 100f;
        }

        /// <summary>
        /// Evasion is scaled by the ratio of target to attacker dexterity in integer arithmetic,
        /// then cut by facing. Evasion 20 with Dexterity 50 against 40 gives 25: 6 from the front,
        /// 12 from the side and 25 from behind.
        /// </summary>
        private int GetEvadeRate(Character attacker, Point attackerPosition)
        {
            if (attacker.Weapon.Category == WeaponCategory.Gun)
                return 0; // Guns can't be evaded with conventional direction

            int evadeRate = Evasion * Dexterity / attacker.Dexterity;

            // Direction modifier
            AttackDirection dir = GetAttackDirection(attackerPosition);
            if (dir == AttackDirection.Front)
                evadeRate = (int)(evadeRate * (0.25));
            else if (dir == AttackDirection.Side)
                evadeRate = (int)(evadeRate * (0.5));

            return evadeRate;
        }

        /// <summary>
        /// Gives the skill's backAttackMultiplier when GetAttackDirection reports Front and that
        /// value is positive; every other case yields 1.
        /// </summary>
        private double GetSkillDirectionalMultiplier(SkillData skill, Point attackerPosition)
        {
            AttackDirection dir = GetAttackDirection(attackerPosition);
            if (dir == AttackDirection.Front && skill.backAttackMultiplier > 0)
                return skill.backAttackMultiplier;
            return 1;
        }

        /// <summary>
        /// The first entry for the target's class wins; without one the multiplier is 1.
        /// </summary>
        private double ClassMultiplier(SkillData skill)
        {
            foreach (ClassMultiplier cm in skill.classMultipliers)
            {
                if (cm.classId == characterClass.id)
                    return cm.multiplier;
            }

            return 1;
        }

        /// <summary>
        /// Takes the largest multiplier for the target's class among the attacker's support skills;
        /// it starts at 1, so these skills can only raise damage.
        /// </summary>
        private double ClassMultiplier(Character attacker)
        {
            double result = 1;

            foreach (int id in attacker.SkillIds(SkillCategory.Support))
            {
                SkillData rating = ((Hartacon)Game).db.SkillData(id);
                foreach (ClassMultiplier cm in rating.classMultipliers)
                {
                    if (cm.classId == characterClass.id)
                        result = Math.Max(result, cm.multiplier);
                }
            }

            return result;
        }

        /// <summary>
        /// Compares Iso.GetDirection8 from the attacker's tile to this character's tile with the
        /// facing converted to eight directions. A match is Front, the reverse facing is Back, and
        /// every other direction, diagonals included, is Side.
        /// </summary>
        public AttackDirection GetAttackDirection(Point attackerPosition)
        {
            Direction8 attackerDirection8 = Iso.GetDirection8(attackerPosition, Iso.ToPoint(mapPosition));
            if (attackerDirection8 == Iso.Dir4toDir8((Direction)orientation))
                return AttackDirection.Front;
            else if (attackerDirection8 == Iso.Dir4toDir8((Direction)((orientation + 2) % 4)))
                return AttackDirection.Back;
            else
                return AttackDirection.Side;
        }

        #endregion

        /// <summary>
        /// Sets HP to 0 directly, restarts the burial countdown and drops every state equipment
        /// does not grant.
        /// </summary>
        public void Kill()
        {
            battleStatus.hp = 0;
            burialTimeout = burialTimeoutMax;

            RemoveAllStatesExceptAuto();
        }

        /// <summary>
        /// 100 is neutral: each protection's and each learned entry's deviation from 100 is added
        /// to the class value, and the total is floored at 0. Class 100, armor 120 and a learned
        /// 125 give 145.
        /// </summary>
        public int ElementalAffinity(Element element)
        {
            int eaffinity = characterClass.ElementalAffinity(element);
            foreach (Protection p in Protections)
                eaffinity += p.ElementalAffinity(element) - 100;
            foreach (ElementalAffinity e in elementalAffinities)
                if (e.element == element)
                    eaffinity += e.affinity - 100;
            return Math.Max(0, eaffinity);
        }

        /// <summary>
        /// Damage taken in percent mirrors affinity around 100: 145 affinity means 55%.
        /// </summary>
        public int ElementalDamageFactor(Element element)
        {
            return 200 - ElementalAffinity(element);
        }

        /// <summary>
        /// DetermineDamage and ApplyDamage hand the battle rng to battleStatus, so both need
        /// BattleInit first.
        /// </summary>
        public void DetermineDamage(Damage damage)
        {
            battleStatus.DetermineDamage(Game, damage, rng);
        }

        public void ApplyDamage(Damage damage)
        {
            battleStatus.ApplyDamage(Game, damage, rng);
        }

        /// <summary>
        /// Drain damage skips battleStatus processing and goes straight into the pending amounts
        /// that UpdateDamage drains.
        /// </summary>
        public void ApplyDrainDamage(Damage damage)
        {
            battleStatus.currentHpDamage += damage.HpDamage;
            battleStatus.currentMpDamage += damage.MpDamage;
        }

        /// <summary>
        /// The skill's MP cost is queued as pending MP damage, so MP falls gradually.
        /// </summary>
        public void ConsumeSkillMP(int skillId)
        {
            battleStatus.currentMpDamage += ((Hartacon)Game).db.SkillData(skillId).mpCost;
        }

        /// <summary>
        /// Index order 0 MaxHP, 1 MaxMP, 2 Strength, 3 Intelligence, 4 Accuracy, 5 Dexterity, 6
        /// Vitality, 7 Resist, 8 Speed is shared with GetGrowthFactor and the increments array of
        /// ApplyDevelopment; other indices return 0.
        /// </summary>
        public int GetStat(int index)
        {
            switch (index)
            {
                case 0: return MaxHP;
                case 1: return MaxMP;
                case 2: return Strength;
                case 3: return Intelligence;
                case 4: return Accuracy;
                case 5: return Dexterity;
                case 6: return Vitality;
                case 7: return Resist;
                case 8: return Speed;
                default: return 0;
            }
        }

        /// <summary>
        /// Maps the class growth letter of a stat to a per-level multiplier, from A at 3% down to E
        /// at 2.3%; any other letter or index returns 0.
        /// </summary>
        public float GetGrowthFactor(int index)
        {
            string rank = "";
            switch (index)
            {
                case 0: rank = characterClass.maxHpRank; break;
                case 1: rank = characterClass.maxMpRank; break;
                case 2: rank = characterClass.strengthRank; break;
                case 3: rank = characterClass.intelligenceRank; break;
                case 4: rank = characterClass.accuracyRank; break;
                case 5: rank = characterClass.dexterityRank; break;
                case 6: rank = characterClass.vitalityRank; break;
                case 7: rank = characterClass.resistRank; break;
                case 8: rank = characterClass.speedRank; break;
            }
            switch (rank)
            {
                case "A": return 1.030f;
                case "B": return 1.028f;
                case "C": return 1.026f;
                case "D": return 1.024f;
                case "E": return 1.023f;
            }
            return 0;
        }

        /// <summary>
        /// Adds whole increments to the growth fields in GetStat order and charges totalUP against
        /// up.
        /// </summary>
        public void ApplyDevelopment(int[] increments, int totalUP)
        {
            maxHpPlus += increments[0];
            maxMpPlus += increments[1];
            strengthPlus += increments[2];
            intelligencePlus += increments[3];
            accuracyPlus += increments[4];
            dexterityPlus += increments[5];
            vitalityPlus += increments[6];
            resistPlus += increments[7];
            speedPlus += increments[8];
            up -= totalUP; // UP must not be negative
        }
        
        /// <summary>
        /// Each stat's base-plus-growth total is multiplied by its growth factor: base 100 with
        /// growth 0 at grade A becomes 103, so growth becomes 3. A popup appears only when the
        /// integer part rises; the level popup comes at 750 ms and stat popups from 1500 ms, 500 ms
        /// apart.
        /// </summary>
        private void InBattleLevelUp()
        {
            level++;
         
            PopupAnimation animation = new PopupAnimation(Game, PopupAnimationType.LevelUp, level, "", null, null, 750);
            animation.Initialize();
            AddPopupAnimation(animation);
            
            SoundEffect levelUpSound = Game.Content.Load<SoundEffect>("Resources/Sounds/SuccessB");
            levelUpSound.Play();
            
            int timeOffset = 750;
            int interval = 500;
            float oldResult = 0;

            oldResult = maxHpPlus;
            maxHpPlus = (characterClass.maxHp + maxHpPlus) * GetGrowthFactor(0) - characterClass.maxHp;
            if ((int)maxHpPlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "MaxHP +"
                    + ((int)maxHpPlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }

            oldResult = maxMpPlus;
            maxMpPlus = (characterClass.maxMp + maxMpPlus) * GetGrowthFactor(1) - characterClass.maxMp;
            if ((int)maxMpPlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "MaxMP +"
                    + ((int)maxMpPlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }

            oldResult = strengthPlus;
            strengthPlus = (characterClass.strength + strengthPlus) * GetGrowthFactor(2) - characterClass.strength;
            if ((int)strengthPlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "STR +"
                    + ((int)strengthPlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }

            oldResult = intelligencePlus;
            intelligencePlus = (characterClass.intelligence + intelligencePlus) * GetGrowthFactor(3) - characterClass.intelligence;
            if ((int)intelligencePlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "INT +"
                    + ((int)intelligencePlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }

            oldResult = accuracyPlus;
            accuracyPlus = (characterClass.accuracy + accuracyPlus) * GetGrowthFactor(4) - characterClass.accuracy;
            if ((int)accuracyPlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "ACC +"
                    + ((int)accuracyPlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }

            oldResult = dexterityPlus;
            dexterityPlus = (characterClass.dexterity + dexterityPlus) * GetGrowthFactor(5) - characterClass.dexterity;
            if ((int)dexterityPlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "DEX +"
                    + ((int)dexterityPlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }

            oldResult = vitalityPlus;
            vitalityPlus = (characterClass.vitality + vitalityPlus) * GetGrowthFactor(6) - characterClass.vitality;
            if ((int)vitalityPlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "VIT +"
                    + ((int)vitalityPlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }
                
            oldResult = resistPlus;
            resistPlus = (characterClass.resist + resistPlus) * GetGrowthFactor(7) - characterClass.resist;
            if ((int)resistPlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "RES +"
                    + ((int)resistPlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }

            oldResult = speedPlus;
            speedPlus = (characterClass.speed + speedPlus) * GetGrowthFactor(8) - characterClass.speed;
            if ((int)speedPlus > (int)oldResult)
            {
                PopupAnimation levelUpAnimation = new PopupAnimation(Game, PopupAnimationType.LevelUpEffect, 0, "SPD +"
                    + ((int)speedPlus - (int)oldResult).ToString(), null, null, 750 + timeOffset);
                levelUpAnimation.Initialize();
                AddPopupAnimation(levelUpAnimation);
                timeOffset += interval;
            }

            // UP gain is capped at 999, then any class skill whose learning level equals the new
            // level is learned.
            up = Math.Min(999, up + UpIncrement(level));

            // Learn new skills
            foreach (Learning learning in ((Hartacon)Game).db.CharacterClassData(characterClass.id).defaultSkills)
                if (learning.level == level && !skillIds.Contains(learning.skillId))
                    skillIds.Add(learning.skillId);

        }

        /// <summary>
        /// Applies the same compound growth silently once per level from level + 1 to newLevel,
        /// adding UP and that level's skills each time; a newLevel at or below the current one only
        /// sets level.
        /// </summary>
        private void SetLevel(int newLevel)
        {
            for (int i = level + 1; i < newLevel + 1; i++)
            {
                maxHpPlus = (characterClass.maxHp + maxHpPlus) * GetGrowthFactor(0) - characterClass.maxHp;
                maxMpPlus = (characterClass.maxMp + maxMpPlus) * GetGrowthFactor(1) - characterClass.maxMp;
                strengthPlus = (characterClass.strength + strengthPlus) * GetGrowthFactor(2) - characterClass.strength;
                intelligencePlus = (characterClass.intelligence + intelligencePlus) * GetGrowthFactor(3) - characterClass.intelligence;
                accuracyPlus = (characterClass.accuracy + accuracyPlus) * GetGrowthFactor(4) - characterClass.accuracy;
                dexterityPlus = (characterClass.dexterity + dexterityPlus) * GetGrowthFactor(5) - characterClass.dexterity;
                vitalityPlus = (characterClass.vitality + vitalityPlus) * GetGrowthFactor(6) - characterClass.vitality;
                resistPlus = (characterClass.resist + resistPlus) * GetGrowthFactor(7) - characterClass.resist;
                speedPlus = (characterClass.speed + speedPlus) * GetGrowthFactor(8) - characterClass.speed;

                up = Math.Min(999, up + UpIncrement(i));

                // Learn new skills
                foreach (Learning learning in ((Hartacon)Game).db.CharacterClassData(characterClass.id).defaultSkills)
                    if (learning.level == i && !HasSkill(((Hartacon)Game).db.SkillData(learning.skillId)))
                        skillIds.Add(learning.skillId);
            }

            level = newLevel;
        }

        /// <summary>
        /// Walks all skills by descending UP cost and rolls for each affordable, acquirable one:
        /// 15% plus 10 times the elemental correction (25% at neutral affinity). Intelligence-based
        /// skills divide that by 2 to 5 for classes graded B to E, so grade C gives about 8.3%.
        /// LearnSkill spends UP, so costly skills are tried first.
        /// </summary>
        private void LearnExtraSkills(HTRandom rng)
        {
            List<SkillData> copySkills = new List<SkillData>();
            copySkills.AddRange(((Hartacon)Game).db.skills);
            copySkills.Sort(SkillData.SortByUpCostDescending);
            foreach (SkillData skill in copySkills)
            {
                if (!HasSkill(skill) && CanAcquireSkill(skill) && up >= skill.upCost)
                {
                    float probability = 15;
                    probability += 10 * ActiveElementalCorrection(skill.elements, this);

                    if (skill.intF > 0)
                        switch (characterClass.intelligenceRank)
                        {
                            case "B": probability /= 2; break;
                            case "C": probability /= 3; break;
                            case "D": probability /= 4; break;
                            case "E": probability /= 5; break;
                        }

                    if (rng.Next(100) < probability)
                        LearnSkill(skill);
                }
            }
        }

        /// <summary>
        /// UP grows in five-level bands: with UpMultiplier 1, levels 1 to 5 give 2, 6 to 10 give 4
        /// and 11 to 15 give 6; the product is truncated.
        /// </summary>
        private int UpIncrement(int lvl)
        {
            return (int)(UpMultiplier * 2 * (1 + (lvl - 1) / 5));
        }

        /// <summary>
        /// Lists the target's active shock-release states, except auto states, for a landed attack
        /// to cure.
        /// </summary>
        private List<StateChange> GetShockRemoveStatesEffect()
        {
            List<StateChange> result;

            result = new List<StateChange>();

            foreach (State state in battleStatus.GetActiveStates())
                if (((Hartacon)Game).db.StateData(state.id).shockRelease && !AutoStatesIds().Contains(state.id))
                    result.Add(new StateChange() { id = state.id });

            return result;
        }

        /// <summary>
        /// For physical skills the weapon's state changes merge into the skill's: a shared state
        /// adds fills capped at 4, others are appended. Each state not already active is then
        /// inflicted with fill minus the target's resistance when that is positive; skill 2 plus
        /// weapon 3 gives 4, and resistance 1 leaves 3.
        /// </summary>
        private List<StateChange> GetSkillStatesEffect(SkillData skill, Weapon weapon)
        {
            List<StateChange> result;

            result = new List<StateChange>();

            List<StateChange> skillPlusStateList = new List<StateChange>();
            skillPlusStateList.AddRange(skill.plusStateSet);

            if (skill.attackF > 0)
                foreach (StateChange weaponSC in weapon.StateChanges)
                {
                    bool found = false;
                    for (int i = 0; i < skillPlusStateList.Count; i++)
                    {
                        if (skillPlusStateList[i].id == weaponSC.id)
                        {
                            found = true;
                            skillPlusStateList[i] = new StateChange() { id = weaponSC.id, fill = Math.Min(4, skillPlusStateList[i].fill + weaponSC.fill) };
                        }
                    }
                    if (!found)
                        skillPlusStateList.Add(weaponSC);
                }

            for (int i = 0; i < skillPlusStateList.Count; i++)
            {
                StateChange sc = skillPlusStateList[i];
                if (!battleStatus.IsStateActive(sc.id) && sc.fill - StateResistance(sc.id) > 0)
                    result.Add(new StateChange() { id = sc.id, fill = sc.fill - StateResistance(sc.id) });
            }
            return result;
        }

        /// <summary>
        /// Cures only states currently present on the target, never auto states, copying the
        /// skill's entry.
        /// </summary>
        private List<StateChange> GetSkillCureStatesEffect(SkillData skill)
        {
            List<StateChange> result;

            result = new List<StateChange>();

            foreach (StateChange sc in skill.minusStateSet)
            {
                if (!AutoStatesIds().Contains(sc.id))
                {
                    State ts = battleStatus.GetState(sc.id);
                    if (ts != null)
                        result.Add(sc);
                }
            }

            return result;
        }

        /// <summary>
        /// Same resistance rule as skill states, for the weapon's states alone.
        /// </summary>
        private List<StateChange> GetWeaponStatesEffect(Weapon weapon)
        {
            List<StateChange> result;

            result = new List<StateChange>();

            foreach (StateChange plusState in weapon.StateChanges)
                if (!battleStatus.IsStateActive(plusState.id) && plusState.fill - StateResistance(plusState.id) > 0)
                    result.Add(new StateChange() { id = plusState.id, fill = plusState.fill - StateResistance(plusState.id) });

            return result;
        }

        /// <summary>
        /// Infective states active on the user spread to a target lacking them with fill 2 minus
        /// resistance; resistance above 2 keeps them out.
        /// </summary>
        private List<StateChange> GetContagiousStatesEffect(Character user)
        {
            List<StateChange> result;

            result = new List<StateChange>();

            foreach (State sc in user.battleStatus.GetActiveStates())
                if (!battleStatus.IsStateActive(sc.id) && ((Hartacon)Game).db.StateData(sc.id).infective && StateResistance(sc.id) <= 2)
                    result.Add(new StateChange() { id = sc.id, fill = 2 - StateResistance(sc.id) });

            return result;
        }
       
        /// <summary>
        /// Ages each non-auto state by one turn and removes it once turns exceeds its duration;
        /// removals are collected first so the active list is not changed while being enumerated.
        /// </summary>
        public void SpontaneousStatesRemoval()
        {
            List<State> toRemove = new List<State>();

            foreach (State activeState in battleStatus.GetActiveStates())
                if (!AutoStatesIds().Contains(activeState.id))
                {
                    activeState.turns++;
                    if (activeState.turns > ((Hartacon)Game).db.StateData(activeState.id).duration)
                        toRemove.Add(activeState);
                }

            foreach (State state in toRemove)
                battleStatus.RemoveState(state);
        }

        private void RemoveAllStatesExceptAuto()
        {
            battleStatus.ClearStates();
            AddAllAutoStates();
        }

        /// <summary>
        /// For each active state with a non-zero hpDamageRate, queues that percent of MaxHP as
        /// pending damage with a popup: MaxHP 200 at rate 10 gives 20, and a negative rate heals.
        /// Popups start at 1000 ms and are 1500 ms apart, and timeOffset returns the next free time
        /// for the caller to schedule after them.
        /// </summary>
        public void SlipDamage(out int timeOffset)
        {
            timeOffset = 1000;

            foreach (State s in battleStatus.GetActiveStates())
                if (((Hartacon)Game).db.StateData(s.id).hpDamageRate != 0)
                {
                    int slipDamage = (int)(MaxHP * ((Hartacon)Game).db.StateData(s.id).hpDamageRate / 100f);
                    PopupAnimation animation = new PopupAnimation(Game, PopupAnimationType.HPDamage, slipDamage, "", null, null, timeOffset);
                    animation.Initialize();
                    popupAnimations.Add(animation);
                    timeOffset = timeOffset + 1500;

                    battleStatus.currentHpDamage += slipDamage;
                }
        }

        /// <summary>
        /// Kills when a doom state's turns equals its duration minus 1, so a duration of 3 kills at
        /// turn 2; one kill ends the loop.
        /// </summary>
        public void DoomDamage()
        {
            foreach (State s in battleStatus.GetActiveStates())
                if (((Hartacon)Game).db.StateData(s.id).doom && s.turns == ((Hartacon)Game).db.StateData(s.id).duration - 1)
                {
                    Kill();
                    break;
                }
        }

        /// <summary>
        /// Creates any missing auto state from equipment and sets every auto state's fill to 4,
        /// existing ones included, then refreshes the active list.
        /// </summary>
        private void AddAllAutoStates()
        {
            foreach (int autoStateId in AutoStatesIds())
            {
                State state = battleStatus.GetState(autoStateId);
                if (state == null)
                {
                    state = new State(Game, ((Hartacon)Game).db.StateData(autoStateId));
                    state.Initialize();
                    battleStatus.AddState(state);
                }
                state.fill = 4;
            }
            battleStatus.RefreshActiveStates();
        }

        /// <summary>
        /// Distinct state ids granted automatically by unbroken protections; the same list instance
        /// is cleared and returned on each call.
        /// </summary>
        public List<int> AutoStatesIds()
        {
            autoStatesIds.Clear();
            foreach (Protection equipObject in Protections)
                if (!equipObject.IsBroken())
                    foreach (StateChange sc in equipObject.AutoStateChanges())
                        if (!autoStatesIds.Contains(sc.id))
                            autoStatesIds.Add(sc.id);
            return autoStatesIds;
        }

        /// <summary>
        /// Removes the states a protection grants; the AddAllAutoStates call that follows in Equip
        /// and Unequip restores any still granted by other gear.
        /// </summary>
        private void RemoveEquipObjectAutoStates(EquipmentItem equipObject)
        {
            if (equipObject != null)
                if (equipObject is Protection)
                    foreach (StateChange sc in ((Protection)equipObject).AutoStateChanges())
                        battleStatus.RemoveState(battleStatus.GetState(sc.id));
        }

        /// <summary>
        /// Berserk, chaos and curse are flags on state data; any active state carrying the flag
        /// counts.
        /// </summary>
        public bool HasBerserk()
        {
            foreach (State state in battleStatus.GetActiveStates())
                if (((Hartacon)Game).db.StateData(state.id).berserk)
                    return true;

            return false;
        }

        public bool HasChaos()
        {
            foreach (State state in battleStatus.GetActiveStates())
                if (((Hartacon)Game).db.StateData(state.id).chaos)
                    return true;

            return false;
        }

        private bool HasCurse()
        {
            foreach (State state in battleStatus.GetActiveStates())
                if (((Hartacon)Game).db.StateData(state.id).curse)
                    return true;

            return false;
        }

        /// <summary>
        /// Total resistance to one state over all protections; 0 with nothing equipped.
        /// </summary>
        public int StateResistance(int id)
        {
            int result = 0;
            foreach (Protection equipObject in Protections)
                result += equipObject.StateResistance(id);

            return result;
        }

        /// <summary>
        /// Advances the shown state icon with wrap-around; with no active states shownState is left
        /// as is.
        /// </summary>
        public void CycleShownState()
        {
            if(battleStatus.GetActiveStates().Count>0)
                shownState = (shownState + 1) % battleStatus.GetActiveStates().Count;
        }

        /// <summary>
        /// Scripted pose switch. Attack and Skill restart their animation and set Action, so
        /// UpdatePositionAndMovementStatus returns to idle or guard when it ends. Walk and Jump set
        /// RawMove, which UpdatePose leaves alone so the chosen animation stays. Screen properties
        /// are set at once so the new pose has a position before its next Update.
        /// </summary>
        public void StartPose(EventPose pose, int id)
        {
            switch (pose)
            {
                case EventPose.Attack:
                    characterPose = characterClass.AttackAnimation(Weapon);
                    characterPose.Start();
                    movementStatus = MovementStatus.Action;
                    break;

                case EventPose.Skill:
                    characterPose = characterClass.SkillAnimation(id);
                    characterPose.Start();
                    movementStatus = MovementStatus.Action;
                    break;

                case EventPose.Guard:
                    characterPose = characterClass.guardAnimation;
                    movementStatus = MovementStatus.Guard;
                    break;

                case EventPose.Stop:
                    characterPose = characterClass.idleAnimation;
                    movementStatus = MovementStatus.Idle;
                    break;

                case EventPose.Walk:
                    characterPose = characterClass.walkAnimation;
                    movementStatus = MovementStatus.RawMove;
                    break;

                case EventPose.Jump:
                    characterPose = characterClass.jumpAnimation;
                    movementStatus = MovementStatus.RawMove;
                    break;
            }

            characterPose.UpdateScreenProperties(screenX, screenY, 8 + screenZ, (orientation + map.camera.rotation) % 4, map.camera.Zoom);
        }

        public void StartPose(EventPose pose)
        {
            StartPose(pose, 0);
        }

        /// <summary>
        /// Started and positioned at once; UpdateAnimations removes it when it stops playing.
        /// </summary>
        public void AddAnimation(Animation animation)
        {
            animations.Add(animation);
            animation.Start();
            animation.UpdateScreenProperties(screenX, screenY, screenZ + 10, orientation + map.camera.rotation, map.camera.Zoom);
        }

        public void AddPopupAnimation(PopupAnimation popupAnimation)
        {
            popupAnimations.Add(popupAnimation);
            popupAnimation.UpdateScreenProperties(screenX, screenY, map.camera.Zoom);
        }

        /// <summary>
        /// True while anything is still running: a pose other than idle, guard or tombstone that
        /// has not ended, any attached animation or popup, or pending HP damage.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                bool result = false;

                if (characterPose != characterClass.idleAnimation && characterPose != characterClass.guardAnimation && characterPose != tombStone)
                    result |= !characterPose.ended;

                foreach (Animation animation in animations)
                    result |= animation.IsPlaying;

                foreach (PopupAnimation animation in popupAnimations)
                    result |= animation.IsPlaying;

                result |= (battleStatus.currentHpDamage != 0);

                return result;
            }
        }

        /// <summary>
        /// Creates a new indicator on each call; HideDefensiveStance drops it.
        /// </summary>
        public void ShowDefensiveStance()
        {
            defensiveStanceIndicator = new DefensiveStanceIndicator(Game, Game.Content.Load<AnimationData>("XML/Animations/DefensiveStance"));
            defensiveStanceIndicator.Initialize();
        }

        public void HideDefensiveStance()
        {
            defensiveStanceIndicator = null;
        }

        /// <summary>
        /// Builds a new arrow that stays suspended for delay ms before showing; HideArrow drops it.
        /// </summary>
        public void ShowArrow(int delay)
        {
            arrowIndicator = new ArrowIndicatorPopupAnimation(Game, "down arrow small");
            arrowIndicator.Initialize();
            arrowIndicator.Suspend(delay);
        }

        public void HideArrow()
        {
            arrowIndicator = null;
        }

        /// <summary>
        /// Thinking and talking only decide whether Draw shows their animations; UpdateAnimations
        /// updates both regardless.
        /// </summary>
        public void StartThinking()
        {
            thinking = true;
        }

        public void StopThinking()
        {
            thinking = false;
        }

        public void StartTalking()
        {
            talking = true;
        }

        public void StopTalking()
        {
            talking = false;
        }

        /// <summary>
        /// Overlay mode goes to the pose, every active state's animation and the life bar, and
        /// HideOverlay undoes the same set; both need lifeIndicator from LoadBattleContent.
        /// </summary>
        public void ShowOverlay()
        {
            characterPose.Overlay();
            foreach (State state in battleStatus.GetActiveStates())
                state.animation.Overlay();
            lifeIndicator.Overlay();
        }

        public void HideOverlay()
        {
            characterPose.HideOverlay();
            foreach (State state in battleStatus.GetActiveStates())
                state.animation.HideOverlay();
            lifeIndicator.HideOverlay();
        }
        #region Update & Draw methods

        /// <summary>
        /// Steps run in a set order: finishing a step in UpdatePositionAndMovementStatus sets Idle,
        /// so UpdatePathMovement can start the next step in the same frame, and UpdatePose then
        /// sees the new movement status before animations are advanced and placed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Shaking animation depends on spent time
            UpdateShaking(gameTime);

            // The player cannot see the damage progressively reduced
            UpdateDamage(gameTime);

            // The character position depends on the movement state and update the movement state based on the position (not good)
            UpdatePositionAndMovementStatus(gameTime);

            // The character moves if there is a set path
            UpdatePathMovement();

            // The character pose depends on movement state
            UpdatePose(gameTime);
   
            // All animations are updated
            UpdateAnimations(gameTime);

            // The position and scale of animations are relative to screen or camera position
            UpdateScreenProperties(map.Width, map.Height, map.TerrainHeight(Iso.ToPoint(mapPosition)),
                              map.camera.offset, map.camera.rotation, map.camera.Zoom);

            base.Update(gameTime);
        }

        /// <summary>
        /// Counts the shake timer down and derives a sine offset of up to 10 whose amplitude fades
        /// linearly over the last 200 ms, so with 100 ms left it is at most 5.
        /// </summary>
        private void UpdateShaking(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            shakeRemainingTimeMs = Math.Max(shakeRemainingTimeMs - elapsedTime, 0);

            shakeOffset = (int)(10 * Math.Sin(shakeRemainingTimeMs / 10) * Math.Min(1, shakeRemainingTimeMs / 200));
        }

        /// <summary>
        /// Drains pending HP, MP and equipment wear in 40 ms tics so large changes count down
        /// visibly, and handles the move from alive to dead.
        /// </summary>
        private void UpdateDamage(GameTime gameTime)
        {
            bool wasAlive = IsAlive;

            //damage animation
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Leftover time carries over: a 100 ms frame with 10 ms left from before makes 110 ms,
            // 2 tics and 30 ms kept.
            float totalTime = damageElapsedTime + elapsedTime;
            int tics = (int)(totalTime / damageTic);

            damageElapsedTime = totalTime - tics * damageTic;

            for (int i = 0; i < tics; i++)
            {
                if (battleStatus.currentHpDamage != 0)
                {
                    // Each tic moves 10% of what is pending, at least 1, in its sign's direction:
                    // 100 pending goes to 90, 81, 73 and so on, with the last points one per tic;
                    // negative pending heals.
                    int decrement = System.Math.Sign(battleStatus.currentHpDamage) * Math.Max(1, (int)(0.1 * Math.Abs(battleStatus.currentHpDamage)));
                    // HP stays within 0..MaxHP, and the pending amount still counts down when the
                    // clamp absorbs it.
                    battleStatus.hp = Math.Min(MaxHP, Math.Max(0, battleStatus.hp - decrement));
                    battleStatus.currentHpDamage = battleStatus.currentHpDamage - decrement;
                }
            }

            for (int i = 0; i < tics; i++)
            {
                if (battleStatus.currentMpDamage != 0)
                {
                    int decrement = System.Math.Sign(battleStatus.currentMpDamage) * Math.Max(1, (int)(0.1 * Math.Abs(battleStatus.currentMpDamage)));
                    battleStatus.mp = Math.Min(MaxMP, Math.Max(0, battleStatus.mp - decrement));
                    battleStatus.currentMpDamage = battleStatus.currentMpDamage - decrement;
                }
            }

            // Equipment wear takes one health point per tic from the equipped item, never below 0.
            for (int i = 0; i < tics; i++)
            {
                if (battleStatus.currentWeaponDamage != 0)
                {
                    Weapon.health = Math.Max(0, Weapon.health -= 1);
                    battleStatus.currentWeaponDamage--;
                }
            }

            for (int i = 0; i < tics; i++)
            {
                if (battleStatus.currentArmorDamage != 0)
                {
                    Armor.health = Math.Max(0, Armor.health -= 1);
                    battleStatus.currentArmorDamage--;
                }
            }

            for (int i = 0; i < tics; i++)
            {
                if (battleStatus.currentShieldDamage != 0)
                {
                    Shield.health = Math.Max(0, Shield.health -= 1);
                    battleStatus.currentShieldDamage--;
                }
            }

            for (int i = 0; i < tics; i++)
            {
                if (battleStatus.currentHelmetDamage != 0)
                {
                    Helmet.health = Math.Max(0, Helmet.health -= 1);
                    battleStatus.currentHelmetDamage--;
                }
            }

            // wasAlive makes death handling run once, in the frame HP reaches 0: burial countdown,
            // state reset, sound, an entry in the scene's killed list and a 40 battle-point
            // penalty for the party.
            if (IsDead)
                if (wasAlive)
                {
                    // Play Character death
                    burialTimeout = burialTimeoutMax;
                    RemoveAllStatesExceptAuto();

                    SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/death");
                    sound.Play();

                    // Update battle state
                    ((SceneBattle)map.scene).killedCharacters.Add(this);

                    // Update level and character data
                    party.battlePoints += -40;
                }
        }

        /// <summary>
        /// Converts realPosition to screen coordinates with Iso, scales by zoom and subtracts the
        /// camera offset. Jump height is added to the tile height on both axes and step height on Y
        /// only. It then passes position, depth and facing to every attached animation; only the
        /// pose gets shakeOffset.
        /// </summary>
        public void UpdateScreenProperties(int mapWidth, int mapHeight, int tileHeight, Point offset, int cameraRotation, float zoom)
        {
            screenX = (int)(Iso.toScreenX(realPosition.X, realPosition.Y,tileHeight + jumpHeight, cameraRotation, mapWidth, mapHeight)/zoom) - offset.X;
            screenY = (int)(Iso.toScreenY(realPosition.X, realPosition.Y, tileHeight + jumpHeight + stepHeight, cameraRotation, mapWidth, mapHeight)/zoom) - offset.Y;
            screenZ = 0;
            // During a step the depth uses the greater of the source and destination tiles'
            // values, so the sprite is ordered by whichever tile sorts later.
            if (movement != Vector2.Zero)
            {
                int screenZ1 = Iso.toScreenZ(mapPosition.X, mapPosition.Y, cameraRotation, mapWidth, mapHeight);
                int screenZ2 = Iso.toScreenZ(mapPosition.X + movement.X, mapPosition.Y + movement.Y, cameraRotation, mapWidth, mapHeight);
                screenZ = Math.Max(screenZ1, screenZ2);
            }
            else
                screenZ = Iso.toScreenZ(mapPosition.X, mapPosition.Y, cameraRotation, mapWidth, mapHeight);

            characterPose.UpdateScreenProperties(screenX + shakeOffset, screenY, 8 + screenZ, (orientation + cameraRotation) % 4, zoom);

            foreach (Animation animation in animations)
                animation.UpdateScreenProperties(screenX, screenY, screenZ + 10, orientation + cameraRotation, zoom);

            foreach (PopupAnimation popupAnimation in popupAnimations)
                popupAnimation.UpdateScreenProperties(screenX, screenY, zoom);

            foreach (State state in battleStatus.GetActiveStates())
            {
                // State icons shift by 16 when name display is enabled in the map options.
                int offsetY = (map.options.Names > 0) ? 16 : 0;
                state.UpdateScreenProperties(screenX, screenY, screenZ + 219010, orientation + cameraRotation, zoom, 
                    characterClass.height, offsetY);
            }

            if (defensiveStanceIndicator != null)
                defensiveStanceIndicator.UpdateScreenProperties(screenX, screenY, screenZ + 219020, orientation + cameraRotation, zoom);

            if (arrowIndicator != null)
                arrowIndicator.UpdateScreenProperties(screenX, screenY, zoom);

            // The battle-only animations exist only after LoadBattleContent and are positioned
            // only while in battle.
            if (inBattle)
            {
                thinkingAnimation.UpdateScreenProperties(screenX, screenY, screenZ + 10, 0, zoom);
                talkingAnimation.UpdateScreenProperties(screenX, screenY, screenZ + 10, 0, zoom);
                activeIndicatorBack.UpdateScreenProperties(screenX, screenY, 5 + screenZ, (orientation + cameraRotation), zoom);
                activeIndicatorFront.UpdateScreenProperties(screenX, screenY, screenZ + 10, (orientation + cameraRotation), zoom);
                lifeIndicator.UpdateScreenProperties(screenX, screenY, screenZ + 5, zoom); 
                shadow.UpdateScreenProperties(screenX, screenY, screenZ + 7, (orientation + cameraRotation), zoom); 
            }
        }

        /// <summary>
        /// Chooses the pose: the tombstone when dead, otherwise by movement status; Action and
        /// RawMove are not in the switch, so they keep whatever StartPose set.
        /// </summary>
        public void UpdatePose(GameTime gameTime)
        {
            Animation oldPose = characterPose;
            int oldFrame = characterPose.frame;
            bool oldIsLooping = characterPose.isLooping;

            if (IsDead)
            {
                characterPose = tombStone;

                // The countdown is hidden while burialTimeout still equals its maximum, which is
                // its value right after death.
                tombStone.text = (burialTimeout == burialTimeoutMax) ? "" : burialTimeout.ToString();
            }
            else
            {
                switch (movementStatus)
                {
                    case MovementStatus.Idle:
                        characterPose = characterClass.idleAnimation;
                        break;
                    case MovementStatus.Guard:
                        characterPose = characterClass.guardAnimation;
                        break;
                    case MovementStatus.MovingDown:
                    case MovementStatus.MovingLeft:
                    case MovementStatus.MovingRight:
                    case MovementStatus.MovingUp:
                        // Walk and jump animations restart only when switching to them, so
                        // consecutive steps continue one animation.
                        if (jumping)
                        {
                            if (characterPose != characterClass.jumpAnimation)
                            {
                                characterPose = characterClass.jumpAnimation;
                                characterPose.Start();
                            }
                        }
                        else if (characterPose != characterClass.walkAnimation)
                        {
                            characterPose = characterClass.walkAnimation;
                            characterPose.Start();
                        }
                        break;
                }
            }

            // Targeted characters flash; untargeted ones have flashing switched off each frame.
            if (targeted)
                characterPose.FlashOn();
            else
                characterPose.FlashOff();

            // Switching between two looping animations, such as idle and guard, keeps the frame
            // number so the cycle does not restart.
            if (characterPose != oldPose)
                if (oldIsLooping && characterPose.isLooping)
                    characterPose.CurrentFrame = oldFrame;

            characterPose.Update(gameTime);
        }

        /// <summary>
        /// Advances the current step or raw move by elapsed time. At the end it commits
        /// mapPosition, clears movement and height offsets, and returns to Guard if a guard action
        /// has no path left, otherwise to Idle. In the Action status it only waits for the pose to
        /// end before making the same choice.
        /// </summary>
        public void UpdatePositionAndMovementStatus(GameTime gameTime)
        {
            if (movementStatus == MovementStatus.MovingRight || movementStatus == MovementStatus.MovingLeft
                || movementStatus == MovementStatus.MovingUp || movementStatus == MovementStatus.MovingDown
                || movementStatus == MovementStatus.RawMove)
            {
                float elapsedTimeMs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                movementElapsedTimeMs = Math.Min(movementElapsedTimeMs + elapsedTimeMs, movementDurationMs);

                if (movementElapsedTimeMs >= movementDurationMs)
                {
                    if (action.Type == BattleActionType.Guard && path.Count == 0)
                        movementStatus = MovementStatus.Guard;
                    else
                        movementStatus = MovementStatus.Idle;

                    mapPosition = mapPosition + movement;
                    realPosition = new Vector2(mapPosition.X, mapPosition.Y);
                    movement = Vector2.Zero;
                    jumping = false;
                    jumpHeight = 0;
                    stepHeight = 0;
                }
                else
                {
                    float progress = movementElapsedTimeMs / movementDurationMs;

                    if (jumping)
                    {
                        // Jumps stay on the start tile for the first 7/19 of the duration, then
                        // travel linearly over the rest: at progress 0.5 the travelled share is
                        // (0.5 - 0.368) * 19 / 7, about 0.36.
                        float dedicatedProgress = Math.Min(1, Math.Max(0, (progress-7f/19f)*19/7));
                            
                        realPosition = mapPosition + dedicatedProgress * movement;
                        // Height is the linear share of heightDiff plus the parabola 8d - 8d^2,
                        // which is 0 at both ends and 2 at d = 0.5, so the peak rises twice the
                        // jump value above the straight line.
                        jumpHeight = dedicatedProgress * heightDiff + (8 * dedicatedProgress - 8 * dedicatedProgress * dedicatedProgress) * jump;
                    }
                    else
                    {
                        realPosition = mapPosition + progress * movement;
                        // A walking step changes height all at once at its halfway point instead
                        // of sliding.
                        stepHeight = (progress > 0.5) ? heightDiff : 0;
                    }
                }
            }
            else if (movementStatus == MovementStatus.Action && characterPose.ended)
                if (action.Type == BattleActionType.Guard)
                    movementStatus = MovementStatus.Guard;
                else
                    movementStatus = MovementStatus.Idle;
        }

        /// <summary>
        /// Iterates backwards so removing finished animations and popups does not skip the next
        /// element; the battle-only animations are updated every frame, so this needs
        /// LoadBattleContent.
        /// </summary>
        private void UpdateAnimations(GameTime gameTime)
        {
            for (int i = animations.Count; i > 0; i--)
            {
                animations[i - 1].Update(gameTime);
                if (!animations[i - 1].IsPlaying)
                    animations.Remove(animations[i - 1]);
            }

            for (int i = popupAnimations.Count; i > 0; i--)
            {
                popupAnimations[i - 1].Update(gameTime);
                if (!popupAnimations[i - 1].IsPlaying)
                    popupAnimations.Remove(popupAnimations[i - 1]);
            }

            foreach (State state in battleStatus.GetActiveStates())
                state.animation.Update(gameTime);

            if (defensiveStanceIndicator != null)
                defensiveStanceIndicator.Update(gameTime);

            activeIndicatorBack.Update(gameTime);
            activeIndicatorFront.Update(gameTime);

            if (arrowIndicator != null)
                arrowIndicator.Update(gameTime);

            thinkingAnimation.Update(gameTime);
            talkingAnimation.Update(gameTime);

            lifeIndicator.Update(gameTime);
        }

        /// <summary>
        /// Runs only when Idle, so a step in progress or the Guard status is never interrupted. On
        /// reaching path[0] that entry is dropped and a walk toward the next one starts at once;
        /// otherwise it walks toward path[0] in the direction Iso.GetDirection gives.
        /// </summary>
        private void UpdatePathMovement()
        {
            if (path.Count > 0 && movementStatus == MovementStatus.Idle)
            {
                if (mapPosition != path[0])
                {
                    Direction dir = Iso.GetDirection(Iso.ToPoint(mapPosition), Iso.ToPoint(path[0]));
                    Walk(dir);
                }
                else
                {
                    path.RemoveAt(0);
                    if (path.Count > 0)
                    {
                        Direction dir = Iso.GetDirection(Iso.ToPoint(mapPosition), Iso.ToPoint(path[0]));
                        Walk(dir);
                    }
                }
            }
        }

        public bool HasPath()
        {
            return path.Count > 0;
        }

        public bool IsMoving()
        {
            return movementStatus != MovementStatus.Idle && movementStatus != MovementStatus.Guard;
        }

        /// <summary>
        /// Returns true only when the facing actually changed.
        /// </summary>
        public bool Turn(Direction dir)
        {
            if (orientation == (int)dir)
                return false;

            orientation = (int)dir;
            return true;
        }

        /// <summary>
        /// Starts a one-tile step in a cardinal direction: faces it, sets the matching status and
        /// unit vector, and times it with DefaultMovementDuration. If the height difference to the
        /// next tile exceeds 1, it becomes a jump lasting 600 ms.
        /// </summary>
        public void Walk(Direction dir)
        {
            movementDurationMs = DefaultMovementDuration;
            movementElapsedTimeMs = 0;
            Turn(dir);
            
            switch (dir)
            {
                case Direction.East:
                    movementStatus = MovementStatus.MovingRight;
                    movement = new Vector2(1, 0);
                    break;
                case Direction.West:
                    movementStatus = MovementStatus.MovingLeft;
                    movement = new Vector2(-1, 0);
                    break;
                case Direction.North:
                    movementStatus = MovementStatus.MovingUp;
                    movement = new Vector2(0, -1);
                    break;
                case Direction.South:
                    movementStatus = MovementStatus.MovingDown;
                    movement = new Vector2(0, 1);
                    break;
            }

            // If cliff, jump
            if (Math.Abs(map.TerrainHeight(MapPositionPoint) - map.TerrainHeight(Iso.ToPoint(mapPosition + movement))) > 1)
            {
                jumping = true;
                if (!characterClass.isFlying)
                {
                    SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/Jump");
                    sound.Play();
                }
                characterPose.Start();

                heightDiff = map.TerrainHeight(Iso.ToPoint(mapPosition + movement)) - map.TerrainHeight(MapPositionPoint);
                // Non-flyers arc by the climb when going up and half the drop when going down, so
                // climbing 3 gives 3 and dropping 4 gives 2; flyers get no arc, only the linear
                // height change.
                jump = characterClass.isFlying ? 0 : heightDiff > 0 ? heightDiff : Math.Abs(heightDiff) / 2.0f;
                movementDurationMs = defaultJumpDuration;
            }
            else
            {
                jumping = false;

                heightDiff = map.TerrainHeight(Iso.ToPoint(mapPosition + movement)) - map.TerrainHeight(Iso.ToPoint(mapPosition));
            }

            // The active indicators pause for the length of the step.
            activeIndicatorBack.Suspend(movementDurationMs);
            activeIndicatorFront.Suspend(movementDurationMs);

            if (arrowIndicator != null)
                arrowIndicator.Suspend(3000); // keep your eye off the arrow when you're walking over
        }

        /// <summary>
        /// Scripted displacement by any vector over a given time without turning; a positive jump
        /// value switches to the jump path with that arc, and heightDiff comes from the destination
        /// tile.
        /// </summary>
        public void RawMove(Vector2 movement, int movementTime, int jump)
        {
            movementElapsedTimeMs = 0;
            this.movement = movement;
            movementDurationMs = movementTime;
            movementStatus = MovementStatus.RawMove;
            jumping = jump > 0;
            this.jump = jump;

            heightDiff = map.TerrainHeight(Iso.ToPoint(mapPosition + movement)) - map.TerrainHeight(Iso.ToPoint(mapPosition));
        }

        /// <summary>
        /// Appends to the existing queue rather than replacing it; points are stored as vectors so
        /// they compare directly with mapPosition.
        /// </summary>
        public void SetPath(List<Point> path)
        {
            foreach(Point pos in path)
                this.path.Add(new Vector2(pos.X, pos.Y));
        }

        public void ClearPath()
        {
            path.Clear();
        }

        /// <summary>
        /// Restarts a 250 ms shake that UpdateShaking counts down.
        /// </summary>
        public void Shake()
        {
            shakeRemainingTimeMs = 250;
        }

        /// <summary>
        /// Forces Idle without committing the step in progress, so mapPosition stays on the last
        /// completed tile.
        /// </summary>
        public void Stop()
        {
            movementStatus = MovementStatus.Idle;
        }

        /// <summary>
        /// Checks in order: berserk blocks every skill, MP must cover the cost, and a state with
        /// cannotUseSkills blocks skills weighted on intelligence or resist. A required weapon
        /// category must match. With WalkRange 0, a skill whose sequence moves EventTarget.Target
        /// by a positive length is refused, and support skills are never usable.
        /// </summary>
        public bool CanUseSkill(SkillData skill, Point mapPosition)
        {
            if (HasBerserk())
                return false;

            if (skill.mpCost > battleStatus.mp)
                return false;

            foreach (State s in battleStatus.GetActiveStates())
                if (((Hartacon)Game).db.StateData(s.id).cannotUseSkills && (skill.intF > 0 || skill.resistF > 0))
                    return false;

            if (skill.requiredWeaponType.Count>0 && !skill.requiredWeaponType.Contains(Weapon.Category))
                return false;

            if (WalkRange == 0) // The corresponding tooltip should tells this
            {
                Sequence s = new Sequence(this, ((Hartacon)Game).db.SequenceData(skill.sequenceId));
                foreach (SequenceEvent evt in s.events)
                    if (evt.data.type == EventType.Move && evt.data.target == EventTarget.Target && evt.data.movement.length > 0)
                        return false;
            }

            // Support skills are never chosen as actions; ClassMultiplier(Character) reads their
            // effect from the learned list instead.
            if (skill.category == SkillCategory.Support)
                return false;

            return true;
        }

        /// <summary>
        /// A null skill, or one with no weapon requirement, always passes.
        /// </summary>
        public bool HasRequiredWeapon(SkillData skill)
        {
            if (skill != null && skill.requiredWeaponType.Count > 0 && !skill.requiredWeaponType.Contains(Weapon.Category))
                return false;

            return true;
        }
        
        public bool HasSkill(SkillData skill)
        {
            return skillIds.Contains(skill.id);
        }

        /// <summary>
        /// Acquirable when not yet known, when the class can use at least one required weapon
        /// category, and when the class is in the required class list; empty requirement lists
        /// impose nothing, and UP is not considered.
        /// </summary>
        public bool CanAcquireSkill(SkillData skill)
        {
            if (HasSkill(skill))
                return false;

            if (skill.requiredWeaponType.Count > 0)
            {
                bool usesRequiredWeapon = false;
                foreach(WeaponCategory req in skill.requiredWeaponType)
                    foreach (WeaponCategory usableWeapon in characterClass.usableWeapons)
                        if (usableWeapon == req)
                            usesRequiredWeapon = true;

                if (!usesRequiredWeapon)
                    return false;
            }

            if (skill.requiredClass.Count > 0)
            {
                bool matchesRequiredClass = false; ;
                foreach (int req in skill.requiredClass)
                    if (req == characterClass.id)
                        matchesRequiredClass = true;

                if (!matchesRequiredClass)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same tests as CanAcquireSkill plus UP: the character's own up together with the extra
        /// gUp pool must reach the cost, so up 10 and gUp 20 can buy a skill costing 30.
        /// </summary>
        public bool CanBuySkill(SkillData skill, int gUp)
        {
            if (HasSkill(skill))
                return false;

            if (up + gUp < skill.upCost)
                return false;

            if (skill.requiredWeaponType.Count > 0)
            {
                bool usesRequiredWeapon = false;
                foreach(WeaponCategory req in skill.requiredWeaponType)
                    foreach (WeaponCategory usableWeapon in characterClass.usableWeapons)
                        if (usableWeapon == req)
                            usesRequiredWeapon = true;

                if (!usesRequiredWeapon)
                    return false;
            }

            if (skill.requiredClass.Count > 0)
            {
                bool matchesRequiredClass = false; ;
                foreach (int req in skill.requiredClass)
                    if (req == characterClass.id)
                        matchesRequiredClass = true;

                if (!matchesRequiredClass)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the skill, shifts elemental affinities and spends UP. Each of the skill's elements
        /// gains 25 and its opposite from GameValues.oppositeElements loses 25, with new entries
        /// starting at 125 and 75. The id is added even if already present, so callers test
        /// HasSkill first, as LearnExtraSkills does.
        /// </summary>
        public int LearnSkill(SkillData skill)
        {
            int result = 0;

            skillIds.Add(skill.id);

            foreach (Element element in skill.elements)
            {
                bool found = false;
                for (int i = 0; i < elementalAffinities.Count; i++)
                {
                    ElementalAffinity ea = elementalAffinities[i];
                    if (ea.element == element)
                    {
                        ea.affinity += 25;
                        elementalAffinities[i] = ea;
                        found = true;
                    }
                }
                if (!found)
                    elementalAffinities.Add(new ElementalAffinity() { element = element, affinity = 125 });

                found = false;
                for (int i = 0; i < elementalAffinities.Count; i++)
                {
                    ElementalAffinity ea = elementalAffinities[i];
                    if (ea.element == GameValues.oppositeElements[(int)element])
                    {
                        ea.affinity -= 25;
                        elementalAffinities[i] = ea;
                        found = true;
                    }
                }
                if (!found)
                    elementalAffinities.Add(new ElementalAffinity() { element = GameValues.oppositeElements[(int)element], affinity = 75 });
            }

            // The shortfall is returned for the caller to cover from another pool: up 10 and cost
            // 25 return 15 and leave up at 0.
            result = Math.Max(0, skill.upCost - up);
            up = Math.Max(0, up - skill.upCost);

            return result;
        }

        /// <summary>
        /// Returns a new list of learned ids in learning order, filtered by category through the
        /// skill database; SkillCategory.None returns all of them.
        /// </summary>
        public List<int> SkillIds(SkillCategory category)
        {
            List<int> result = new List<int>();

            for (int i = 0; i < skillIds.Count; i++)
                if (category == SkillCategory.None || ((Hartacon)Game).db.SkillData(skillIds[i]).category == category)
                    result.Add(skillIds[i]);

            return result;
        }

        /// <summary>
        /// Buried characters draw no body, shadow or life bar, but attached animations, popups, the
        /// state icon and indicators still draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!buried)
            {
                characterPose.Draw(spriteBatch);
                shadow.Draw(spriteBatch);
                lifeIndicator.Draw(spriteBatch);
            }

            foreach (Animation animation in animations)
                animation.Draw(spriteBatch);

            foreach (PopupAnimation popupAnimation in popupAnimations)
                popupAnimation.Draw(spriteBatch);

            // One state icon is shown at a time, picked by shownState modulo the current count,
            // which keeps the index valid after states are removed.
            if(battleStatus.GetActiveStates().Count>0)
                battleStatus.GetActiveStates()[shownState%battleStatus.GetActiveStates().Count].Draw(spriteBatch);

            // Active indicators are hidden while the scene is in tactical view.
            if (isActiveBattler && !((SceneBattle)map.scene).tacticalView)
            {
                activeIndicatorBack.Draw(spriteBatch);
                activeIndicatorFront.Draw(spriteBatch);
            }

            if (defensiveStanceIndicator != null)
                defensiveStanceIndicator.Draw(spriteBatch);

            if (arrowIndicator != null)
                arrowIndicator.Draw(spriteBatch);

            if (thinking)
                thinkingAnimation.Draw(spriteBatch);

            if (talking)
                talkingAnimation.Draw(spriteBatch);
        }

        #endregion

        /// <summary>
        /// Fetches the data for the item's id by its equipment type and defers to the data
        /// overload.
        /// </summary>
        public bool CanEquip(EquipmentItem equipmentItem)
        {
            if (equipmentItem.EquipmentType() == EquipmentType.Weapon)
                return CanEquip(((Hartacon)Game).db.WeaponData(equipmentItem.id));
            else
                return CanEquip(((Hartacon)Game).db.ProtectionData(equipmentItem.id));
        }

        /// <summary>
        /// Weapons need a category the class can use, except weapon id 0, which any class may hold;
        /// every other equipment type is allowed.
        /// </summary>
        public bool CanEquip(EquipmentItemData equipmentData)
        {
            if (equipmentData.type == EquipmentType.Weapon)
            {
                if (characterClass.usableWeapons.Contains(((WeaponData)equipmentData).category) ||
                    ((WeaponData)equipmentData).id == 0)
                    return true;
                else
                    return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Equip an equipment object of the given type
        /// If an object of the given type is currently equipped, the previous item is unequipped
        /// </summary>
        public EquipmentItem Equip(EquipmentItem equipmentObject, int accessorySlotIndex)
        {
            // Places the item in the first slot of its type and returns what was there, or null if
            // that slot was empty or no slot took it. After a swap the old item's auto states are
            // removed, all current auto states are re-added and HP/MP are clamped, so states and
            // stats follow the new gear at once.
            EquipmentItem result = null;

            foreach (EquipmentSlot eqSlot in equipmentSlots)
                if (equipmentObject.EquipmentType() == eqSlot.equipType)
                    if (equipmentObject.EquipmentType() != EquipmentType.Accessory)
                    {
                        result = eqSlot.equippedObject;
                        eqSlot.equippedObject = equipmentObject;
                        RemoveEquipObjectAutoStates(result);
                        AddAllAutoStates();
                        CheckHpMpMax();
                        return result;
                    }
                    else
                    {
                        // Accessories: with index -1 the first empty accessory slot is used, or
                        // the last slot in the list when it is an accessory slot and all earlier
                        // ones are full; otherwise accessorySlotIndex counts down over accessory
                        // slots, so 1 picks the second one.
                        if (accessorySlotIndex == -1)
                            if (eqSlot.equippedObject == null || eqSlot == equipmentSlots[equipmentSlots.Count - 1])
                            {
                                result = eqSlot.equippedObject;
                                eqSlot.equippedObject = equipmentObject;
                                RemoveEquipObjectAutoStates(result);
                                AddAllAutoStates();
                                CheckHpMpMax();
                                return result;
                            }
                            else
                                continue;
                        else
                            if (accessorySlotIndex-- == 0)
                            {
                                result = eqSlot.equippedObject;
                                eqSlot.equippedObject = equipmentObject;
                                RemoveEquipObjectAutoStates(result);
                                AddAllAutoStates();
                                CheckHpMpMax();
                                return result;
                            }
                    }

            return result;
        }

        /// <summary>
        /// Clears the slot holding this exact object by reference; its states are removed first and
        /// then restored from whatever gear remains, after which HP and MP are clamped.
        /// </summary>
        public void Unequip(EquipmentItem equipmentObject)
        {
            RemoveEquipObjectAutoStates(equipmentObject);

            foreach (EquipmentSlot eqSlot in equipmentSlots)
                if (equipmentObject.EquipmentType() == eqSlot.equipType && eqSlot.equippedObject == equipmentObject)
                    eqSlot.equippedObject = null;

            AddAllAutoStates();

            CheckHpMpMax();
        }

        /// <summary>
        /// Lowers HP and MP to the new maxima after an equipment change.
        /// </summary>
        private void CheckHpMpMax()
        {
            battleStatus.hp = Math.Min(battleStatus.hp, MaxHP);
            battleStatus.mp = Math.Min(battleStatus.mp, MaxMP);

            // Top up automatically during GREST (we assume here that battleStatus.hp and battleStatus.mp have been duplicated)
            if (!inBattle && party.type != GameMode.SinglePcTutorial)
                TopUpHpMp();
        }

        private void TopUpHpMp()
        {
            battleStatus.hp = MaxHP;
            battleStatus.mp = MaxMP;
        }

        /// <summary>
        /// Index of the slot holding the object by reference, or -1 if none does.
        /// </summary>
        public int EquipmentSlotNumber(EquipmentItem equipmentObject)
        {
            int i = 0;

            foreach (EquipmentSlot es in equipmentSlots)
            {
                if (es.equippedObject == equipmentObject)
                    return i;
                i++;
            }

            return -1;
        }

        /// <summary>
        /// Creates one slot per default-equipment entry in data order, which fixes the indices the
        /// Weapon, Shield, Armor and Helmet properties use; a negative equipment id leaves the slot
        /// empty.
        /// </summary>
        private void GetDefaultEquipment(CharacterClassData data)
        {
            foreach (EquipmentSlotData ies in data.defaultEquipment)
            {
                EquipmentItem eo;

                if (ies.equipmentType == EquipmentType.Weapon)
                    if (ies.equipmentId >= 0)
                        eo = new Weapon(((Hartacon)Game).db.WeaponData(ies.equipmentId), Game);
                    else
                        eo = null;
                else
                    if (ies.equipmentId >= 0)
                        eo = new Protection(((Hartacon)Game).db.ProtectionData(ies.equipmentId), Game);
                    else
                        eo = null;
                
                equipmentSlots.Add(new EquipmentSlot(ies.equipmentType, eo, ies.slotName)); 
            }            
        }

        /// <summary>
        /// Replaces the weapon with a random one for the character's equipment level from the
        /// class's first usable category, keeping the default if none comes back. Slots 1 through
        /// the third from last each get a random protection of their type when rng.Next(100)
        /// exceeds 50, and the last two slots keep their defaults.
        /// </summary>
        private void GetExtraEquipment(HTRandom rng)
        {
            WeaponData newWeapon = ((Hartacon)Game).db.GetRandomWeapon(GameValues.CharacterToEquipmentLevel(level), characterClass.usableWeapons[0], true, false, rng);
            if (newWeapon!=null)
                equipmentSlots[0].equippedObject = new Weapon(newWeapon, Game);

            for (int i = 1; i < equipmentSlots.Count - 2; i++)
            {
                if (rng.Next(100) > 50)
                {
                    ProtectionData newProtection = ((Hartacon)Game).db.GetRandomProtection(
                        GameValues.CharacterToEquipmentLevel(level), equipmentSlots[i].equipType, true, false, rng);
                    if (newProtection != null)
                        equipmentSlots[i].equippedObject = new Protection(newProtection, Game);
                }
            }
        }
    }
}

/*
 * Enums and small structs that describe skills and the steps of scripted battle events. Most enums
 * give several names to one value, so aliases compare equal, and a value turned back into text may
 * come out under any of its names.
 */
using Microsoft.Xna.Framework;

namespace ValsaRel
{
    public enum SkillCategory {All, WhiteMagic, DarkMagic, GreenMagic, Tech, General, Passive, Class,
        // the game's names: All/Auto/None/Action select every skill, Active is the first shop page
        Auto = All, None = All, Action = All, Active = WhiteMagic, Physical = Tech, Support = Passive, Implicit = Class };
    /// <summary>
    /// Pairs an element with the affinity that ProtectionData.ElementalDamageFactor returns for it.
    /// </summary>
    public struct ElementalAffinity
    {
        public Element element;
        public int affinity;
    }
    /// <summary>
    /// Empty is the only value after Everyone; Enemies, Fallen and Self alias Everyone, AllyHP0 and
    /// User.
    /// </summary>
    public enum SkillScope { None, Enemy, Ally, AllyHP0, User, Everyone, Empty, Enemies = Everyone, Fallen = AllyHP0, Self = User };
    public enum EventCharacterIdentification { None, Ally, Enemy, Alliance0_Party0_Chararacter0 = Ally, Alliance1_Party0_Chararacter0 = Enemy };
    // ActionPerformerInit runs at once, Keyframe when nothing moves on the map.
    public enum EventCondition { None, IsAlive, NoActionOnMap, Trigger, ActionPerformerInit = None, Keyframe = NoActionOnMap, OnBattleStart = Trigger };
    /// <summary>
    /// Has one value, Target, which FocusOnTarget also names.
    /// </summary>
    public enum EventCameraMode { Target, FocusOnTarget = Target };
    /// <summary>
    /// Target and ActionTargets both mean AllTargets, and SkillArea means Pivot.
    /// </summary>
    public enum EventTarget { User, AllTargets, RandomTarget, Pivot, None, Character, ActionPerformer = User, ActionTargets = AllTargets, Target = AllTargets, SkillArea = Pivot };
    public enum EventSoundCondition { None, Hit, OnlyIfHit = Hit };
    /// <summary>
    /// Stand and Stop both mean Idle, and CastAnimation means Skill, not Cast.
    /// </summary>
    public enum EventPose { Guard, Attack, Skill, Idle, Walk, Jump, Cast, Sprinkle, Dash, Stand = Idle, Stop = Idle, CastAnimation = Skill };
    public struct EventMovement
    {
        public Direction rotation;
        public int length;
        public int jump;
        public bool turn;
        public int duration;
    }
    /// <summary>
    /// Sixteen distinct values, from Pose = 0 through Message = 15; every later name aliases one of
    /// them. For example, Attack is ApplyDamage (12) and AfflictStatus is Damage (3).
    /// </summary>
    public enum EventType { Pose, Animation, Movement, Damage, DrainDamage, DrainAbsorbtion, Sound, Projectile, Camera, Quit, Shake, Destructible, ApplyDamage, Equip, PopupAnimation, Message,
        // the game's names for these values
        Move = Movement, AfflictStatus = Damage, Drain = DrainDamage, ApplyDrain = DrainAbsorbtion, PlaySoundEffect = Sound,
        CameraMode = Camera, Surrender = Quit, Attack = ApplyDamage, EquipWeapon = Equip, AddAnimation = Animation,
        AddPopupAnimation = PopupAnimation, ShowStageMessage = Message }

}

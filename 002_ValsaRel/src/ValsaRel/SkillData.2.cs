using Microsoft.Xna.Framework;

namespace ValsaRel
{
    public enum SkillCategory {All, WhiteMagic, DarkMagic, GreenMagic, Tech, General, Passive, Class };
    public struct ElementalAffinity
    {
        public Element element;
        public int affinity;
    }
    public enum SkillScope { None, Enemy, Ally, AllyHP0, User, Everyone, Empty };
    public enum EventCharacterIdentification { None, Ally, Enemy };
    public enum EventCondition { None, IsAlive, NoActionOnMap, Trigger };
    public enum EventCameraMode { Target };
    public enum EventTarget { User, AllTargets, RandomTarget, Pivot, None, Character };
    public enum EventSoundCondition { None, Hit };
    public enum EventPose { Guard, Attack, Skill, Idle, Walk, Jump };
    public struct EventMovement
    {
        public Direction rotation;
        public int length;
        public int jump;
        public bool turn;
        public int duration;
    }
    public enum EventType { Pose, Animation, Movement, Damage, DrainDamage, DrainAbsorbtion, Sound, Projectile, Camera, Quit, Shake, Destructible, ApplyDamage, Equip, PopupAnimation, Message }

}

using System;
using Microsoft.Xna.Framework;

namespace ValsaRel
{
    public enum LocationType {Village, Forest, Town, City, Castle, Mountain};
    public struct EnemyData
    {
        public int characterClassId;
        public int level;
    }

    public enum Gender { Male, Female };
    public struct StateChange
    {
        public int id;
        public int fill;
    }

    public struct Learning
    {
        public int skillId;
        public int level;
    }
    public struct ClassMultiplier
    {
        public int classId;
        public double multiplier;
    }
    public struct EquipmentSlotData
    {
        public EquipmentType equipmentType;
        public int equipmentId;
        public string slotName;
    }
    public enum AttackDirection { Back, Front, Side };
    public enum DamageType { Piercing, Slashing, Crushing };
    public enum AreaType { Range, Rotational };
    public enum WeaponCategory { Knuckles, Sword, Axe, Spear, Bow, Staff, Hammer, Knives, All };
    public enum BattleResult { Win, Draw, Loss };
    public enum Direction { Left, Down, Right, Up };
    public enum Direction8 { None, Left, Down, Right, Up, UpLeft, UpRight, DownLeft, DownRight };
    public enum Element { Fire, Ice, Thunder, Water, Earth, Wind, Light, Darkness };
    public enum GameMode { Online, OnlineDev, FreePlay, Campaign, OnlineCampaign };
}

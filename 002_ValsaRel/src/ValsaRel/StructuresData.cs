using System;
using Microsoft.Xna.Framework;

namespace ValsaRel
{
    // The game names the location with a dungeon and a tavern Dungeon; it is the village (the
    // Location menu opens at a completed Village), so the two names share one value.
    public enum LocationType {Village, Forest, Town, City, Castle, Mountain, Dungeon = Village};
    public struct EnemyData
    {
        public int characterClassId;
        public int level;
    }

    public enum Gender { Male, Female };
    /// <summary>
    /// These are structs, so an element taken from a List is a copy. Write the whole value back to
    /// change it.
    /// </summary>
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
    /// <summary>
    /// All follows Pattern (1), so All is 2, Target 3 and Single 4.
    /// </summary>
    public enum AreaType { Range, Rotational,
        // the game's names
        Line = Range, Blink = Rotational, Burst = Range, Pattern = Rotational, All, Target, Single };
    public enum WeaponCategory { Knuckles, Sword, Axe, Spear, Bow, Staff, Hammer, Knives, All,
        // the game's names for these values
        Knuckle = Knuckles, Bare = Knuckles, OneHandedSword = Sword, Polearm = Spear, Gun = Bow, Saxhorn = Staff,
        /// <summary>
        /// weapon_sword follows None, which is 8, so the icon names run from 9 (weapon_sword) to 16
        /// (weapon_katana).
        /// </summary>
        TwoHandedSword = Hammer, Knife = Knives, Any = All, ALL = All, Auto = All, None = All,
        // named after their icon files ("Resources/Icons/Weapons/" + name), so each has a value of its own
        weapon_sword, weapon_polearm, weapon_bow, weapon_gun, weapon_knuckles, weapon_lance, weapon_axe, weapon_katana };
    /// <summary>
    /// Aliases share a value, so ToString of a value cannot tell which name was written.
    /// </summary>
    public enum BattleResult { Win, Draw, Loss, Victory = Win, Defeat = Loss };
    /// <summary>
    /// The compass names are aliases, so Left and West are both 0 and Up and North are both 3.
    /// </summary>
    public enum Direction { Left, Down, Right, Up, West = Left, South = Down, East = Right, North = Up };
    /// <summary>
    /// None takes 0 here, so Direction8.Left is 1 while Direction.Left is 0. A cast between the two
    /// is off by one.
    /// </summary>
    public enum Direction8 { None, Left, Down, Right, Up, UpLeft, UpRight, DownLeft, DownRight };
    public enum Element { Fire, Ice, Thunder, Water, Earth, Wind, Light, Darkness, Dark = Darkness };
    // Party types and battle types. Party.partyTypeNames and GameValues.PARTY_MONEY are indexed by
    // the value: 0 Arcade, 1 Multiplayer, 2 Local, 3 Campaign, 4 Legends; a battle lists the parties
    // of its own type. The online rooms (Utils.IsOnline) play with Multiplayer parties.
    public enum GameMode { Random, OnlineDev, FreePlay, Campaign, Online,
        Quick = Random, MAIN = Random,
        Multiplayer = OnlineDev, ARENA = OnlineDev, Single = OnlineDev, Double = OnlineDev, Triple = OnlineDev,
        HostLocalPlayer = OnlineDev, GuestLocalPlayer = OnlineDev, GuestSpectator = OnlineDev,
        Local = FreePlay, OTHER = FreePlay,
        AI = Campaign, SinglePlayerCampaign = Campaign, Game = Campaign, Adventure = Campaign, SinglePcTutorial = Campaign, Story = Campaign,
        /// <summary>
        /// The battle types follow EXTERNAL, which is 4, so CasualPvP is 5, PracticePvP 6 and
        /// Versus 7.
        /// </summary>
        OnlineCampaign = Online, EXTERNAL = Online,
        // battle types that no party has
        CasualPvP, PracticePvP, Versus };
}

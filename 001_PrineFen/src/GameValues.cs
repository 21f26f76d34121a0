/*
 * Holds the game's shared tuning constants and static tables for action delays, scoring, stat
 * growth and costs, element pairs, and shop and equipment level formulas. The static arrays and
 * lists are not readonly, so a change made through one reference is seen by every other user of
 * GameValues.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using ValsaRel;

namespace PrineFen
{
    class GameValues
    {
        public const int ATTACK_DELAY = 10;
        public const int DEFEND_DELAY = 4;
        public const int SKIP_DELAY = 2;
        public const int EQUIP_DELAY = 4;
        public const int SKILL_DELAY = 15;
        public const int REST_DELAY = 2;

        public const float ATTACK_MPRR = 1f;
        public const float DEFEND_MPRR = 0.25f;
        public const float SKIP_MPRR = 0.5f;
        public const float EQUIP_MPRR = 0.5f;
        public const float SKILL_MPRR = 0f;

        public const double SUPPORT_MULTIPLIER = 0.75;
        public const double DEFEND_MULTIPLIER = 0.65;
        public const double HEIGHT_ADV_MULTIPLIER = 0.05;

        public const int KILL_POINTS = 80;
        public const int TURN_POINTS = -1;
        public const int HIT_POINTS = 4;
        public const int DEAD_ALLY_POINTS = -40;

        public const int M = 9999;
        public const int HEIGHT_UNIT = 8;
        public const int MAX_EQUIPMENT_LEVEL = 99;
        public const int EXP_TO_LEVEL_UP = 30;

        public static int[] PARTY_MONEY = { 2500, 2500, 2500, 2500 };
        /// <summary>
        /// STAT_INCREMENTS and STAT_COSTS have nine entries while STAT_SHORT_NAMES has eleven, so
        /// pairing them by index only reaches the names MaxHP through SPD.
        /// </summary>
        public static int[] STAT_INCREMENTS = { 10, 4, 1, 1, 1, 1, 1, 1, 1 };
        public static float MIN_INCREMENT = 0.03f;
        public static int[] STAT_COSTS = { 5, 5, 8, 8, 8, 8, 10, 10, 40 };
        public static string[] STAT_SHORT_NAMES = { "MaxHP", "MaxMP", "STR", "INT", "ACC", "DEX", "VIT", "RES", "SPD", "WALK", "JUMP" };
        public static string HP_NAME = "HP";
        public static string MP_NAME = "MP";
        public static string GP_NAME = "GP";
        public static float SELL_RATE = 0.5f;
        public static int POINTS_TO_GUP_RATIO = 50;

        public static int[] availableClasses = { 0, 1, 2, 3, 4, 5, 6, 7 };
        public static List<int> unavailableClasses = new List<int>();
        public static List<int> unavailablePartyTypes = new List<int>();
        public static List<int> unavailableCampaignDifficultyLevels = new List<int>();

        /// <summary>
        /// Entries are laid out as adjacent pairs: Water/Fire, Wind/Earth, Ice/Thunder, Dark/Light.
        /// </summary>
        public static Element[] oppositeElements =
        {
            Element.Water, Element.Fire,
            Element.Wind, Element.Earth,
            Element.Ice, Element.Thunder,
            Element.Dark, Element.Light
        };

        /// <summary>
        /// Integer division steps the shop level up once every five location levels: levels 0–4
        /// give 1, and 12 gives 1 + 2 = 3.
        /// </summary>
        public static int LocationToShopLevel(int locationLevel) { return 1 + locationLevel / 5; }
        /// <summary>
        /// Integer division truncates, so character levels below 5 map to equipment level 0 and
        /// level 14 maps to 2.
        /// </summary>
        public static int CharacterToEquipmentLevel(int characterLevel) { return characterLevel / 5; }
    }
}

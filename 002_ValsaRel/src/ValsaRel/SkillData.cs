/*
 * Content record for a skill: costs, powers and per-stat factors, hit rate, elements, inflicted
 * and cured states, range, area, height limits, required weapons and classes, and optional
 * multipliers and tile patterns. The constructor creates every optional list, but it does not
 * create plusStateSet or minusStateSet, which are arrays that the state queries expect to be set.
 * The static comparisons suit List.Sort. The queries scan the two state arrays linearly and use
 * the first entry whose id matches.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace ValsaRel
{
    public class SkillData
    {
        public int id;
        public string name;
        public string iconName;
        [ContentSerializerIgnore]
        public Texture2D icon;
        public string description;
        public SkillScope scope;
        public int sequenceId;
        public int mpCost;
        public int upCost;
        public int level;
        [ContentSerializer(Optional = true)]
        public int power;	// This is replaced by attackF. This is old data
        [ContentSerializer(Optional = true)]
        public int mPower;
        [ContentSerializer(Optional = true)]
        public int weaponCrushPower;
        [ContentSerializer(Optional = true)]
        public int shieldCrushPower;
        [ContentSerializer(Optional = true)]
        public int armorCrushPower;
        [ContentSerializer(Optional = true)]
        public int helmetCrushPower;
        [ContentSerializer(Optional = true)]
        public int destructibleHp;	// Used with crush skills. Scaled with weaponAttack
        public int attackF;
        public int intF;
        public int resistF;
        public int strenghtF;
        public int accuracyF;
        public int speedF;
        public int dexterityF;
        public int vitalityF;
        public int hitRate;
        public int pdefF;
        public int mdefF;
        public int variance;
        public SkillCategory category;
        public Element[] elements;
        public StateChange[] plusStateSet;
        public StateChange[] minusStateSet;
        public AreaType areaType;
        public bool weaponRange;	// Depends on the currently wielded weapon
        public int minRange;
        public int maxRange;
        public int area;
        public int maxHeight;
        public int minHeight;

        // Custom configuration. Undocumented
        [ContentSerializer(Optional = true)]
        public List<Point> targetTiles;
        [ContentSerializer(Optional = true)]
        public List<Point> supportTiles;     // Japanese Version

        [ContentSerializer(Optional = true)]
        public List<WeaponCategory> requiredWeaponType;
        [ContentSerializer(Optional = true)]
        public List<int> requiredClass;
        [ContentSerializer(Optional = true)]
        public float supportMultiplier;
        [ContentSerializer(Optional = true)]
        public float counterattackMultiplier;
        [ContentSerializer(Optional = true)]
        public float backAttackMultiplier;
        [ContentSerializer(Optional = true)]
        public List<ClassMultiplier> classMultipliers = new List<ClassMultiplier>();
        [ContentSerializer(Optional = true)]
        public bool distanceDamageDecay;
        [ContentSerializer(Optional = true)]
        public float mpRecoveryMultiplier;

        /// <summary>
        /// Sorts ascending by id for List.Sort; it returns -1, 1 or 0 instead of subtracting, so
        /// extreme ids cannot overflow.
        /// </summary>
        public static int SortById(SkillData a, SkillData b)
        {
            if (a.id < b.id)
            {
                return -1;
            }
            if (a.id > b.id)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Puts the most expensive skill first: upCost 30 against 10 returns -1, so the skill
        /// costing 30 comes before the other.
        /// </summary>
        public static int SortByUpCostDescending(SkillData a, SkillData b)
        {
            if (a.upCost > b.upCost)
            {
                return -1;
            }
            if (a.upCost < b.upCost)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Gives each optional list an empty instance, so these lists are non-null after
        /// construction.
        /// </summary>
        public SkillData()
        {
	        supportTiles = new List<Point>();
	        targetTiles = new List<Point>();
	        requiredWeaponType = new List<WeaponCategory>();
	        requiredClass = new List<int>();
            classMultipliers = new List<ClassMultiplier>();
        }

        /// <summary>
        /// True when the inflicted set has any entry at all, whatever its id or fill.
        /// </summary>
        public bool InflictsStates()
        {
            return plusStateSet.Length > 0;
        }

        /// <summary>
        /// Checks the inflicted entries first and then the cured ones; true if either array
        /// contains the id.
        /// </summary>
        public bool AffectsState(int id)
        {
            for (int i = 0; i < plusStateSet.Length; i++)
            {
                if (plusStateSet[i].id == id)
                {
                    return true;
                }
            }
            for (int i = 0; i < minusStateSet.Length; i++)
            {
                if (minusStateSet[i].id == id)
                {
                    return true;
                }
            }
            return false;
        }

        public bool CuresState(int id)
        {
            for (int i = 0; i < minusStateSet.Length; i++)
            {
                if (minusStateSet[i].id == id)
                {
                    return true;
                }
            }
            return false;
        }

        public bool InflictsState(int id)
        {
            for (int i = 0; i < plusStateSet.Length; i++)
            {
                if (plusStateSet[i].id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the fill of the first cured entry with this id, or 0 when there is none, so a
        /// cure entry whose fill is 0 reads the same as no entry.
        /// </summary>
        public int StateCureFill(int id)
        {
            for (int i = 0; i < minusStateSet.Length; i++)
            {
                if (minusStateSet[i].id == id)
                {
                    return minusStateSet[i].fill;
                }
            }
            return 0;
        }

        /// <summary>
        /// The same lookup over the inflicted entries; example: with an entry {id 3, fill 50},
        /// asking for 3 gives 50 and asking for 4 gives 0.
        /// </summary>
        public int StateInflictFill(int id)
        {
            for (int i = 0; i < plusStateSet.Length; i++)
            {
                if (plusStateSet[i].id == id)
                {
                    return plusStateSet[i].fill;
                }
            }
            return 0;
        }

        /// <summary>
        /// Offensive when power, mPower or any of the four crush powers is positive, or when the
        /// skill inflicts any state.
        /// </summary>
        public bool IsOffensive()
        {
            return power > 0 || mPower > 0 || weaponCrushPower > 0 || shieldCrushPower > 0 || helmetCrushPower > 0 || armorCrushPower > 0 || plusStateSet.Length > 0;
        }


    }
}

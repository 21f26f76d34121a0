/*
 * Content record for a character class: base stats, HP and MP maxima, walk range and jump, a rank
 * string for each stat, default skills and equipment, state resistances, elemental affinities,
 * usable weapon categories, and flags for magic mastery and flying. It has no behavior, so every
 * value comes from the loaded content.
 */
using System.Collections.Generic;

namespace ValsaRel
{
    public class CharacterClassData
    {
        
	    public int id;
	    public string name;
	    public Gender gender;

	    public int Strength;
	    public int Intelligence;
	    public int Accuracy;
	    public int Dexterity;
	    public int Vitality;
	    public int Resist;
	    public int Speed;
	    
	    public int MaxHP;
	    public int MaxMP;
	    
	    public int WalkRange;
	    public int Jump;
	        	
	    public string StrengthRank;
	    public string IntelligenceRank;
	    public string AccuracyRank;
	    public string DexterityRank;
	    public string VitalityRank;
	    public string ResistRank;
        public string SpeedRank;
        public string MaxHPRank;
        public string MaxMPRank;
        public string WalkRangeRank;
        public string JumpRank;

	    public List<Learning> defaultSkills;
        public List<int> stateResistance;
        public List<ElementalAffinity> elementalAffinities;
        public List<EquipmentSlotData> defaultEquipment;
        public List<WeaponCategory> usableWeapons;
        	    
	    public bool isMagicMaster;
	    public bool isFlying;
	    public int height;

    }
}

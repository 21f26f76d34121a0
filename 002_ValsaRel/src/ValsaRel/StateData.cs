/*
 * Content record for a status effect: identity, animation and icon, duration, behavior flags and
 * per-stat modifiers. The constructor sets every flag false, hpDamageRate to 0 and every modifier
 * to 100. Because those fields are optional, an entry that leaves one out keeps the constructor's
 * value. The icon texture is excluded from content serialization.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ValsaRel
{
    public class StateData
    {
        /// <summary>
        /// Runs before content fields are applied, which is what makes these values the defaults.
        /// </summary>
        public StateData()
        {
            // Defaults
            cannotUseSkills = false;
            hpDamageRate = 0;
            doom = false;
            berserk = false;
            chaos = false;
            infective = false;
            curse = false;
            strengthF = 100;
            intelligenceF = 100;
            resistF = 100;
            speedF = 100;
            dexterityF = 100;
            accuracyF = 100;
            vitalityF = 100;
            maxHpF = 100;
            maxMpF = 100;
            hitRateF = 100;
            walkRangeF = 100;
            jumpRangeF = 100;
        }
   
        public int id;
        public string name;
        public int animationId;
        public string iconName;
        /// <summary>
        /// Skipped by the content serializer, so only iconName comes from content.
        /// </summary>
        [ContentSerializerIgnore]
        public Texture2D icon;
        public int duration;		// -1: Undefined 0: No Duration
        public bool shockRelease;
    
        [ContentSerializer(Optional = true)]
        public bool cannotUseSkills;
        [ContentSerializer(Optional = true)]
        public int hpDamageRate;		// % character's max HP as DMG / Turn
        [ContentSerializer(Optional = true)]
        public bool doom;	// Reset the unit's ATB after N turns
        [ContentSerializer(Optional = true)]
        public bool berserk;	// Force unit to use regular attack towards the nearest enemy
        [ContentSerializer(Optional = true)]
        public bool chaos;	// Changes unit's command in combat
        [ContentSerializer(Optional = true)]
        public bool infective;	// When fulfilled (defeat) spreads to adjacent units (if within duration time).
        [ContentSerializer(Optional = true)]
        public bool curse;	// Intelligence and resistance're disabled.

        // Statistics modifiers
        [ContentSerializer(Optional = true)]
        public int strengthF;
        [ContentSerializer(Optional = true)]
        public int intelligenceF;
        [ContentSerializer(Optional = true)]
        public int resistF;
        [ContentSerializer(Optional = true)]
        public int speedF;
        [ContentSerializer(Optional = true)]
        public int dexterityF;
        [ContentSerializer(Optional = true)]
        public int accuracyF;
        [ContentSerializer(Optional = true)]
        public int vitalityF;
        [ContentSerializer(Optional = true)]
        public int maxHpF;
        [ContentSerializer(Optional = true)]
        public int maxMpF;
        [ContentSerializer(Optional = true)]
        public int hitRateF;
        [ContentSerializer(Optional = true)]
        public int walkRangeF;
        [ContentSerializer(Optional = true)]
        public int jumpRangeF;

        /// <summary>
        /// Not marked optional, unlike the modifier and flag fields above it.
        /// </summary>
        public string description;
    }
}

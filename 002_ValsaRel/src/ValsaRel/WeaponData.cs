/*
 * Adds weapon-only data to an equipment item: category, icon name, sequence id, attack and
 * variance, range and height limits, elements, state changes, and flags for jump attacks and two
 * hands.
 */
namespace ValsaRel
{
    public class WeaponData : EquipmentItemData
    {
        public WeaponCategory category;
        public string iconName;
        public int sequenceId;
        public int attack;
        public int variance;
        public int maxRange;
        public int minRange;
        public int maxHeight;
        public int minHeight;
        public bool jumpAttack;
        public Element[] elements;
        public StateChange[] stateChanges;
        public bool twoHands;
        

        /// <summary>
        /// Returns the fill of the first state change with this id, or 0 when none matches.
        /// </summary>
        public int StateChangeFill(int stateId)
        {
            for (int i = 0; i < stateChanges.Length; i++)
            {
                if (stateChanges[i].id == stateId)
                {
                    return stateChanges[i].fill;
                }
            }
            return 0;
        }
    }
}

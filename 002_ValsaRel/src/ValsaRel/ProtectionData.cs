/*
 * Protective equipment with defense values, elemental affinities and state-change lists.
 */
using System.Collections.Generic;


namespace ValsaRel
{
    public class ProtectionData : EquipmentItemData
    {
        public int pdef;
        public int mdef;
        public int eva;
        public List<ElementalAffinity> elementalAffinities;
        /// <summary>
        /// Returns the affinity of the first matching entry, or 100 when the element isn't listed;
        /// a null list throws.
        /// </summary>
        public int ElementalDamageFactor(Element element)
        {
            for (int i = 0; i < elementalAffinities.Count; i++)
                if (elementalAffinities[i].element == element)
                    return elementalAffinities[i].affinity;
            return 100;
        }
        public List<StateChange> stateChangeProtection;
        public List<StateChange> autoStateChanges;
        /// <summary>
        /// Same kind of scan over stateChangeProtection, returning the fill of the first match, or
        /// 0 when the id isn't listed.
        /// </summary>
        public int StateResistance(int id)
        {
            for (int i = 0; i < stateChangeProtection.Count; i++)
                if (stateChangeProtection[i].id == id)
                    return stateChangeProtection[i].fill;
            return 0;
        }
        public string iconName;

    }
}

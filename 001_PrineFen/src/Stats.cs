/*
 * Holds sixteen integer stats and three integer lists; copies of the struct share those same list
 * instances.
 */
using System.Collections.Generic;

namespace PrineFen{
    struct Stats
    {

        public int Attack, MDef, PDef, Strength, Dexterity, Speed, Intelligence, Resist, Accuracy, Vitality, MaxHP, MaxMP, WalkRange, Jump, Eva, HitRate;
        public List<int> elementalAffinity;
        public List<int> stateResistance;
        public List<int> selfStatesIds;
    }
}

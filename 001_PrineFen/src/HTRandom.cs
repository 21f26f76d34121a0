/*
 * Seeded Random whose count field tallies every call to the one-argument Next overload.
 */
using System;

namespace PrineFen
{
    public class HTRandom:Random
    {
        public int count=0;

        public override int Next(int maxValue)
        {
            count++;
            return base.Next(maxValue);
        }

        public HTRandom(int seed) : base(seed)
        {
        }
    }
}

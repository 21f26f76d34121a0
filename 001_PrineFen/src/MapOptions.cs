using System.Collections.Generic;

namespace PrineFen
{
    /// <summary>
    /// The display options of one map, copied from the player's GameOptions so that changing them
    /// in battle leaves the player's settings alone. The accessors read options by list position.
    /// </summary>
    public class MapOptions
    {
        public List<Option> options;

        public int Names { get { return options[0].value; } }
        public int SeeThrough { get { return options[1].value; } }
        public int CharacterHud { get { return options[2].value; } }

        public MapOptions(GameOptions gameOptions)
        {
            options = new List<Option>();
            foreach (Option o in new Option[] { gameOptions.options[3], gameOptions.options[4], gameOptions.options[5] })
                options.Add(new Option(o.name, o.items, o.value));
        }
    }
}

/*
 * Holds the player's settings as an ordered list of Option entries, each a number in a range, a
 * choice from a list, or free text. Init fills the list with defaults, and the typed properties
 * read entries by fixed position, so they depend on that order. Import copies values from another
 * GameOptions by matching option names, leaving unmatched entries unchanged.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace PrineFen
{
    public class GameOptions
    {
        /// <summary>
        /// Empty until Init runs, so reading any property before that throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public List<Option> options;
        public bool displayCampaignHelp;
        public bool displaySetupHelp;
        public bool displayMainMenuHelp;

        public List<Microsoft.Xna.Framework.Input.Keys> keys;

        /// <summary>
        /// Each property reads a fixed position in options, so reordering the list in Init changes
        /// what every property returns.
        /// </summary>
        public int FullScreen { get { return options[0].value; } }
        public int MusicVolume { get { return options[1].value; } }
        public int EffectsVolume { get { return options[2].value; } }
        public int Names { get { return options[3].value; } }
        public int SeeThrough { get { return options[4].value; } }
        public int CharacterHud { get { return options[5].value; } }
        public int KeyRepeatSpeed { get { return options[6].value; } }
        public int MovementSpeed { get { return options[7].value; } }
        public int Mouse { get { return options[8].value; } }

        public void Init() // Inits the options
        {
            options = new List<Option> {
                new Option("FullScreen", new List<string> { "Off", "On" }, 0),
                new Option("Music Volume", 0, 20, 5),
                new Option("Effects Volume", 0, 20, 5),
                new Option("Names", new List<string> { "Off", "Small", "Large" }, 0),
                new Option("See Through", new List<string> { "Off", "Semi", "Semi-all", "On" }, 1),
                new Option("Character Hud", new List<string> { "Off", "Semi", "On" }, 2),
                new Option("Key Repeat Speed", 1, 5, 3),
                new Option("Movement Speed", 1, 4, 3),
                new Option("Mouse", new List<string> { "Off", "On" }, 1) 
            };
        }

        public GameOptions()
        {
            options = new List<Option>();
            displayCampaignHelp = true;
            displaySetupHelp = true;
            displayMainMenuHelp = true;

            keys = new List<Keys>();
        }

        /// <summary>
        /// Matching is by name for every pair, so options absent from the imported set keep their
        /// current values and a later duplicate name wins.
        /// </summary>
        public void Import(GameOptions importedOptions)
        {
            for (int i = 0; i < this.options.Count; i++)
            {
                for (int j = 0; j < importedOptions.options.Count; j++)
                {
                    if (this.options[i].name == importedOptions.options[j].name)
                    {
                        this.options[i].value = importedOptions.options[j].value;
                        this.options[i].stringValue = importedOptions.options[j].stringValue;
                    }
                }
            }

            this.displayCampaignHelp = importedOptions.displayCampaignHelp;
            this.displaySetupHelp = importedOptions.displaySetupHelp;
            this.displayMainMenuHelp = importedOptions.displayMainMenuHelp;
            // The imported list object itself is assigned, so both instances share one keys list
            // afterwards.
            this.keys = importedOptions.keys;
        }
    }

    public class Option
    {
        public string name;
        public OptionType optionType;
        public int min, max, value;
        public List<string> items;

        public string stringValue;

        /// <summary>
        /// Excluded from XNA content serialization; it produces display text: the number, the
        /// chosen list item, the raw string, or one asterisk per character for passwords, e.g.
        /// "abc" becomes "***".
        /// </summary>
        [ContentSerializerIgnore]
        public string StringValueView
        {
            get { switch (optionType)
                {
                    case OptionType.Numeric: return value.ToString();
                    case OptionType.StringList: return items[value];
                    case OptionType.String: return stringValue; 
                    case OptionType.Password: string s = ""; for (int i = 0; i < stringValue.Length; i++) { s += "*"; } return s;
                }
                return "";
            }
        }

        public Option() { }
        /// <summary>
        /// Numeric option; value is set without checking that it lies between min and max.
        /// </summary>
        public Option(string name, int min, int max, int defaultValue)
        {
            this.optionType = OptionType.Numeric;
            this.name = name;
            this.min = min;
            this.max = max;
            this.value = defaultValue;
        }

        public Option(string name, List<string> items, int defaultIndex)
        {
            this.optionType = OptionType.StringList;
            this.name = name;
            // The list is copied and max becomes the last item index, e.g. four items give a range
            // of 0 to 3.
            this.items = new List<string>(items);
            this.min = 0;
            this.max = items.Count - 1;
            this.value = defaultIndex;
        }

        public Option(string name, string defaultString, OptionType optionType)
        {
            // Text option; min, max and value stay 0.
            this.optionType = optionType;
            this.name = name;
            this.stringValue = defaultString;
        }

        /// <summary>
        /// Steps clamp at the bounds, e.g. a volume at 20 stays 20 after Plus.
        /// </summary>
        public void Plus() { value = Math.Min(value + 1, max); }
        public void Minus() { value = Math.Max(value - 1, min); }
    }
}

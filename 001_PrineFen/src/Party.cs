/*
 * Party is a game component that holds a group of characters, its gold and an inventory of weapons
 * and protections. It is built either from save data, where characters and equipment are rebuilt
 * through the game's database, or fresh, with a random name and starting gold that depends on the
 * game mode. The query methods gather equipment from both the inventory and the characters'
 * equipment slots. AllWeapons and AllProtections return the same reused list each time, so a later
 * call overwrites an earlier result. A battle runs BattleInit, then CreateBattleReserves (which
 * takes unselected characters out of `characters`), then BattleEnd (which puts them back);
 * IsDefeated reads the surrender flag and the HP of the characters still in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;
using BelveVik;

namespace PrineFen
{
    public class Party : GameComponent
    {
        public static string[] partyTypeNames = new string[]
        {
            "Arcade",
            "Multiplayer",
            "Local",
            "Campaign",
            "Legends"
        };

        public int id;
        public string name;
        public GameMode type;
        public string iconName;
        public Texture2D icon;
        public int gold;
        /// <summary>
        /// Scratch buffers that AllWeapons and AllProtections clear and refill on every call;
        /// callers receive these same list instances, not copies.
        /// </summary>
        List<Weapon> allWeapons = new List<Weapon>();
        List<Protection> allProtections = new List<Protection>();
        public Inventory inventory;
        public int battlePoints;
        /// <summary>
        /// Set by Surrender, cleared by BattleInit, and checked first by IsDefeated.
        /// </summary>
        private bool surrendered;

        public List<Character> characters = new List<Character>();
        /// <summary>
        /// Holds the characters not selected for battle, from CreateBattleReserves until BattleEnd
        /// appends them back to `characters`.
        /// </summary>
        private List<Character> reserveCharacters = new List<Character>();
        public PartyControl partyControl;
        public Alliance alliance;
        public Player player;

        /// <summary>
        /// Characters go through AddCharacter so that each one gets its party back-reference.
        /// Inventory items are rebuilt from database entries looked up by the saved ids.
        /// </summary>
        public Party(PartySavedata data, Game game)
            : base(game)
        {
            name = data.name;
            id = data.id;
            gold = data.gold;
            type = data.type;
            foreach (CharacterSavedata characterSaveData in data.characterDataList)
            {
                Character character = new Character(game, characterSaveData);
                AddCharacter(character);
            }
            iconName = data.iconName;
            partyControl = data.partyControl;
            inventory = new Inventory();
            for (int i = 0; i < data.equipmentItemSavedataList.Count; i++)
            {
                EquipmentItemSavedata equipment = data.equipmentItemSavedataList[i];
                // Any saved item whose type is not Weapon is rebuilt as a Protection.
                if (equipment.equipmentType == EquipmentType.Weapon)
                {
                    // Game must be an Hartacon instance or this cast throws.
                    inventory.Add(new Weapon(((Hartacon)Game).db.WeaponData(equipment.id), Game));
                }
                else
                {
                    inventory.Add(new Protection(((Hartacon)Game).db.ProtectionData(equipment.id), Game));
                }
            }
        }

        /// <summary>
        /// Creates an empty party with no characters. The name is drawn from db.partyNames at a
        /// random index in [0, Count). Starting gold is PARTY_MONEY read at the mode's integer
        /// value, so a mode whose value is 2 reads PARTY_MONEY[2].
        /// </summary>
        public Party(HTRandom rng, GameMode type, Game game)
            : base(game)
        {
            this.type = type;
            inventory = new Inventory();
            name = name = ((Hartacon)Game).db.partyNames[rng.Next(((Hartacon)Game).db.partyNames.Count)];
            iconName = "Party Default Icon";
            gold = GameValues.PARTY_MONEY[(int)type];
        }

        public void LoadContent(ContentManager content)
        {
            // With the default icon name set by the fresh constructor, this loads
            // "Resources/Icons/Parties/Party Default Icon".
            icon = content.Load<Texture2D>("Resources/Icons/Parties/" + iconName);
        }

        /// <summary>
        /// Matches on id rather than on reference, so a separate Character object with the same id
        /// also counts as a member.
        /// </summary>
        public bool HasCharacter(Character c)
        {
            foreach (Character character in characters)
            {
                if (c.id == character.id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does not check for duplicates; adding the same character twice puts it in the list
        /// twice.
        /// </summary>
        public void AddCharacter(Character character)
        {
            characters.Add(character);
            character.party = this;
        }

        /// <summary>
        /// Serializes only the characters in `characters`, so any characters moved to reserves
        /// during a battle are not included.
        /// </summary>
        public List<CharacterSavedata> GetCharacterDataList()
        {
            List<CharacterSavedata> toReturn = new List<CharacterSavedata>();
            foreach (Character character in characters)
            {
                CharacterSavedata characterSaveData = new CharacterSavedata(character);
                toReturn.Add(characterSaveData);
            }
            return toReturn;
        }

        public void InitializeCharacters(Game game)
        {
            foreach (Character character in characters)
            {
                character.Initialize();
            }
        }

        /// <summary>
        /// Returns the first character that has a slot of the item's type holding this exact
        /// object, compared by reference. A null item, or an item held by nobody, gives null.
        /// </summary>
        public Character WhichCharacterEquips(EquipmentItem equipmentObject)
        {
            if (equipmentObject == null)
                return null;
            foreach (Character character in characters)
            {

                foreach (EquipmentSlot equipmentSlot in character.equipmentSlots)
                {
                    if (equipmentObject.EquipmentType() == equipmentSlot.equipType && equipmentSlot.equippedObject == equipmentObject)
                    {
                        return character;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Slot 0 is treated as the weapon slot, and its content is cast to Weapon. Inventory
        /// weapons come first in the result, then equipped weapons in character order.
        /// </summary>
        public List<Weapon> AllWeapons()
        {
            allWeapons.Clear();
            allWeapons.AddRange(inventory.Weapons);
            foreach (Character character in characters)
            {
                if (character.equipmentSlots[0].equippedObject != null)
                {
                    allWeapons.Add((Weapon)character.equipmentSlots[0].equippedObject);
                }
            }
            return allWeapons;
        }

        /// <summary>
        /// WeaponCategory.Any matches every weapon; otherwise only weapons of that exact category
        /// are included, from both the inventory and slot 0.
        /// </summary>
        public List<Weapon> AllWeapons(WeaponCategory weaponCategory)
        {
            allWeapons.Clear();
            foreach (Weapon weapon in inventory.Weapons)
            {
                if (weaponCategory == WeaponCategory.Any || weapon.Category == weaponCategory)
                {
                    allWeapons.Add(weapon);
                }
            }
            foreach (Character character in characters)
            {
                if (character.equipmentSlots[0].equippedObject != null)
                {
                    if (weaponCategory == WeaponCategory.Any || ((Weapon)character.equipmentSlots[0].equippedObject).Category == weaponCategory)
                    {
                        allWeapons.Add((Weapon)character.equipmentSlots[0].equippedObject);
                    }
                }
            }
            return allWeapons;
        }

        /// <summary>
        /// Combines the inventory protections of the given type with every matching protection that
        /// a character is wearing.
        /// </summary>
        public List<Protection> AllProtections(EquipmentType equipmentType)
        {
            allProtections.Clear();
            foreach (Protection protection in inventory.GetProtections(equipmentType))
            {
                allProtections.Add(protection);
            }
            foreach (Character character in characters)
            {
                foreach (Protection protection in character.Protections)
                {
                    if (protection.EquipmentType() == equipmentType)
                    {
                        allProtections.Add(protection);
                    }
                }
            }
            return allProtections;
        }

        /// <summary>
        /// Counts every copy the party owns, including equipped ones; for example, two in the
        /// inventory plus one worn gives 3. The weapon branch goes through AllWeapons, so it also
        /// replaces that method's shared list.
        /// </summary>
        public int AmountInStorage(EquipmentItemData data)
        {
            int amount = 0;
            if (data.type == EquipmentType.Weapon)
            {
                foreach (Weapon weapon in AllWeapons())
                {
                    if (weapon.id == ((WeaponData)data).id)
                        amount++;
                }
            }
            else
            {
                amount = inventory.Amount(data);
                foreach (Character character in characters)
                {
                    foreach (Protection protection in character.Protections)
                    {
                        if (protection.id == data.id)
                            amount++;
                    }
                }
            }
            return amount;
        }

        /// <summary>
        /// Repairs only the items held in the inventory; this method does not touch equipped items.
        /// </summary>
        public void BattleInit()
        {
            surrendered = false;
            battlePoints = 0;
            foreach (Weapon weapon in inventory.Weapons)
            {
                weapon.Repair();
            }
            foreach (Protection protection in inventory.Protections)
            {
                protection.Repair();
            }
        }

        public void Surrender()
        {
            surrendered = true;
        }

        /// <summary>
        /// Unselected characters are collected first and removed afterwards, because removing from
        /// `characters` inside its own foreach would throw. Reserves are cleared before they are
        /// refilled.
        /// </summary>
        public void CreateBattleReserves()
        {
            List<Character> remove = new List<Character>();
            foreach (Character character in characters)
            {
                if (!character.selectedForBattle)
                    remove.Add(character);
            }
            reserveCharacters.Clear();
            foreach (Character character in remove)
            {
                characters.Remove(character);
                reserveCharacters.Add(character);
            }
        }

        /// <summary>
        /// BattleEnd runs only on the characters that fought, before the reserves are appended.
        /// After this call the list holds the fighters first, then the reserves.
        /// </summary>
        public void BattleEnd(BattleOptions battleOptions)
        {
            foreach (Character character in characters)
            {
                character.BattleEnd(battleOptions);
            }
            characters.AddRange(reserveCharacters);
            foreach (EquipmentItem equipment in inventory.Weapons)
            {
                equipment.Repair();
            }
            foreach (EquipmentItem equipment in inventory.Protections)
            {
                equipment.Repair();
            }
        }

        /// <summary>
        /// True only for the four human player slots; IsLocal below also accepts AI.
        /// </summary>
        public static bool IsLocalPlayer(PartyControl pc)
        {
            return (pc == PartyControl.Player1 ||
                pc == PartyControl.Player2 ||
                pc == PartyControl.Player3 ||
                pc == PartyControl.Player4);
        }

        public static bool IsLocal(PartyControl pc)
        {
            return (pc == PartyControl.Player1 ||
                pc == PartyControl.Player2 ||
                pc == PartyControl.Player3 ||
                pc == PartyControl.Player4 ||
                pc == PartyControl.AI);
        }

        /// <summary>
        /// A party counts as defeated if it surrendered, if it has no characters, or if every
        /// character has HP of 0 or less. Once CreateBattleReserves has run, only the selected
        /// characters are checked.
        /// </summary>
        public bool IsDefeated()
        {
            if (surrendered)
                return true;
            if (characters.Count == 0)
                return true;
            foreach (Character character in characters)
            {
                if (character.HP > 0)
                    return false;
            }
            return true;
        }

        public bool HasSurrendered()
        {
            return surrendered;
        }

        /// <summary>
        /// Adds up the levels of only the characters selected for battle; a party with none
        /// selected gives 0.
        /// </summary>
        public float PartyLevel()
        {
            float level = 0f;
            foreach (Character character in characters)
            {
                if(character.selectedForBattle)
                    level += character.level;
            }
            return level;
        }
    }
}

/*
 * Copies a character's progress, stat additions, equipment, action skills, elemental affinities
 * and battle status into plain fields, and moves them through a NetMessage. The Character
 * constructor takes a snapshot, while Serialize and Deserialize must keep one field order, because
 * the reader goes by position alone. Each list goes out as a count followed by its entries, with
 * the battle status last. Location and the room protocol build Character objects from such copies
 * with new Character(game, savedata).
 */
using BelveVik;
namespace PrineFen {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using ValsaRel;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;

    /// <summary>
    /// Character data for saving and for network messages.
    /// </summary>
    public class CharacterSavedata
    {
        public int id;
        public string name;
        public int classId;
        public int rank;
        public int level;
        public int exp, up;
        public float hpPlus, mpPlus, strenghtPlus, magicPlus, resistPlus, accuracyPlus, dexterityPlus, speedPlus, vitalityPlus;
        public float maxHpRankBonus, maxMpRankBonus, strengthRankBonus, intelligenceRankBonus, resistRankBonus, accuracyRankBonus, dexterityRankBonus, speedRankBonus, vitalityRankBonus;
        /// <summary>
        /// Holds the weapon, if any, and every protection, each entry carrying id, health and
        /// equipment type.
        /// </summary>
        public List<EquipmentItemSavedata> equipmentItemSavedataList;
        /// <summary>
        /// Action-category skill ids only, as taken by the Character constructor.
        /// </summary>
        public List<int> skills;
        public BattleStatusSavedata battleStatusSavedata;
        public List<ElementalAffinity> elementalAffinities;
        public bool selectedForBattle;

        public CharacterSavedata()
        {
            // Created here because Deserialize fills this object in place and never creates one.
            battleStatusSavedata = new BattleStatusSavedata();
        }

        public CharacterSavedata(Character character)
        {
            this.id = character.id;
            this.name = character.name;
            this.classId = character.characterClass.id;
            this.rank = character.rank;
            this.level = character.level;
            this.exp = character.exp;
            this.up = character.up;
            this.hpPlus = character.maxHpPlus;
            this.mpPlus = character.maxMpPlus;
            this.strenghtPlus = character.strengthPlus;
            this.magicPlus = character.intelligencePlus;
            this.resistPlus = character.resistPlus;
            this.accuracyPlus = character.accuracyPlus;
            this.dexterityPlus = character.dexterityPlus;
            this.speedPlus = character.speedPlus;
            this.vitalityPlus = character.vitalityPlus;
            this.maxHpRankBonus = character.maxHpRankBonus;
            this.maxMpRankBonus = character.maxMpRankBonus;
            this.strengthRankBonus = character.strengthRankBonus;
            this.intelligenceRankBonus = character.intelligenceRankBonus;
            this.resistRankBonus = character.resistRankBonus;
            this.accuracyRankBonus = character.accuracyRankBonus;
            this.dexterityRankBonus = character.dexterityRankBonus;
            this.speedRankBonus = character.speedRankBonus;
            this.vitalityRankBonus = character.vitalityRankBonus;
            // The new List copies the ids, so this snapshot does not follow later changes to the
            // character's skills.
            this.skills = new List<int>(character.SkillIds(SkillCategory.Action));
            this.equipmentItemSavedataList = new List<EquipmentItemSavedata>();
            // A weapon id of 0 or less is left out, so the list may hold no weapon at all;
            // protections are added without such a check.
            if (character.Weapon.id > 0)
            {
                this.equipmentItemSavedataList.Add(new EquipmentItemSavedata(character.Weapon.id, character.Weapon.health, character.Weapon.EquipmentType()));
            }
            foreach (Protection protection in character.Protections)
            {
                this.equipmentItemSavedataList.Add(new EquipmentItemSavedata(protection.id, protection.health, protection.EquipmentType()));
            }
            this.battleStatusSavedata = new BattleStatusSavedata(character.battleStatus);
            // A separate list, so adding or removing affinities on the character later does not
            // change this one.
            this.elementalAffinities = new List<ElementalAffinity>(character.elementalAffinities);
            this.selectedForBattle = character.selectedForBattle;
        }
        /// <summary>
        /// Write this Character data into a message.
        /// </summary>
        /// <param name="msg"></param>
        public void Serialize(NetMessage msg)
        {
            // Field order here must match Deserialize read for read; the nine rank bonus floats
            // are neither written here nor read back.
            msg.Write(id);
            msg.Write(name);
            msg.Write(classId);
            msg.Write(rank);
            msg.Write(level);
            msg.Write(exp);
            msg.Write(up);
            msg.Write(hpPlus);
            msg.Write(mpPlus);
            msg.Write(strenghtPlus);
            msg.Write(magicPlus);
            msg.Write(resistPlus);
            msg.Write(accuracyPlus);
            msg.Write(dexterityPlus);
            msg.Write(speedPlus);
            msg.Write(vitalityPlus);

            // Each list is prefixed by its count so the reader knows how many entries follow.
            msg.Write(equipmentItemSavedataList.Count);
            foreach (EquipmentItemSavedata equipment in equipmentItemSavedataList)
            {
                equipment.Serialize(msg);
            }

            msg.Write(skills.Count);
            foreach (int skillId in skills)
            {
                msg.Write(skillId);
            }

            msg.Write(elementalAffinities.Count);
            foreach (ElementalAffinity ea in elementalAffinities)
            {
                // The element goes out as its int value and is cast back to Element on read.
                msg.Write((int)ea.element);
                msg.Write(ea.affinity);
            }

            // Battle status comes last, matching the final read in Deserialize.
            battleStatusSavedata.Serialize(msg);
        }

        /// <summary>
        /// Read this Character's data from a message.
        /// </summary>
        /// <param name="inc"></param>
        public void Deserialize(NetMessage inc)
        {
            // Reads in exactly the order Serialize writes; a change on one side shifts every later
            // read.
            id = inc.ReadInt32();
            name = inc.ReadString();
            classId = inc.ReadInt32();
            rank = inc.ReadInt32();
            level = inc.ReadInt32();
            exp = inc.ReadInt32();
            up = inc.ReadInt32();
            hpPlus = inc.ReadFloat();
            mpPlus = inc.ReadFloat();
            strenghtPlus = inc.ReadFloat();
            magicPlus = inc.ReadFloat();
            resistPlus = inc.ReadFloat();
            accuracyPlus = inc.ReadFloat();
            dexterityPlus = inc.ReadFloat();
            speedPlus = inc.ReadFloat();
            vitalityPlus = inc.ReadFloat();

            // Fresh lists replace any old ones, so entries from an earlier read are not kept.
            equipmentItemSavedataList = new List<EquipmentItemSavedata>();
            int equipmentItemSavedataNum = inc.ReadInt32();
            // Stops at the written count or at the message Length, whichever is smaller; a count
            // of 0 or less adds nothing.
            for (int i = 0; i < equipmentItemSavedataNum && i < inc.Length; i++)
            {
                EquipmentItemSavedata equipItemSave = new EquipmentItemSavedata();
                equipItemSave.Deserialize(inc);
                equipmentItemSavedataList.Add(equipItemSave);
            }

            skills = new List<int>();
            int skillCount = inc.ReadInt32();
            for (int i = 0; i < skillCount && i < inc.Length; i++)
            {
                skills.Add(inc.ReadInt32());
            }

            elementalAffinities = new List<ElementalAffinity>();
            int eleaffCount = inc.ReadInt32();
            for (int i = 0; i < eleaffCount && i < inc.Length; i++)
            {
                ElementalAffinity eleaff = new ElementalAffinity();
                eleaff.element = (Element)inc.ReadInt32();
                eleaff.affinity = inc.ReadInt32();
                elementalAffinities.Add(eleaff);
            }

            // Relies on battleStatusSavedata already existing, which the parameterless constructor
            // ensures.
            battleStatusSavedata.Deserialize(inc);
        }
    }

}

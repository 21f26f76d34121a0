using System.Collections.Generic;
using BelveVik;
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// A weapon owned by a party or character: its WeaponData from the database plus its own wear.
    /// </summary>
    public class Weapon : EquipmentItem
    {
        WeaponData data;

        public Weapon(WeaponData data, Game game) : base(game)
        {
            this.data = data;
            id = data.id;
            // New items start at full health.
            health = 4;
        }

        public override Texture2D Icon { get { return data.icon; } }
        public WeaponCategory Category { get { return data.category; } }
        public int Attack { get { return data.attack; } }
        public int Variance { get { return data.variance; } }
        public int MaxAttackHeight { get { return data.maxHeight; } }
        public int MinAttackHeight { get { return data.minHeight; } }
        public bool JumpAttack { get { return data.jumpAttack; } }
        public Element[] Elements { get { return data.elements; } }
        public int sequenceId { get { return data.sequenceId; } }
        public List<StateChange> StateChanges { get { return new List<StateChange>(data.stateChanges); } }

        /// <summary>
        /// Hit rates are percentages and weapon data has no accuracy of its own, so every weapon
        /// hits at 100 before states, skills and evasion scale it.
        /// </summary>
        public int HitRate { get { return 100; } }

        public override string Name() { return data.name; }
        public override EquipmentType EquipmentType() { return data.type; }
        public override int Price() { return data.price; }
        public override int MaxHpPlus() { return data.maxHPPlus; }
        public override int MaxMpPlus() { return data.maxMPPlus; }
        public override int StrenghtPlus() { return data.strenghtPlus; }
        public override int IntelligencePlus() { return data.intelligencePlus; }
        public override int AccuracyPlus() { return data.accuracyPlus; }
        public override int ResistPlus() { return data.resistPlus; }
        public override int DexterityPlus() { return data.dexterityPlus; }
        public override int SpeedPlus() { return data.speedPlus; }
        public override int VitalityPlus() { return data.vitalityPlus; }
        public override string Description() { return data.description; }

        /// <summary>
        /// Id then health, as EquipmentItemSavedata writes them; the data is looked up again by id.
        /// </summary>
        public override void Serialize(NetMessage msg)
        {
            msg.Write(id);
            msg.Write(health);
        }

        public override void Deserialize(NetMessage inc)
        {
            id = inc.ReadInt32();
            health = inc.ReadInt32();
            data = ((Hartacon)Game).db.WeaponData(id);
        }
    }
}

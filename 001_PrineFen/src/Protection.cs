using System.Collections.Generic;
using BelveVik;
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// A shield, armor, helmet, boots or accessory: its ProtectionData from the database plus its
    /// own wear.
    /// </summary>
    public class Protection : EquipmentItem
    {
        ProtectionData data;

        public Protection(ProtectionData data, Game game) : base(game)
        {
            this.data = data;
            id = data.id;
            // New items start at full health.
            health = 4;
        }

        public override Texture2D Icon { get { return data.icon; } }
        public int PDef { get { return data.pdef; } }
        public int MDef { get { return data.mdef; } }
        public int Eva { get { return data.eva; } }

        public int WalkRangePlus() { return data.walkRangePlus; }
        public int JumpPlus() { return data.jumpPlus; }
        public List<StateChange> AutoStateChanges() { return data.autoStateChanges; }

        /// <summary>
        /// Damage percentage for the element, 100 when the data lists no affinity for it.
        /// </summary>
        public int ElementalAffinity(Element element) { return data.ElementalDamageFactor(element); }
        public int StateResistance(int id) { return data.StateResistance(id); }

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
            data = ((Hartacon)Game).db.ProtectionData(id);
        }
    }
}

/*
 * Abstract base for one piece of equipment that is also a game component. Subclasses supply the
 * name, type, price, per-stat bonuses, description, icon, and network serialization through
 * NetMessage. The base only tracks durability in health: exactly 0 counts as broken, and Repair
 * sets it back to 4.
 */
using BelveVik;
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    public abstract class EquipmentItem:GameComponent
    {
        //member atributes
        public int id;
        public int health;//max=4

        public abstract Texture2D Icon { get; }

        public EquipmentItem(Game game) : base(game)
        {
        }

        public abstract string Name();
        public abstract EquipmentType EquipmentType();
        public abstract int Price();
        public abstract int MaxHpPlus();
        public abstract int MaxMpPlus();
        public abstract int StrenghtPlus();
        public abstract int IntelligencePlus();
        public abstract int AccuracyPlus();
        public abstract int ResistPlus();
        public abstract int DexterityPlus();
        public abstract int SpeedPlus();
        public abstract int VitalityPlus();
        public abstract string Description();

        public bool IsBroken()
        {
            return health == 0;
        }

        public void Repair()
        {
            health = 4;
        }

        public abstract void Serialize(NetMessage msg);

        public abstract void Deserialize(NetMessage inc);
    }
}

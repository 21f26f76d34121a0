using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ValsaRel
{
    /// <summary>
    /// Base for WeaponData, which adds the combat fields.
    /// </summary>
    public class EquipmentItemData
    {
        static public string[] EquipmentTypeNames =
        {
	        "Weapon",
	        "Shield",
	        "BodyArmor",
	        "Helmet",
	        "Boots",
	        "Accessory"
        };
	    
	    public EquipmentType type;
	    public string name;
	    public string description;
	    public int price;
	    public int strenghtPlus;
	    public int intelligencePlus;
	    public int resistPlus;
	    public int speedPlus;
	    public int dexterityPlus;
	    public int accuracyPlus;
	    public int vitalityPlus;
	    public int maxHPPlus;
	    public int maxMPPlus;
	    public int walkRangePlus;
	    public int jumpPlus;
	    public int treasureLevel;		// 0:NoBonus, 1: x1.8, 2: x2.0,
						    // 3: x2.33, 4: x3.0,
						    // 5: x4.0,  6: x5.0,
						    // 7: x6.0,  8: x7.5
	    public int treasureChance;	// [0, 100]
	    
	    [ContentSerializer(Optional = true)]
	    public bool noShop;	// Not available on shops
	    [ContentSerializer(Optional = true)]
	    public bool specialEquipment;	// Cursed/Prof equips
	    /// <summary>
	    /// The bonus fields default to 1.0f through their initializers. That value stays when the
	    /// optional element is missing.
	    /// </summary>
	    [ContentSerializer(Optional = true)]
	    public float expBonus = 1.0f; 	// Level up bonus
	    [ContentSerializer(Optional = true)]
	    public float upBonus = 1.0f;		// Up gain bonus
	    [ContentSerializer(Optional = true)]
	    public float goldBonus = 1.0f;	// Gold gain bonus
	    [ContentSerializer(Optional = true)]
	    public float rarityBonus = 1.0f;	// To obtain better treasures
	    [ContentSerializer(Optional = true)]
	    public bool recoverMpOnIdling; 	// Recover MP on idling

	    public int id;

	    /// <summary>
	    /// Not serialized; only the loaded fields come from content.
	    /// </summary>
	    [ContentSerializerIgnore]
	    public Texture2D icon;
    }
    
}

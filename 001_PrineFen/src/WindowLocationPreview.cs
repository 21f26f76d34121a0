/*
 * Draws a small 180×156 panel about one campaign location. It shows the map preview of the first
 * stage with a stage-type icon and a state marker over it, the ambush chance as a percentage, and
 * the level and stage name at the bottom. LoadContent loads every texture first, and
 * DrawOnContents then picks them by casting the location's enums to array indexes. Assigning a
 * different Location refreshes the panel; assigning the same one does nothing.
 */
using IsoMapEditor.Classes;
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen {

class WindowLocationPreview : Window {
    // instance data
    Campaign campaign;
    Location location;
    SpriteFont mapFont;
	Texture2D[] locationPointPictures;
	Texture2D[] stageIcons;
    Texture2D ambushIcon;

    public Location Location {
        set {
            if (value != location){
                location = value;
                Refresh();
            }
        }
    }
    // constructors
    public WindowLocationPreview(Game game, int x, int y, Campaign campaign, Location location) : base(game, x, y, 180, 156) {
        title = "LOCATION";
        this.campaign = campaign;
        this.location = location;
    }
    // methods
    protected override void LoadContent() {
        base.LoadContent();
        mapFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
        // Characters the font lacks are drawn as spaces instead of raising an exception.
        mapFont.DefaultCharacter = ' ';
		// pictures
		locationPointPictures = new Texture2D[3];
		// The position in this array matches the int value of location.state, so these three
		// images cover the state values 0 to 2.
		locationPointPictures[0] = Game.Content.Load<Texture2D>("Resources/Pictures/stage grey");
		locationPointPictures[1] = Game.Content.Load<Texture2D>("Resources/Pictures/stage red");
		locationPointPictures[2] = Game.Content.Load<Texture2D>("Resources/Pictures/stage white");
		
		stageIcons = new Texture2D[Utils.numLocationTypes];
		for (int i = 0; i < Utils.numLocationTypes; i++){
			// Each icon file takes the name of a LocationType value, so icon i lines up with
			// (int)locationType in DrawOnContents.
			stageIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/Stages/" + Utils.GetNames(typeof(LocationType))[i]);
		}
        ambushIcon = Game.Content.Load<Texture2D>("Resources/Icons/Ambush");
    }

    protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime) {
        Rectangle rect;
        //backgrounds
        rect = new Rectangle(0, 0, innerWidth, innerHeight);
        // Layer depths are relative to z: background lowest, then map preview, stage icon,
        // state icon, and text on top.
        spriteBatch.Draw(skinBrownPanel, rect, skinBrownPanel.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.000001f);

		// stage icon
		Texture2D texture = stageIcons[(int)location.data.locationType];
		rect = new Rectangle(0, 0, 60, 60);
		spriteBatch.Draw(texture, rect, texture.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.000002f);

		// state icon
		texture = locationPointPictures[(int)location.state];
        rect = new Rectangle(12, 12, 20, 20);
		spriteBatch.Draw(texture, rect, texture.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.000003f);

        // ambush icon
		texture = ambushIcon;
        rect = new Rectangle(100, 12, 20, 20);
		spriteBatch.Draw(texture, rect, texture.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
        rect = new Rectangle(120, 12, 48, 20);
        sb.Length = 0;
        // The probability is cast to int, so 37.9 is shown as "37%".
        sb.AppendNumber((int) campaign.AmbushProbability(location));
        sb.Append("%");
		Utils.DrawTextBordered(spriteBatch, rect, sb.ToString(), font, textColor, Color.Black, z + 0.000008f, TextAlign.Right);

		// preview
		rect = new Rectangle(2, 2, innerWidth - 4, innerHeight - 24);
		// The preview sits at depth 0.0000015, above the panel but below the icons, so they
		// overlay the map.
		spriteBatch.Draw(((Hartacon) Game).db.MapPreview(location.stages[0].data.mapId), rect, ((Hartacon) Game).db.MapPreview(location.stages[0].data.mapId).Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.0000015f);

		// stage level
		rect = new Rectangle(1, innerHeight - 40, innerWidth - 2, 16);
		sb.Length = 0;
		sb.Append("Lv ");
		sb.AppendNumber(location.level);
		Utils.DrawTextBordered(spriteBatch, rect, sb.ToString(), mapFont, systemColor, Color.Black, z + 0.000008f, TextAlign.Center);

		// stage name
		rect = new Rectangle(1, innerHeight - 24, innerWidth - 2, 20);
		// The name uses the first stage, the same stage whose map the preview shows.
		Utils.DrawTextBordered(spriteBatch, rect, location.stages[0].data.name, mapFont, textColor, textBorderColor, z + 0.000003f, TextAlign.Center);
    }
}

}

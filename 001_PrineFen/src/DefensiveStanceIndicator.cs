/*
 * An animation whose offsets are recomputed from zoom, and which Draw renders at its frame's
 * native size without applying zoom.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using ValsaRel;

namespace PrineFen
{
	public class DefensiveStanceIndicator : Animation
	{
		public DefensiveStanceIndicator(Game game, AnimationData data) : base(game, data)
		{ }
		
		public void UpdateScreenProperties(int x, int y, int Z, int orientation, float zoom)
		{
			this.x = x;
			this.y = y;
			this.Z = Z;

			// At zoom 2: ox = 32 - 25 = 7 and oy = 75 + 50 = 125.
			ox = 32 + (int) (-50 / zoom);
			oy = 75 + (int) (100 / zoom);
			this.orientation = orientation;
			Zoom = zoom;
		}
		
		public new void Draw(SpriteBatch spriteBatch)
		{
			int adjustedOrientation = orientation % orientations;
			
			// Uses frames / rows as the column count instead of the columns field.
			Rectangle sourceRect = new Rectangle((frame % (frames / rows)) * Width,
			  (rows * adjustedOrientation + frame / (frames / rows)) * Height, Width, Height);
			
			Rectangle destRect = new Rectangle(x - ox, y - oy, Width, Height);
			bounds = destRect;

			Color mixedColor = Color.White;
			mixedColor.A = (byte) Opacity.Value;
			
			spriteBatch.Draw(texture, destRect, sourceRect,
			  mixedColor, angle, origin,
			  SpriteEffects.None, z);
		}
	}
}

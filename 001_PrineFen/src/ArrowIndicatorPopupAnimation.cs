using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	/// <summary>
	/// The arrow bobbing over the active battler. Unlike other popups it never ends; Suspend hides
	/// it for a while.
	/// </summary>
	public class ArrowIndicatorPopupAnimation : PopupAnimation
	{
		// One bob up and down takes PERIOD milliseconds and moves BOB pixels at zoom 1.
		const float PERIOD = 800;
		const float BOB = 6;
		const float LAYER = 0.9f;

		public ArrowIndicatorPopupAnimation(Game game, string textureName)
			: base(game, PopupAnimationType.Indicator, 0, "", null, null, 0)
		{
			this.textureName = textureName;
			isLooping = true;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Loaded from the same folder as Animation's sheets.
			picture = Game.Content.Load<Texture2D>("Resources/Animations/" + textureName);
		}

		public override void Update(GameTime gameTime)
		{
			float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			time += delta;
			if (suspendTimeout > 0)
			{
				suspendTimeout = Math.Max(suspendTimeout - delta, 0);
				if (suspendTimeout == 0) Opacity.Value = 255;
			}
			// Fades back in once the suspension ends, as Animation does.
			Opacity.Update(gameTime);
		}

		public new void Draw(SpriteBatch spriteBatch)
		{
			if (suspendTimeout > 0)
				return;
			float zoom = Zoom;
			int bob = (int)(BOB * Math.Sin(2 * Math.PI * time / PERIOD) / zoom);
			int width = (int)(picture.Width / zoom);
			int height = (int)(picture.Height / zoom);
			// Centred on the tile (50 px wide at zoom 1), above the character's head.
			Rectangle dest = new Rectangle((int)(x + 25 / zoom) - width / 2, (int)(y - 110 / zoom) - height + bob, width, height);
			Color tint = Color.White;
			tint.A = (byte)Opacity.Value;
			spriteBatch.Draw(picture, dest, picture.Bounds, tint, 0, Vector2.Zero, SpriteEffects.None, LAYER);
		}
	}
}

/*
 * Moves an animation from an origin to a destination in world space over a time derived from
 * distance and speed. Update advances a 0..1 progress by elapsed milliseconds, interpolates the
 * position and, for arrows, adds a parabolic height. UpdateScreenProperties should follow Update
 * so the new position is projected through Iso into screen coordinates, and so arrows are rotated
 * along their arc. Draw uses the SpriteBatch that Initialize fetches from the game services, so
 * Initialize must run first.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using ValsaRel;

namespace PrineFen
{
	public class Projectile : DrawableGameComponent
	{
		private Animation animation;

		private Vector3 origin;
		private Vector3 destination;
		private bool isArrow;
		private float duration;
		private float heightOffset;

		private Vector3 position;
		private Vector3 movement;
		private float movementProgress;

		private SpriteBatch spriteBatch;

		private Direction direction;

		public bool Arrived
		{
			get
			{
				// Exact equality works because Update clamps progress with Math.Min, so it lands
				// on 1.0 exactly.
				return movementProgress == 1.0f;
			}
		}

		public Projectile(Game game, Animation animation, Vector3 origin, Vector3 destination, bool isArrow, float speed)
			: base(game)
		{
			this.animation = animation;

			this.origin = origin;
			this.destination = destination;
			this.isArrow = isArrow;
			this.heightOffset = 0.0f;

			position = origin;
			movement = destination - origin;
			// The halved Z affects only the length used for the duration and the arc height;
			// position interpolation uses the full difference. For example, origin (0,0,0) and
			// destination (3,0,8) give movement (3,0,4), length 5; at speed 5 that is 1000 ms.
			movement.Z = movement.Z / 2.0f;
			// Speed is in units per second and duration in milliseconds. A speed of zero gives an
			// infinite duration, so progress stays at zero and the projectile never arrives.
			duration = movement.Length() / speed * 1000.0f;
			movementProgress = 0;

			direction = Iso.GetDirection(new Point((int)origin.X, (int)origin.Y), new Point((int)destination.X, (int)destination.Y));

			// The animation is positioned and rotated around point (16,16) of its frame.
			animation.origin = new Vector2(16, 16);
		}

		public override void Initialize()
		{
			base.Initialize();
			spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
		}

		public override void Update(GameTime gameTime)
		{
			float milliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			movementProgress = Math.Min(1.0f, movementProgress + milliseconds / duration);
			position = origin + (movementProgress * (destination - origin));

			if (isArrow)
			{
				// The height 12·L·(p − p²) is zero at both ends and peaks at p = 0.5 with 3·L; for
				// L = 5 the peak is 15.
				heightOffset = 12.0f * movement.Length() * (movementProgress - (float)Math.Pow(movementProgress, 2.0));
			}
			else
			{
				heightOffset = 0;
			}

			animation.Update(gameTime);
			base.Update(gameTime);
		}

		public void UpdateScreenProperties(int mapwidth, int mapheight, Point offset, int mapRotation, float zoom)
		{
			double x = position.X;
			double y = position.Y;
			double z = position.Z + heightOffset;

			animation.x = (int)(Iso.toScreenX(x, y, z, mapRotation, mapwidth, mapheight) / zoom) - offset.X;
			animation.y = (int)(Iso.toScreenY(x, y, z, mapRotation, mapwidth, mapheight) / zoom) - offset.Y;
			// Depth comes from x and y only, so the arc height never changes draw order.
			animation.Z = Iso.toScreenZ(x, y, mapRotation, mapwidth, mapheight);
			animation.Zoom = zoom;

			if (isArrow)
			{
				// Map height is passed as 0, and only the screen-space difference between
				// destination and origin is used.
				int dx = (int)(Iso.toScreenX(destination.X, destination.Y, destination.Z, mapRotation, mapwidth, 0) / zoom) - (int)(Iso.toScreenX(origin.X, origin.Y, origin.Z, mapRotation, mapwidth, 0) / zoom);
				int dy = (int)(Iso.toScreenY(destination.X, destination.Y, destination.Z, mapRotation, mapwidth, 0) / zoom) - (int)(Iso.toScreenY(origin.X, origin.Y, origin.Z, mapRotation, mapwidth, 0) / zoom);

				float mod = movement.Length();
				float movProg = movementProgress;

				// The vertical term adds 12·L·8·(1 − 2p), a scaled slope of the arc. At p = 0.5 it
				// vanishes and the arrow follows the straight chord; before that it tilts up, and
				// after it tilts down.
				animation.angle = -(float)Math.Atan2(-dy + 12.0f * mod * 8.0f - 24.0f * movProg * mod * 8.0f, dx);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			animation.Draw(spriteBatch);

			base.Draw(gameTime);
		}
	}
}

/*
 * Plays a frame-based sprite from a sheet laid out as columns of frames, with each orientation
 * taking its own block of rows below the previous one. Update advances a millisecond clock that
 * picks the frame, counts down suspension and steps the opacity and overlay transitions.
 * UpdateScreenProperties then sets position, depth and zoom, and one of the Draw methods turns
 * that state into source and destination rectangles. Initialize must run before any drawing,
 * because it loads the texture that Width and Height divide. DrawMulti cuts one image into strips
 * at separate depths so that it can span several grid cells.
 */
#region Using directives
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Security.Cryptography;
using System.Xml.Serialization;
using ValsaRel;
#endregion

namespace PrineFen
{
	public class Animation : GameComponent
	{
		/// <summary>
		/// Pixel offsets from the anchor point (x, y) to the sprite's top-left corner; Draw divides
		/// them by zoom.
		/// </summary>
		public int ox, oy;
		public int frames;
		public int orientations;
		/// <summary>
		/// Sheet grid: columns of frames across, and rows per orientation. The data constructor
		/// derives rows from frames and columns.
		/// </summary>
		public int columns, rows;
		/// <summary>
		/// Milliseconds each frame is shown; the frame index is time divided by this value.
		/// </summary>
		public float animationTic;
		public bool isLooping;
		public string textureName;
		
		public int x;
		public int y;
		public int frame;
		public int orientation;
		public int frameOffset;

		public float angle;
		public float z;
		
		private float zoom;
		public float Zoom {
			get { return zoom; }
			// Stores the given value multiplied by scale, so reading Zoom back returns what was
			// set only when scale is 1.
			set { zoom = value * scale; }
		}

		/// <summary>
		/// Frame size in pixels: the texture width split into columns, and its height split into
		/// rows for every orientation. A 400x600 sheet with 4 columns, 2 orientations and 3 rows
		/// gives 100x100 frames.
		/// </summary>
		public int Width { get { return texture.Width / columns; } }
		public int Height { get { return texture.Height / (orientations * rows); } }
		
		public float scale;
		public float time;
		/// <summary>
		/// Milliseconds left before Update restores full opacity after Suspend.
		/// </summary>
		public float suspendTimeout;
		
		public bool ended;

		public Texture2D texture;
		public Rectangle bounds;

		SpriteFont font;
		
		public string text;
		
		/// <summary>
		/// When set, Draw adds the brightened flashContents layer, with its alpha driven by
		/// oscillator.
		/// </summary>
		bool flash;
		double oscillator;
		RenderTarget2D flashContents;
		
		/// <summary>
		/// Chooses frameOffset so that the looping formula in Update yields the given frame at the
		/// current time. With time 200, animationTic 100 and 8 frames, setting 5 gives offset 3,
		/// and (3 + 2) % 8 is 5. Non-looping playback ignores frameOffset.
		/// </summary>
		public int CurrentFrame { set { frameOffset = (int) ((value - time / animationTic) % frames); } }

		/// <summary>
		/// Exposes depth on an integer scale: setting 500000 stores z as 0.5, and the getter
		/// multiplies it back and truncates.
		/// </summary>
		public float Z { get { return (int) (z * 1000000); } set { z = value / 1000000; } }
		public bool IsPlaying { get { return !ended; } }
		public Vector2 origin = Vector2.Zero;
		/// <summary>
		/// Opacity becomes the alpha of every draw; overlayOpacity is the amount passed to
		/// Utils.MixOverlay, starting at 0 and assigned 192 by Overlay.
		/// </summary>
		public Transition Opacity = new Transition(255);
		protected Transition overlayOpacity;
		
		public Animation(Game game) : base(game)
		{
			isLooping = true;
			zoom = 1;
			scale = 1;
			ended = false;
			
			overlayOpacity = new Transition(0);
		}
		
		public Animation(Game game, ValsaRel.AnimationData data) : base(game)
		{
			isLooping = data.isLooping;
			zoom = 1;
			scale = 1;
			ended = false;
			
			overlayOpacity = new Transition(0);
			
			ox = data.ox;
			oy = data.oy;
			frames = data.frames;
			orientations = data.orientations;
			animationTic = data.animationTic;
			textureName = data.textureName;
			
			// A column count of zero puts all frames in one row.
			if (data.columns == 0) {
				rows = 1;
				columns = frames;
			}
			else {
				// Rounds frames / columns up: 10 frames in 4 columns need 1 + 9 / 4 = 3 rows.
				rows = 1 + (data.frames - 1) / data.columns;
				columns = data.columns;
			}
		}
		
		public override void Initialize()
		{
		    base.Initialize();
		    LoadContent();
		}
		
        private void LoadContent()
		{
			// Width and Height divide this texture's size, so no size lookup or Draw call works
			// before Initialize has loaded it.
			texture = Game.Content.Load<Texture2D>("Resources/Animations/" + textureName);
			font = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
			font.DefaultCharacter = ' ';
		}
		
		/// <summary>
		/// Moves the offsets by half the frame width less 50 and by the full frame height less 25.
		/// Calling it twice shifts them twice.
		/// </summary>
		public void InitObjectOffsets()
		{
			ox = ox + Width / 2 - 50;
			oy = oy + Height - 25;
		}
		
		/// <summary>
		/// Restarts at frame 0 and clears ended; frameOffset is kept.
		/// </summary>
		public void Start()
		{
			frame = 0;
			time = 0;
			ended = false;
		}
		
		/// <summary>
		/// Copies the peer's clock so both compute the same frame on their next Update, given equal
		/// tic and frame counts.
		/// </summary>
		public void Synch(Animation peer) { time = peer.time; }
		
		/// <summary>
		/// Builds, once, a copy of the whole sheet drawn twice with additive blending, which
		/// brightens it for the flash layer. It switches the device render target and back, and
		/// runs its own Begin and End, so it must be called outside any open batch on the same
		/// SpriteBatch and before drawing with flash on.
		/// </summary>
		public void InitFlash(SpriteBatch spriteBatch)
		{
			if (flashContents == null) {
				flashContents = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, texture.Width, texture.Height);
				Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(flashContents);
				Hartacon.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
				spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.Additive);
				spriteBatch.Draw(texture, texture.Bounds, Color.White);
				spriteBatch.Draw(texture, texture.Bounds, Color.White);
				spriteBatch.End();
				Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
			}
		}
		
		public void FlashOn() { flash = true; }
		public void FlashOff() { flash = false; }
		
		/// <summary>
		/// Drops opacity to 0; Update sets it back to 255 once the given milliseconds have elapsed.
		/// </summary>
		public void Suspend(float milliseconds)
		{
			suspendTimeout = milliseconds;
			Opacity.Set(0);
		}
		
		public void Overlay() { overlayOpacity.Value = 192; }
		public void HideOverlay() { overlayOpacity.Set(0); }
		
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			
			float delta;
			// Milliseconds component of the elapsed time, used as the step for both the clock and
			// the suspend countdown.
			delta = gameTime.ElapsedGameTime.Milliseconds;
			
			time = time + delta;
			if (suspendTimeout > 0) {
				// Clamped at zero so that the equality check below fires exactly once per
				// suspension.
				suspendTimeout = Math.Max(suspendTimeout - delta, 0);
			    if (suspendTimeout == 0) Opacity.Value = 255;
			}

			// Looping playback wraps with modulo: with frameOffset 0, tic 100 and 8 frames, time
			// 950 gives frame 9 % 8 = 1.
			if (isLooping) frame = (int) ((frameOffset + time / animationTic) % frames);
			else {
			    // Non-looping playback holds the last frame; ended turns true only once time
			    // passes frames * animationTic, which is 400 ms for 4 frames at 100 ms.
			    frame = Math.Min(frames - 1, (int) Math.Floor(time / animationTic));
        		if (time / animationTic > frames) ended = true;
			}
			
			Opacity.Update(gameTime);
			// Maps the sine from [-1, 1] to [0, 1], repeating about every 377 ms (2π × 60); Draw
			// uses it as the flash alpha.
			oscillator = (1 + Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 60)) / 2;
			overlayOpacity.Update(gameTime);
		}
		
		/// <summary>
		/// Copies screen placement from the caller; zoom is multiplied by scale, as in the Zoom
		/// setter.
		/// </summary>
		public void UpdateScreenProperties(int x, int y, int Z, int orientation, float zoom)
		{
			this.x = x;
			this.y = y;
			this.Z = Z;
			this.orientation = orientation;
			this.zoom = zoom * scale;
		}
		
		public void Draw(SpriteBatch spriteBatch)
		{
			Draw(spriteBatch, Color.White);
		}
		
		public void Draw(SpriteBatch spriteBatch, Color tint)
		{
			// Wraps the orientation into the sheet's range, then finds the frame inside that
			// orientation's block of rows. With 4 columns and 3 rows, frame 6 of orientation 1 is
			// column 2, row 3 + 1 = 4.
			int adjustedOrientation = orientation % orientations;
			Rectangle sourceRect = new Rectangle((frame % columns) * Width,
				(rows * adjustedOrientation + frame / columns) * Height, Width, Height);
			
			// A larger zoom shrinks the sprite: at zoom 2 a 100-pixel frame is drawn 50 pixels
			// wide, and the offsets are halved the same way.
			Rectangle destRect = new Rectangle((int) (x - ox / zoom), (int) (y - oy / zoom),
			  (int) (Width / zoom), (int) (Height / zoom));
			
			// Stored in the public bounds field: destRect passed through Utils.Shrink with a
			// 20-pixel margin divided by zoom.
			bounds = Utils.Shrink(destRect, (int) (20 / zoom));

			Color adjustedTint = tint;
			// Opacity goes into the alpha channel before the overlay mix.
			adjustedTint.A = (byte) Opacity.Value;
			Color overlayTint = Utils.MixOverlay(adjustedTint, (byte) overlayOpacity.Value);
			
			spriteBatch.Draw(texture, destRect, sourceRect,
			  overlayTint, angle, origin,
			  SpriteEffects.None, z);
			
			if (flash) {
				// Flash alpha follows oscillator. The layer's depth is offset by 1E-06 so that it
				// sorts next to, not level with, the base sprite.
				adjustedTint.A = (byte) (oscillator * 255);
				overlayTint = Utils.MixOverlay(adjustedTint, (byte) overlayOpacity.Value);
				spriteBatch.Draw(flashContents, destRect, sourceRect,
				  overlayTint, angle, origin,
				  SpriteEffects.None, z + 1E-06f);
			}
			
			if (text != null) {
				// The label uses the sprite's horizontal extent and top edge, in a strip 18 pixels
				// high.
				destRect.Height = 18;
				overlayTint = Utils.MixOverlay(new Color(240, 220, 200), (byte) overlayOpacity.Value);
				Utils.DrawTextBordered(spriteBatch, destRect, text, font, overlayTint, Color.Black, z, TextAlign.Center);
			}
		}
		
		/// <summary>
		/// Draws one sprite covering a footprint of height by width grid cells as vertical strips,
		/// each 50/zoom pixels wide and at its own depth, so other sprites can sort between the
		/// strips. Orientation decides where the image is anchored and in which order the strip
		/// depths rise and fall.
		/// </summary>
		public void DrawMulti(SpriteBatch spriteBatch, int height, int width)
		{
			// Determine destination
			int adjustedOrientation = orientation % orientations;

			Color mixedColor = Color.White;
			mixedColor.A = (byte) Opacity.Value;
			Color overlayTint = Utils.MixOverlay(mixedColor, (byte) overlayOpacity.Value);
			
			Rectangle sourceRect = new Rectangle((frame % columns) * Width,
				(rows * adjustedOrientation + frame / columns) * Height, Width, Height);
			
			Rectangle destRect = new Rectangle((int) (x - ox / zoom), (int) (y - oy / zoom),
				(int) (Width / zoom), (int) (Height / zoom));

			// Occupations grow from (x, y[0]) -- they have a different origin than usual
			switch (orientation) {
				// Each step along the footprint moves the anchor 25 pixels up and/or 50 pixels
				// left, scaled by zoom. Orientation 1 with height 2 and width 3 at zoom 1 moves
				// the rect up 25 * 3 = 75 and left 50 * 2 = 100.
				case (0):
					destRect.Y -= (int) (25 * (width - 1) / zoom);
					break;
				case (1):
					destRect.Y -= (int) (25 * (height + width - 2) / zoom);
					destRect.X -= (int) (50 * (width - 1) / zoom); break;
				case (2):
					destRect.Y -= (int) (25 * (height - 1) / zoom);
					destRect.X -= (int) (50 * (width + height - 2) / zoom); break;
				case (3):
					destRect.X -= (int) (50 * (height - 1) / zoom);
					break;
			}
			
			bounds = Utils.Shrink(destRect, (int) (20 / zoom));
			
			// This Rectangle object tracks the source and destination locations of the objects being drawn
			// by only changing the relevant coordinates. Kind of cheesy but it saves us from having to create
			// 2 * (w + h) Rectangle object to achieve the drawing step loops
			Rectangle drawRect = new Rectangle();
			drawRect.Y = destRect.Y;
			drawRect.Height = destRect.Height;
			Rectangle sourceDrawRect = new Rectangle();
			sourceDrawRect.Y = sourceRect.Y;
			sourceDrawRect.Height = sourceRect.Height;
			
			// This is how far apart the sprites get drawn; the sprites have overlapping source content.
			int toleranceWidth = (int) (50 / zoom);

			// Grab values depending on orientation
			int x0 = x;
			// x0 is where the first strip starts, horizontals and verticals count the strips whose
			// depth offset rises and then falls, and depthToleranceStart is the first strip's
			// offset.
			int depthToleranceStart = 0;
			int horizontals = 0;
			int verticals = 0;
			switch (orientation) {
				case (0):
					x0 = x;
					depthToleranceStart = 0;
					horizontals = height;
					verticals = width;
					break;
				case (1):
					x0 = (int) (x - (width - 1) * 50 / zoom);
					depthToleranceStart = -width + 1;
					horizontals = width;
					verticals = height;

					break;
				case (2):
					x0 = (int) (x - (width + height - 2) * 50 / zoom);
					depthToleranceStart = width - height;
					horizontals = height;
					verticals = width;

					break;
				case (3):
					x0 = (int) (x - (height - 1) * 50 / zoom);
					depthToleranceStart = height - 1;
					horizontals = width;
					verticals = height;

					break;
			}
			int depthTolerance = depthToleranceStart;

			// Draw the horizontal sections
			for (int i = 0; i < horizontals; i++) {
				// Each strip is clipped to destRect, and its source slice is scaled by
				// sourceRect.Width / destRect.Width. For orientation 0 with height 2, width 3 and
				// zoom 1, this loop draws two strips at depth offsets 0 and 1.
				drawRect.X = Math.Max(x0 + i * toleranceWidth, destRect.X);
				drawRect.Width = Math.Min(x0 + (i + 1) * toleranceWidth, destRect.X + destRect.Width) - drawRect.X;
				
				sourceDrawRect.Width = (int) ((float) (sourceRect.Width * drawRect.Width) / (float) destRect.Width);
				sourceDrawRect.X = (int) ((float) (sourceRect.Width * (drawRect.X - destRect.X)) / (float) destRect.Width);
				
				// Each offset step of 0.000025 separates neighbouring strips in depth.
				float drawZ = z + (depthTolerance + i) * 0.000025f;
				
				spriteBatch.Draw(texture, drawRect, sourceDrawRect, overlayTint,
				  angle, origin, SpriteEffects.None, drawZ);
			}

			// Draw the vertical sections (They're not horizontal)
			for (int i = 0; i < verticals; i++) {
				// These strips continue right after the first run. In the same example the three
				// strips get offsets 1, 0 and -1, so depth peaks where the two runs meet.
				drawRect.X = Math.Max(x0 + (horizontals + i) * toleranceWidth, destRect.X);
				drawRect.Width = Math.Min(x0 + (horizontals + i + 1) * toleranceWidth, destRect.X + destRect.Width) - drawRect.X;
				
				sourceDrawRect.Width = (int) ((float) (sourceRect.Width * drawRect.Width) / (float) destRect.Width);
				sourceDrawRect.X = (int) ((float) ((drawRect.X - destRect.X) * sourceRect.Width) / (float) destRect.Width);
				
				float drawZ = z + (depthTolerance + horizontals - 1 - i) * 0.000025f;
				
				spriteBatch.Draw(texture, drawRect, sourceDrawRect, overlayTint,
				  angle, origin, SpriteEffects.None, drawZ);
			}
			
			// Draw the leftmost one to make way for occupying actors
			// If the actor is at a depth behind the object, they will be drawn behind it
			drawRect.X = destRect.X;
			// Width is x0 - destRect.X. In orientation 0 x0 equals x, so this is the part left of
			// the anchor, about ox / zoom wide, drawn at the first strip's depth.
			drawRect.Width = x0 - drawRect.X;
			sourceDrawRect.Width = (int) ((float) (sourceRect.Width * drawRect.Width) / (float) destRect.Width);
			sourceDrawRect.X = (int) ((float) ((drawRect.X - destRect.X) * sourceRect.Width) / (float) destRect.Width);
			float drawZ1 = z + (depthTolerance) * 0.000025f;
			
			spriteBatch.Draw(texture, drawRect, sourceDrawRect, overlayTint,
				angle, origin, SpriteEffects.None, drawZ1);
			
			// Whatever remains to the right of the last strip, drawn one offset below the last
			// vertical strip: -2 in the example above.
			drawRect.X = x0 + (horizontals + verticals) * toleranceWidth;
			drawRect.Width = destRect.X + destRect.Width - drawRect.X;
			sourceDrawRect.Width = (int) ((float) (sourceRect.Width * drawRect.Width) / (float) destRect.Width);

			sourceDrawRect.X = (int) ((float) ((drawRect.X - destRect.X) * sourceRect.Width) / (float) destRect.Width);

			float drawZ2 = z + (depthTolerance + horizontals - 1 - verticals) * 0.000025f;
			
			spriteBatch.Draw(texture, drawRect, sourceDrawRect, overlayTint,
				angle, origin, SpriteEffects.None, drawZ2);
		}
		
		/// <summary>
		/// Same strip drawing as the overload above, with the caller's tint in place of white
		/// before opacity and overlay are applied.
		/// </summary>
		public void DrawMulti(SpriteBatch spriteBatch, int height, int width, Color tint)
		{
			// Determine destination
			int adjustedOrientation = orientation % orientations;
			Color adjustedTint = tint;
			adjustedTint.A = (byte) Opacity.Value;
			Color overlayTint = Utils.MixOverlay(adjustedTint, (byte) overlayOpacity.Value);

			Rectangle sourceRect = new Rectangle((frame % columns) * Width,
			  (rows * adjustedOrientation + frame / columns) * Height, Width, Height);
			Rectangle destRect = new Rectangle((int) (x - ox / zoom), (int) (y - oy / zoom),
			  (int) (Width / zoom), (int) (Height / zoom));

			// Occupations grow from (x, y[0]) -- they have a different origin than usual
			switch (orientation) {
				case (0):
					destRect.Y -= (int) (25 * (width - 1) / zoom);
					break;
				case (1):
					destRect.Y -= (int) (25 * (height + width - 2) / zoom);
					destRect.X -= (int) (50 * (width - 1) / zoom);
					break;
				case (2):
					destRect.Y -= (int) (25 * (height - 1) / zoom);
					destRect.X -= (int) (50 * (width + height - 2) / zoom);
					break;
				case (3):
					destRect.X -= (int) (50 * (height - 1) / zoom);
					break;
			}
			bounds = Utils.Shrink(destRect, (int) (20 / zoom));
			
			Rectangle drawRect = new Rectangle();
			drawRect.Y = destRect.Y;
			drawRect.Height = destRect.Height;
			
			Rectangle sourceDrawRect = new Rectangle();
			sourceDrawRect.Y = sourceRect.Y;
			sourceDrawRect.Height = sourceRect.Height;

			int toleranceWidth = (int) (50 / zoom);

			int x0 = x;
			int depthToleranceStart = 0;
			int horizontals = 0;
			int verticals = 0;

			switch (orientation) {
				case (0):
					x0 = x;
					depthToleranceStart = 0;
					horizontals = height;
					verticals = width;
					break;
				case (1):
					x0 = (int) (x - (width - 1) * 50 / zoom);
					depthToleranceStart = -width + 1;
					horizontals = width;
					verticals = height;
					break;
				case (2):
					x0 = (int) (x - (width + height - 2) * 50 / zoom);
					depthToleranceStart = width - height;
					horizontals = height;
					verticals = width;
					break;
				case (3):
					x0 = (int) (x - (height - 1) * 50 / zoom);
					depthToleranceStart = height - 1;
					horizontals = width;
					verticals = height;
					break;
			}
			int depthTolerance = depthToleranceStart;

			for (int i = 0; i < horizontals; i++) {
				drawRect.X = Math.Max(x0 + i * toleranceWidth, destRect.X);
				drawRect.Width = Math.Min(x0 + (i + 1) * toleranceWidth, destRect.X + destRect.Width) - drawRect.X;
				
				sourceDrawRect.Width = (int) ((float) (sourceRect.Width * drawRect.Width) / (float) destRect.Width);
				
				sourceDrawRect.X = (int) ((float) (sourceRect.Width * (drawRect.X - destRect.X)) / (float) destRect.Width);
				
				float drawZ = z + (depthTolerance + i) * 0.000025f;
				
				spriteBatch.Draw(texture, drawRect, sourceDrawRect, overlayTint,
				  angle, origin, SpriteEffects.None, drawZ);
			}
			
			for (int i = 0; i < verticals; i++) {
				drawRect.X = Math.Max(x0 + (horizontals + i) * toleranceWidth, destRect.X);
				drawRect.Width = Math.Min(x0 + (horizontals + i + 1) * toleranceWidth, destRect.X + destRect.Width) - drawRect.X;
				
				sourceDrawRect.Width = (int) ((float) (sourceRect.Width * drawRect.Width) / (float) destRect.Width);
				sourceDrawRect.X = (int) ((float) ((drawRect.X - destRect.X) * sourceRect.Width) / (float) destRect.Width);

				float drawZ = z + (depthTolerance + horizontals - 1 - i) * 0.000025f;
				
				spriteBatch.Draw(texture, drawRect, sourceDrawRect, overlayTint,
				  angle, origin, SpriteEffects.None, drawZ);
			}

			drawRect.X = destRect.X;
			drawRect.Width = x0 - drawRect.X;
			sourceDrawRect.Width = (int) ((float) (sourceRect.Width * drawRect.Width) / (float) destRect.Width);
			sourceDrawRect.X = (int) ((float) ((drawRect.X - destRect.X) * sourceRect.Width) / (float) destRect.Width);
			float drawZ1 = z + (depthTolerance) * 0.000025f;
			
			spriteBatch.Draw(texture, drawRect, sourceDrawRect, overlayTint,
			  angle, origin, SpriteEffects.None, drawZ1);
			
			drawRect.X = x0 + (horizontals + verticals) * toleranceWidth;
			drawRect.Width = destRect.X + destRect.Width - drawRect.X;
			sourceDrawRect.Width = (int) ((float) (sourceRect.Width * drawRect.Width) / (float) destRect.Width);
			sourceDrawRect.X = (int) ((float) ((drawRect.X - destRect.X) * sourceRect.Width) / (float) destRect.Width);
			float drawZ2 = z + (depthTolerance + horizontals - 1 - verticals) * 0.000025f;
			
			spriteBatch.Draw(texture, drawRect, sourceDrawRect, overlayTint,
			  angle, origin, SpriteEffects.None, drawZ2);
		}
		
		/// <summary>
		/// Draws into a rectangle supplied by the caller instead of one derived from x, y and the
		/// offsets. No overlay, flash or text is applied, though bounds still uses the zoom-scaled
		/// margin.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch, Rectangle destRect)
		{
			int adjustedOrientation = orientation % orientations;
			
			Rectangle sourceRect = new Rectangle((frame % columns) * Width,
				(rows * adjustedOrientation + frame / columns) * Height, Width, Height);
			bounds = Utils.Shrink(destRect, (int) (20 / zoom));
			
			Color mixedColor = Color.White;
			mixedColor.A = (byte) Opacity.Value;

			spriteBatch.Draw(texture, destRect, sourceRect,
			  mixedColor, angle, origin,
			  SpriteEffects.None, z);
		}
	}
}

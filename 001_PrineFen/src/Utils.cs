/*
 * Static helpers for drawing and input. The text drawers measure the string and shrink it to fit
 * the target rectangle, never enlarging it. They draw it plain, outlined by four diagonal
 * one-pixel copies, or with an extra half-transparent shadow; the aligned overload shifts X and
 * delegates to the centering one. Three word-wrap helpers share one greedy fit rule, so their line
 * counts agree. The rest covers enum reflection (used by the counts at the top), rectangle and
 * point tests, darkening and signed clamping.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// Contains miscellaneous useful functions.
	/// </summary>
	internal class Utils
	{
		// Public fields
		// SkillCategory gives some values a second name (the two parts' names), so its categories
		// are counted by distinct value.
		public static int numSkillCategories = new HashSet<int>(GetEnumInts<SkillCategory>(typeof(SkillCategory))).Count;
		/// <summary>
		/// Each count is the number of the enum's public static fields, which is one per declared
		/// name, aliases included.
		/// </summary>
		public static int numPartyControls = GetNames(typeof(PartyControl)).Length;
		public static int numLocationTypes = GetNames(typeof(LocationType)).Length;
		public static int numElements = GetNames(typeof(Element)).Length;

		// Public methods
		public static void DrawText(SpriteBatch spriteBatch, Rectangle destRect, string text, SpriteFont font, Color textColor, float z)
		{
			// Calculate text scaling.
			Vector2 size = font.MeasureString(text);
			// zoom fits the height, capped at 1. The horizontal scale is also capped by the width
			// fit, so long text is squeezed sideways. Example: a 200x20 string in an 80x40
			// rectangle gives zoom 1 and x scale 0.4.
			float zoom = Math.Min(1f, destRect.Height / size.Y);
			spriteBatch.DrawString(font, text, new Vector2(destRect.X, destRect.Y), textColor, 0,
			   Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);
		}
		
		public static void DrawTextBordered(SpriteBatch spriteBatch, Rectangle destRect, string text, SpriteFont font, 
            Color textColor, Color borderColor, float z, TextAlign textAlign)
		{
			// Calculate text scaling.
			Vector2 size = font.MeasureString(text);
			float zoom = Math.Min(1f, destRect.Height / size.Y);
			
			// Horizontal adjust
			if (textAlign == TextAlign.Center)
				destRect.X += (int)(0.5 * (destRect.Width - size.X * zoom));
			if (textAlign == TextAlign.Right)
				destRect.X += (int)(destRect.Width - size.X * zoom);
			
			// The overload below centers vertically.
			DrawTextBordered(spriteBatch, destRect, text, font, textColor, borderColor, z);
		}

		/// <summary>
		/// Centers the text vertically, draws four copies in borderColor offset one pixel
		/// diagonally to form an outline, then draws textColor on top at the unshifted position.
		/// </summary>
		public static void DrawTextBordered(SpriteBatch spriteBatch, Rectangle destRect, string text, SpriteFont font, Color textColor, Color borderColor, float z)
		{
			// Calculate text scaling.
			Vector2 size = font.MeasureString(text);
			float zoom = Math.Min(1f, destRect.Height / size.Y);
			
			// Vertical adjust
			destRect.Y += (int)(0.5 * (destRect.Height - size.Y * zoom));
			
			spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y - 1), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);
			spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y + 1), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);

			spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y - 1), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);
			spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y + 1), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);

			// The fill uses a depth a tiny step from z, so when the batch sorts by depth it is not
			// tied with the outline copies.
			spriteBatch.DrawString(font, text, new Vector2(destRect.X, destRect.Y), textColor, 
				                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z + 0.0000001f);
		}
		
		public static void DrawTextShadowed(SpriteBatch spriteBatch, Rectangle destRect, string text, SpriteFont font, 
		    Color textColor, Color borderColor, float z)
		{
			// Calculate text scaling.
			Vector2 size = font.MeasureString(text);
			float zoom = Math.Min(1f, destRect.Height / size.Y);
			
			// Vertical adjust
			destRect.Y += (int)(0.5 * (destRect.Height - size.Y * zoom));
			
			// Shadow
			Color backUp = borderColor;
			// Color is a struct and borderColor is a parameter copy, so this only gives the
			// two-pixel drop shadow half alpha; the restore lets the outline passes use the full
			// color.
			borderColor.A = 128;
			spriteBatch.DrawString(font, text, new Vector2(destRect.X + 2, destRect.Y + 2), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);
			borderColor = backUp;

			
			spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y - 1), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);
			spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y + 1), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);

			spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y - 1), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);
			spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y + 1), borderColor,
			                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z);

			spriteBatch.DrawString(font, text, new Vector2(destRect.X, destRect.Y), textColor, 
				                       0, Vector2.Zero, new Vector2(Math.Min(zoom, destRect.Width / size.X), zoom), SpriteEffects.None, z + 0.0000001f);
		}

		/// <summary>
		/// Builds a render target with the same size, format, depth format, multisample count and
		/// usage, asking for mipmaps only when the source has more than one level, then copies each
		/// level.
		/// </summary>
		private static RenderTarget2D CloneRenderTarget(RenderTarget2D target)
		{
			RenderTarget2D clone = new RenderTarget2D(target.GraphicsDevice, target.Width, target.Height, target.LevelCount > 1, target.Format, target.DepthStencilFormat, target.MultiSampleCount, target.RenderTargetUsage);
			for (int index = 0; index < target.LevelCount; index++)
			{
				double num1 = target.Width/Math.Pow(2, index);
				double num2 = target.Height/Math.Pow(2, index); //each mip level in total is one quarter the size of the previous one
				// Level sizes halve per level, are floored and are at least 1. A 100x60 target at
				// level 3 gives 12x7, and at level 7 its width 100/128 becomes 1.
				int width = num1 < 1.0 ? 1 : (int) num1;
				int height = num2 < 1.0 ? 1 : (int) num2;
				Color[] data = new Color[width * height];
				target.GetData<Color>(index, null, data, 0, data.Length);
				clone.SetData<Color>(index, null, data, 0, data.Length);
			}
			return clone;
		}

		public static string[] GetNames(Type enumType)
		{
			// An enum's members are its public static fields, so this lists every declared name,
			// including names sharing a value.
			FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
			string[] names = new string[fields.Length];
			for (int index = 0; index < fields.Length; ++index)
				names[index] = fields[index].Name;
			return names;
		}

		public static T[] GetValues<T>(Type enumType)
		{
			FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
			T[] values = new T[fields.Length];
			for (int index = 0; index < fields.Length; ++index)
				values[index] = (T) fields[index].GetValue((object) null);
			return values;
		}

		public static int[] GetEnumInts<T>(Type enumType)
		{
			System.Reflection.FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
			int[] enumInts = new int[fields.Length];
			for (int index = 0; index < fields.Length; ++index)
				enumInts[index] = (int) fields[index].GetValue((object) null);
			return enumInts;
		}
		
		public static Rectangle Shrink(Rectangle rect, int pixel)
		{
			// Insets each side by pixel: (10, 10, 100, 50) with pixel 5 becomes (15, 15, 90, 40).
			// A negative pixel grows the rectangle.
			Rectangle newRect = rect;
			newRect.X = newRect.X + pixel;
			newRect.Y = newRect.Y + pixel;
			newRect.Width = newRect.Width - 2 * pixel;
			newRect.Height = newRect.Height - 2 * pixel;
			return newRect;
		}

		public static Rectangle ShrinkToChar(Rectangle rect, float zoom)
		{
			// Get center
			Point center = rect.Center;
			// Create char rectangle
			Rectangle charRect = new Rectangle(center.X - (int)(15f / zoom), center.Y - (int)(30f / zoom), 
			                                   (int)(30f / zoom), (int)(60f / zoom));
			// The box is 30/zoom by 60/zoom, centered on rect.Center, and rect's size is ignored.
			// Zoom 2 gives a 15x30 box starting 7 left and 15 above the center.
			return charRect;
		}

		public static string WrapText(SpriteFont spriteFont, string text, float maxLineWidth, out int lines)
		{
			lines = 1;
			// Only ' ' separates words, and a newline already in text stays inside a word without
			// being counted in lines.
			string[] words = text.Split(' ');
			StringBuilder sb = new StringBuilder();
			float lineWidth = 0f;
			float spaceWidth = spriteFont.MeasureString(" ").X;
			foreach (string word in words)
			{
				Vector2 size = spriteFont.MeasureString(word);
				if (lineWidth + size.X < maxLineWidth)
				{
					sb.Append(word + " ");
					lineWidth += size.X + spaceWidth;
				}
				else
				{
					lines++;
					sb.Append("\n" + word + " ");
					lineWidth = size.X + spaceWidth;
				}
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Same fit rule as WrapText, but each line is returned as a separate string with its
		/// trailing space. lines equals the returned list's Count.
		/// </summary>
		public static List<string> WrapTextLines(SpriteFont spriteFont, string text, float maxLineWidth, out int lines)
		{
			lines = 1;
			List<string> listLines = new List<string>();
			string[] words = text.Split(' ');
			StringBuilder sb = new StringBuilder();
			float lineWidth = 0f;
			float spaceWidth = spriteFont.MeasureString(" ").X;
			foreach (string word in words)
			{
				Vector2 size = spriteFont.MeasureString(word);
				if (lineWidth + size.X < maxLineWidth)
				{
					sb.Append(word + " ");
					lineWidth += size.X + spaceWidth;
				}
				else
				{
					listLines.Add(sb.ToString());
					// Emptying the builder reuses it for the next line.
					sb.Length = 0;
					lines++;
					sb.Append(word + " ");
					lineWidth = size.X + spaceWidth;
				}
			}
			// The final line is added after the loop, so the list has at least one entry, even for
			// empty text.
			listLines.Add(sb.ToString());
			return listLines;
		}
		
		/// <summary>
		/// Runs the same width test as the two methods above without building strings, so it
		/// returns their lines value for the same font, text and width.
		/// </summary>
		public static int NumWrappedLines(SpriteFont spriteFont, string text, float maxLineWidth)
		{
			string[] words = text.Split(' ');
			float lineWidth = 0f;
			float spaceWidth = spriteFont.MeasureString(" ").X;
			int lines = 1;
			foreach (string word in words)
			{
				Vector2 size = spriteFont.MeasureString(word);
				if (lineWidth + size.X < maxLineWidth)
				{
					lineWidth += size.X + spaceWidth;
				}
				else
				{
					lines++;
					lineWidth = size.X + spaceWidth;
				}
			}
			return lines;
		}
		
		public static Color MixOverlay(Color color, byte opacity)
		{
			// Black has zero RGB, so each channel becomes channel*(255-opacity)/255 with integer
			// division, and alpha is kept. R 200 at opacity 64 gives 149.
			Color overlayColor = Color.Black;
			overlayColor.A = opacity;
			Color mixedColor = new Color(((int)color.R * (255 - (int)overlayColor.A) + (int)overlayColor.R * (int)overlayColor.A) / 255, 
			                               ((int)color.G * (255 - (int)overlayColor.A) + (int)overlayColor.G * (int)overlayColor.A) / 255,
			                               ((int)color.B * (255 - (int)overlayColor.A) + (int)overlayColor.B * (int)overlayColor.A) / 255, (int)color.A);
			return mixedColor;
		}
		
		public static bool IsInside(Rectangle r, Point p)
		{
			// Left and top edges count as inside, right and bottom do not, so two touching
			// rectangles never both contain a point.
			return (p.X >= r.X && p.X < r.X + r.Width && p.Y >= r.Y && p.Y < r.Y + r.Height);
		}

		public static bool IsInsideIso(Rectangle r, Point p)
		{
			// Tests the diamond whose corners are the midpoints of r's sides. With u = 2x/Width
			// and v = 2y/Height it needs 1 < u+v < 3 and -1 < v-u < 1. The center (u = v = 1)
			// passes, the top-left corner (sum 0) fails, and points on the edges are outside.
			double x = p.X - r.X;
			double y = p.Y - r.Y;
			return (2 * x / r.Width + 2 * y / r.Height) > 1 && (2 * x / r.Width + 2 * y / r.Height) < 3
				&& (-2 * x / r.Width + 2 * y / r.Height) < 1 && (-2 * x / r.Width + 2 * y / r.Height) > -1;
		}
		
		/// <summary>
		/// Checks if an online gameMode.
		/// </summary>
		/// <param name="type">Type of gameMode</param>
		/// <returns>True if online.</returns>
		public static bool IsOnline(GameMode type)
		{
			// Any other GameMode returns false.
			return type == GameMode.HostLocalPlayer 
				|| type == GameMode.GuestLocalPlayer
				|| type == GameMode.GuestSpectator;
		}
		
		public static float LimitMagnitude(float x, float min, float max)
		{
			// Keeps x's sign and clamps its magnitude: with min 1 and max 5, -7 gives -5 and 0.3
			// gives 1. Zero stays 0 because Math.Sign(0) is 0.
			if (Math.Abs(x) > max)
				return Math.Sign(x) * max;
			else if (Math.Abs(x) < min)
				return Math.Sign(x) * min;
			else return x;
		}
	}
}

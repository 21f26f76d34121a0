using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	/// <summary>
	/// On-screen keyboard for names and search text. The header shows the text with its caret;
	/// the grid holds the characters and the Space, Del and OK keys. A (or a click) on a character
	/// writes it at the caret, LB and RB move the caret, and the scene takes the text when OnOk.
	/// </summary>
	class WindowKeyboard : WindowSelectable
	{
		private const int COLUMNS = 13;
		private const int CELL = 32;
		private const string SPACE = "Space";
		private const string DELETE = "Del";
		private const string OK = "OK";

		/// <summary>
		/// Row by row, COLUMNS keys a row; the three special keys close the last row.
		/// </summary>
		private static readonly List<string> keys = BuildKeys();

		private string text = "";
		/// <summary>
		/// Caret position, from 0 (before the first character) to text.Length (after the last).
		/// </summary>
		private int caret;

		/// <summary>
		/// When false the text is shown as one asterisk per character (passwords).
		/// </summary>
		public bool plainText = true;

		public string Text
		{
			get { return text; }
			set
			{
				text = value ?? "";
				caret = text.Length;
				RefreshHeader();
			}
		}

		/// <summary>
		/// The cursor is on the OK key.
		/// </summary>
		public bool OnOk { get { return Index >= 0 && keys[Index] == OK; } }

		/// <summary>
		/// True for the update in which the mouse clicked the OK key.
		/// </summary>
		public bool OkClick { get { return SelectionClick && OnOk; } }

		public WindowKeyboard(Game game, int x, int y)
			: base(game, x, y, COLUMNS * CELL, 40 + 6 * CELL, CELL, CELL, COLUMNS, 6, 40)
		{
			title = "KEYBOARD";
			indicatorSize = 0;
			// Above the overlay the scenes dim the screen with when it opens, and under their help.
			Z = SceneBase.OverOverlayZ;
		}

		private static List<string> BuildKeys()
		{
			List<string> list = new List<string>();
			foreach (char c in "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.!?'&()")
				list.Add(c.ToString());
			list.Add(SPACE);
			list.Add(DELETE);
			list.Add(OK);
			return list;
		}

		public void CursorLeft()
		{
			caret = Math.Max(0, caret - 1);
			RefreshHeader();
		}

		public void CursorRight()
		{
			caret = Math.Min(text.Length, caret + 1);
			RefreshHeader();
		}

		/// <summary>
		/// Writes the current key at the caret: a character or a space is inserted, Del removes
		/// the character before the caret, and OK writes nothing.
		/// </summary>
		private void Write()
		{
			if (Index < 0)
				return;
			switch (keys[Index])
			{
				case OK:
					return;
				case DELETE:
					if (caret > 0)
					{
						text = text.Remove(caret - 1, 1);
						caret--;
					}
					break;
				case SPACE:
					text = text.Insert(caret, " ");
					caret++;
					break;
				default:
					text = text.Insert(caret, keys[Index]);
					caret++;
					break;
			}
			RefreshHeader();
		}

		protected override void UpdateInput()
		{
			if (!Active || DisabledInput)
				return;
			if (Input.Repeat(Command.LB, playerIndex))
				CursorLeft();
			else if (Input.Repeat(Command.RB, playerIndex))
				CursorRight();
			else if (Input.Trigger(Command.A, playerIndex))
				Write();
			else
				base.UpdateInput();
		}

		protected override void UpdateMouse()
		{
			base.UpdateMouse();
			if (SelectionClick)
				Write();
		}

		protected override int ItemCount()
		{
			return keys.Count;
		}

		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
			base.DrawOnHeaderContents(spriteBatch);
			DrawFrame(spriteBatch, new Rectangle(0, 0, innerWidth, headerHeight - 6), skinTransparentBrownPanel, 0.05f);
			string shown = plainText ? text : new string('*', text.Length);
			Rectangle textRect = new Rectangle(8, 4, innerWidth - 16, headerHeight - 14);
			DrawText(spriteBatch, font, shown, textRect, textColor, textBorderColor, 0.1f);
			// The caret sits after the characters before it, at the scale DrawText uses when the
			// text fits.
			int caretX = textRect.X + (int)font.MeasureString(shown.Substring(0, caret)).X;
			spriteBatch.Draw(pixel, new Rectangle(Math.Min(caretX, textRect.Right), textRect.Y, 2, textRect.Height), new Rectangle(0, 0, 1, 1), selectedTextColor, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			DrawHLine(spriteBatch, headerHeight - 3);
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			int x = columnWidth * (i % ColumnCount);
			int y = rowHeight * (i / ColumnCount);
			Rectangle rect = new Rectangle(x + 2, y + 2, columnWidth - 4, rowHeight - cursorBottomMargin - 2);
			Color color = i == Index && Active ? selectedTextColor : textColor;
			DrawText(spriteBatch, keys[i].Length == 1 ? largeFont : font, keys[i], rect, color, textBorderColor, 0.1f, TextAlign.Center);
		}
	}
}

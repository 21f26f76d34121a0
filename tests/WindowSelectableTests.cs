using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PrineFen.Tests
{
	/// <summary>
	/// Presses one key for one frame, as Input.Update would have read it from the keyboard.
	/// </summary>
	static class KeyPress
	{
		public static void Press(Keys key)
		{
			typeof(Input).GetField("oldKeyboardState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new KeyboardState());
			typeof(Input).GetField("newKeyboardState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new KeyboardState(key));
		}
	}

	class Menu : WindowCommand
	{
		public Menu(Game game, int columns, int visibleRows, int count)
			: base(game, 0, 0, 96 * columns, 24 * visibleRows, 96, 24, columns, (count + columns - 1) / columns, Items(count), false)
		{
		}

		static List<string> Items(int count)
		{
			List<string> items = new List<string>();
			for (int i = 0; i < count; i++)
				items.Add("Item " + i);
			return items;
		}

		public void Press(Keys key)
		{
			KeyPress.Press(key);
			UpdateInput();
		}

		public int TopRow { get { return newContentsOffset.Y / rowHeight; } }
	}

	class TextKeyboard : WindowKeyboard
	{
		public TextKeyboard(Game game) : base(game, 0, 0) { }

		public void Press(Keys key)
		{
			KeyPress.Press(key);
			UpdateInput();
		}
	}

	[Collection("Game")]
	public class WindowSelectableTests
	{
		readonly GameFixture fixture;
		readonly Game game;

		public WindowSelectableTests(GameFixture fixture)
		{
			this.fixture = fixture;
			game = fixture.Game;
			// A started game, with its device and content.
			fixture.RunUntil(() => StartTests.AtMainMenu(fixture.Game));
		}

		// A grid of 3 columns and 8 items (rows 0-2, the last row holding items 6 and 7) with two
		// rows visible: right and left stay in their row, down and up move a whole row and stop
		// where no item lies below, and the window scrolls to keep the cursor's row in view.
		[Fact]
		public void CursorMovesOverColumnsAndRowsAndScrolls()
		{
			fixture.Invoke(() =>
			{
				Menu menu = new Menu(game, 3, 2, 8);
				menu.Active = true;
				menu.Press(Keys.Right);
				menu.Press(Keys.Right);
				Assert.Equal(2, menu.Index);
				menu.Press(Keys.Right);
				Assert.Equal(2, menu.Index);
				menu.Press(Keys.Down);
				Assert.Equal(5, menu.Index);
				Assert.Equal(0, menu.TopRow);
				menu.Press(Keys.Down);
				Assert.Equal(5, menu.Index);
				menu.Press(Keys.Left);
				menu.Press(Keys.Down);
				Assert.Equal(7, menu.Index);
				Assert.Equal(1, menu.TopRow);
				menu.Press(Keys.Up);
				menu.Press(Keys.Up);
				Assert.Equal(1, menu.Index);
				Assert.Equal(0, menu.TopRow);
			});
		}

		// A single-column list wraps from the last item to the first and back; Index set from
		// outside scrolls too.
		[Fact]
		public void ListWrapsAndIndexScrolls()
		{
			fixture.Invoke(() =>
			{
				Menu menu = new Menu(game, 1, 3, 5);
				menu.Active = true;
				menu.Press(Keys.Up);
				Assert.Equal(4, menu.Index);
				Assert.Equal(2, menu.TopRow);
				menu.Press(Keys.Down);
				Assert.Equal(0, menu.Index);
				Assert.Equal(0, menu.TopRow);
				menu.Index = 3;
				Assert.Equal(1, menu.TopRow);
			});
		}

		// Only an active window with input enabled moves, and a disabled item can be pointed at
		// but is reported as not enabled, which is how the scenes refuse it.
		[Fact]
		public void InactiveOrDisabledInputStaysAndDisabledItemsAreRefused()
		{
			fixture.Invoke(() =>
			{
				Menu menu = new Menu(game, 1, 4, 4);
				menu.Press(Keys.Down);
				Assert.Equal(0, menu.Index);
				menu.Active = true;
				menu.DisabledInput = true;
				menu.Press(Keys.Down);
				Assert.Equal(0, menu.Index);
				menu.DisabledInput = false;
				menu.DisableItem(1);
				menu.Press(Keys.Down);
				Assert.Equal(1, menu.Index);
				Assert.False(menu.CurrentItemEnabled);
				menu.EnableItem(1);
				Assert.True(menu.CurrentItemEnabled);
				menu.Index = -1;
				Assert.False(menu.CurrentItemEnabled);
				Assert.Null(menu.Command);
			});
		}

		// A writes the key under the cursor at the caret, LB and RB move the caret, Del removes
		// the character before it, and only the OK key is OnOk.
		[Fact]
		public void KeyboardWritesAtTheCaret()
		{
			fixture.Invoke(() =>
			{
				TextKeyboard keyboard = new TextKeyboard(game);
				keyboard.Active = true;
				keyboard.Text = "Bo";
				keyboard.Press(Keys.D1);
				keyboard.Press(Keys.Right);
				keyboard.Press(Keys.Enter);
				Assert.Equal("BBo", keyboard.Text);
				keyboard.Press(Keys.D2);
				keyboard.Press(Keys.D2);
				keyboard.Index = 72;
				Assert.False(keyboard.OnOk);
				keyboard.Press(Keys.Enter);
				Assert.Equal("BB", keyboard.Text);
				keyboard.Press(Keys.Right);
				Assert.True(keyboard.OnOk);
				keyboard.Press(Keys.Enter);
				Assert.Equal("BB", keyboard.Text);
			});
		}
	}
}

/*
 * Collects keyboard, four gamepads and mouse state once per frame and answers per-command queries
 * on it. Update must run each frame before any query: it shifts the current snapshot into the old
 * one, reads fresh state, filters the left stick, and advances hold-time counters that produce
 * repeat flags. Trigger compares the two snapshots for a fresh press, Pressed reads only the
 * current one, and Repeat adds the timed repeat flags to Trigger. A Command value indexes parallel
 * lists of keys and gamepad buttons, so the mapping lists must keep the same order. Rumble timers
 * are also counted down in Update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PrineFen
{
	internal class Input
	{
		/// <summary>
		/// Snapshots from the previous and current Update; every edge test compares the pair, and
		/// only Update replaces them.
		/// </summary>
		private static KeyboardState oldKeyboardState;

		private static KeyboardState newKeyboardState;

		/// <summary>
		/// One slot per PlayerIndex 0 to 3; the index arguments of the query methods select a slot.
		/// </summary>
		private static GamePadState[] oldGamePadState = new GamePadState[4];

		private static GamePadState[] newGamePadState = new GamePadState[4];

		private static MouseState oldMouseState;

		private static MouseState newMouseState;

		/// <summary>
		/// Indexed by the integer value of Keys, covering 0 to 254. A counter holds the
		/// milliseconds a key has been held modulo repeatPeriod, and its flag is true only in the
		/// Update where that sum passed the period.
		/// </summary>
		private static int[] keyboardRepeatCounters = new int[255];

		private static bool[] keyboardRepeatFlags = new bool[255];

		/// <summary>
		/// Per-pad maps keyed by each value from allButtons, filled in the static constructor with
		/// the same keys Update iterates over.
		/// </summary>
		private static Dictionary<int, int>[] gamepadRepeatCounters = new Dictionary<int, int>[4];

		private static Dictionary<int, bool>[] gamepadRepeatFlags = new Dictionary<int, bool>[4];

		private static Dictionary<int, int> mouseRepeatCounters = new Dictionary<int, int>();

		private static Dictionary<int, bool> mouseRepeatFlags = new Dictionary<int, bool>();

		/// <summary>
		/// Repeat intervals in milliseconds: keyboard 125, pad buttons and left-stick directions
		/// 200, mouse 200.
		/// </summary>
		public static int repeatPeriod = 125;

		private static int repeatPeriodPad = 200;

		private static int repeatPeriodMouse = 200;

		/// <summary>
		/// Position i holds the key for Command i; it lines up with commandButtons and
		/// mouseButtons, which are read by the same index.
		/// </summary>
		public static List<Keys> commandKeys;

		private static List<List<Buttons>> commandButtons;

		private static List<List<MouseButtons>> mouseButtons;

		private static int[] rumbleTimer = new int[4];

		private static int[] allButtons = Utils.GetEnumInts<Buttons>(typeof(Buttons));

		private static int[] allMouseButtons = Utils.GetEnumInts<MouseButtons>(typeof(MouseButtons));

		/// <summary>
		/// Per pad, four flags in the order up, left, down, right, matching the first four
		/// commands; at most one is true per frame.
		/// </summary>
		public static bool[][] newLeftStick4DirState = new bool[4][];

		private static bool[][] oldLeftStick4DirState = new bool[4][];

		private static Dictionary<int, int>[] leftStick4DirRepeatCounters = new Dictionary<int, int>[4];

		private static Dictionary<int, bool>[] leftStick4DirRepeatFlags = new Dictionary<int, bool>[4];

		/// <summary>
		/// When false, Update clears both mouse snapshots, so clicks and scrolling read as nothing
		/// and MousePosition returns (0,0).
		/// </summary>
		public static bool mouseActive = false;

		/// <summary>
		/// Rebuilds the default keyboard mapping. Entries 0-3, 4-7 and 8-11 repeat the arrow keys
		/// because the pad has three direction groups there: d-pad plus left stick, d-pad only, and
		/// left stick only.
		/// </summary>
		public static void ResetKeys()
		{
			commandKeys = new List<Keys>();
			commandKeys.Add(Keys.Up);
			commandKeys.Add(Keys.Left);
			commandKeys.Add(Keys.Down);
			commandKeys.Add(Keys.Right);
			commandKeys.Add(Keys.Up);
			commandKeys.Add(Keys.Left);
			commandKeys.Add(Keys.Down);
			commandKeys.Add(Keys.Right);
			commandKeys.Add(Keys.Up);
			commandKeys.Add(Keys.Left);
			commandKeys.Add(Keys.Down);
			commandKeys.Add(Keys.Right);
			commandKeys.Add(Keys.Enter);
			commandKeys.Add(Keys.Back);
			commandKeys.Add(Keys.X);
			commandKeys.Add(Keys.Y);
			commandKeys.Add(Keys.L);
			commandKeys.Add(Keys.R);
			commandKeys.Add(Keys.D1);
			commandKeys.Add(Keys.D2);
			commandKeys.Add(Keys.W);
			commandKeys.Add(Keys.A);
			commandKeys.Add(Keys.S);
			commandKeys.Add(Keys.D);
			commandKeys.Add(Keys.P);
		}

		/// <summary>
		/// Builds the gamepad mapping in the same command order as ResetKeys, then seeds every
		/// counter and flag map so Update and the queries can index them directly.
		/// </summary>
		static Input()
		{
			ResetKeys();
		
			commandButtons = new List<List<Buttons>>();
			commandButtons.Add(new List<Buttons>{ Buttons.DPadUp, Buttons.LeftThumbstickUp });
			commandButtons.Add(new List<Buttons>{ Buttons.DPadLeft, Buttons.LeftThumbstickLeft });
			commandButtons.Add(new List<Buttons>{ Buttons.DPadDown, Buttons.LeftThumbstickDown });
			commandButtons.Add(new List<Buttons>{ Buttons.DPadRight, Buttons.LeftThumbstickRight });
			commandButtons.Add(new List<Buttons>{ Buttons.DPadUp });
			commandButtons.Add(new List<Buttons>{ Buttons.DPadLeft });
			commandButtons.Add(new List<Buttons>{ Buttons.DPadDown });
			commandButtons.Add(new List<Buttons>{ Buttons.DPadRight });
			commandButtons.Add(new List<Buttons>{ Buttons.LeftThumbstickUp });
			commandButtons.Add(new List<Buttons>{ Buttons.LeftThumbstickLeft });
			commandButtons.Add(new List<Buttons>{ Buttons.LeftThumbstickDown });
			commandButtons.Add(new List<Buttons>{ Buttons.LeftThumbstickRight });
			commandButtons.Add(new List<Buttons>{ Buttons.A });
			commandButtons.Add(new List<Buttons>{ Buttons.B });
			commandButtons.Add(new List<Buttons>{ Buttons.X });
			commandButtons.Add(new List<Buttons>{ Buttons.Y });
			commandButtons.Add(new List<Buttons>{ Buttons.LeftTrigger });
			commandButtons.Add(new List<Buttons>{ Buttons.RightTrigger });
			commandButtons.Add(new List<Buttons>{ Buttons.LeftShoulder });
			commandButtons.Add(new List<Buttons>{ Buttons.RightShoulder });
			commandButtons.Add(new List<Buttons>{ Buttons.RightThumbstickUp });
			commandButtons.Add(new List<Buttons>{ Buttons.RightThumbstickLeft });
			commandButtons.Add(new List<Buttons>{ Buttons.RightThumbstickDown });
			commandButtons.Add(new List<Buttons>{ Buttons.RightThumbstickRight });
			commandButtons.Add(new List<Buttons>{ Buttons.Start });
		
			for (int i = 0; i < 4; i++)
			{
				gamepadRepeatCounters[i] = new Dictionary<int, int>();
				gamepadRepeatFlags[i] = new Dictionary<int, bool>();
			
				foreach (int f in allButtons)
				{
					gamepadRepeatCounters[i].Add(f, 0);
					gamepadRepeatFlags[i].Add(f, false);
				}
			}
		
			for (int i = 0; i < 4; i++)
			{
				oldGamePadState[i] = default(GamePadState);
				newGamePadState[i] = default(GamePadState);
			}
		
			for (int i = 0; i < 4; i++)
			{
				leftStick4DirRepeatCounters[i] = new Dictionary<int, int>();
				leftStick4DirRepeatFlags[i] = new Dictionary<int, bool>();
				for (int dir = 0; dir < 4; dir++)
				{
					leftStick4DirRepeatCounters[i].Add(dir, 0);
					leftStick4DirRepeatFlags[i].Add(dir, false);
				}
			}
		
			for (int i = 0; i < 4; i++)
			{
				oldLeftStick4DirState[i] = new bool[4];
				newLeftStick4DirState[i] = new bool[4];
			}
		
			// Per-command mouse mapping of the same length; only the entry at position 12, beside
			// Enter and the A button, holds a button.
			mouseButtons = new List<List<MouseButtons>>();
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
		
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
		
			mouseButtons.Add(new List<MouseButtons>{ MouseButtons.Left });
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
		
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
		
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
			mouseButtons.Add(new List<MouseButtons>());
		
			mouseButtons.Add(new List<MouseButtons>());
		
			foreach (int i in allMouseButtons)
			{
				mouseRepeatCounters.Add(i, 0);
				mouseRepeatFlags.Add(i, false);
			}
		}

		/// <summary>
		/// Rotates a direction within its block of four commands while keeping the block. Example:
		/// command 5 with rotation 3 gives (5+3)%4 + 4*(5/4) = 0 + 4 = 4; command 2 with rotation 3
		/// gives 1.
		/// </summary>
		public static Command Rotate(Command command, int rotation)
		{
			return (Command)((int)(command + rotation) % 4 + 4 * ((int)command / 4));
		}

		/// <summary>
		/// Undoes a rotation within 0-3 only, without the block offset: command 1 with rotation 3
		/// gives (1+4-3)%4 = 2. Because C# % keeps the sign of the dividend, a rotation above
		/// command+4 gives a negative result.
		/// </summary>
		public static int InverseRotate(int command, int rotation)
		{
			return (command + 4 - rotation) % 4;
		}

		public static bool Repeat(Command command)
		{
			int activeIndex = -1;
			return Repeat(command, -1, out activeIndex);
		}

		public static bool Repeat(Command command, int index)
		{
			int activeIndex;
			return Repeat(command, index, out activeIndex);
		}

		/// <summary>
		/// True on the first press frame and then on each frame where a held input completes its
		/// repeat period. With index -1, pads 0 to 3 are tried in order and activeIndex ends as the
		/// first pad that matched, or 3 when none did. The keyboard is checked on every pad
		/// attempt, so a keyboard match reports pad 0.
		/// </summary>
		public static bool Repeat(Command command, int index, out int activeIndex)
		{
			if (index == -1)
			{
				return Repeat(command, 0, out activeIndex) ||
				Repeat(command, 1, out activeIndex) ||
				Repeat(command, 2, out activeIndex) ||
				Repeat(command, 3, out activeIndex);
			}
		
			activeIndex = index;
		
			bool keyboardResult = false;
			bool gamePadResult = false;
		
			keyboardResult = keyboardResult || keyboardRepeatFlags[(int)commandKeys[(int)command]];
		
			foreach (Buttons button in commandButtons[(int)command])
				gamePadResult = gamePadResult || gamepadRepeatFlags[index][(int)button];
		
			// Trigger is included so the first frame of a press counts, before any counter has
			// run.
			if (!Trigger(command, index) && !keyboardResult)
				return gamePadResult;
		
			return true;
		}

		public static bool Trigger(Command command)
		{
			int activeIndex = -1;
			return Trigger(command, -1, out activeIndex);
		}

		public static bool Trigger(Command command, int index)
		{
			int activeIndex;
			return Trigger(command, index, out activeIndex);
		}

		/// <summary>
		/// A fresh press: down in the current snapshot and up in the previous one, on the key or on
		/// any of the command's pad buttons. The -1 form and activeIndex behave as in Repeat.
		/// </summary>
		public static bool Trigger(Command command, int index, out int activeIndex)
		{
			if (index == -1)
			{
				return Trigger(command, 0, out activeIndex) ||
				Trigger(command, 1, out activeIndex) ||
				Trigger(command, 2, out activeIndex) ||
				Trigger(command, 3, out activeIndex);
			}
		
			activeIndex = index;
		
			bool keyboardResult = false;
			bool gamePadResult = false;
		
			keyboardResult = keyboardResult || (
				newKeyboardState.IsKeyDown(commandKeys[(int)command]) &&
				!oldKeyboardState.IsKeyDown(commandKeys[(int)command]));
		
			foreach (Buttons button in commandButtons[(int)command])
				gamePadResult = gamePadResult || (
					newGamePadState[index].IsButtonDown(button) &&
					!oldGamePadState[index].IsButtonDown(button));
		
			if (!keyboardResult)
				return gamePadResult;
		
			return true;
		}

		/// <summary>
		/// Trigger-or-repeat for one stick direction of one pad, with direction in the order up,
		/// left, down, right; index must be a pad number 0 to 3.
		/// </summary>
		public static bool LeftStick4DirTriggerOrRepeat(int direction, int index)
		{
			if (!leftStick4DirRepeatFlags[index][direction])
			{
				if (newLeftStick4DirState[index][direction])
					return !oldLeftStick4DirState[index][direction];
				else
					return false;
			}
			else
			{
				return true;
			}
		}

		public static bool Pressed(Command command)
		{
			int activeIndex = -1;
			return Pressed(command, -1, out activeIndex);
		}

		public static bool Pressed(Command command, int index)
		{
			int activeIndex;
			return Pressed(command, index, out activeIndex);
		}

		/// <summary>
		/// Level test on the current snapshot only, true on every frame the input stays down.
		/// </summary>
		public static bool Pressed(Command command, int index, out int activeIndex)
		{
			if (index == -1)
			{
				return Pressed(command, 0, out activeIndex) ||
				Pressed(command, 1, out activeIndex) ||
				Pressed(command, 2, out activeIndex) ||
				Pressed(command, 3, out activeIndex);
			}
		
			activeIndex = index;
		
			bool keyboardResult = false;
			bool gamePadResult = false;
		
			keyboardResult = keyboardResult || newKeyboardState.IsKeyDown(commandKeys[(int)command]);
		
			foreach (Buttons button in commandButtons[(int)command])
				gamePadResult = gamePadResult || newGamePadState[index].IsButtonDown(button);
		
			if (!keyboardResult)
				return gamePadResult;
		
			return true;
		}

		public static Point MousePosition()
		{
			return new Point(newMouseState.X, newMouseState.Y);
		}

		/// <summary>
		/// The same fixed 1280x720 area that IsMouseButtonDown checks.
		/// </summary>
		public static bool IsMousePositionValid()
		{
			return (newMouseState.X >= 0 && newMouseState.X < 1280 && newMouseState.Y >= 0 && newMouseState.Y < 720);
		}

		/// <summary>
		/// Compares the cumulative wheel values of the two snapshots, so it reports direction, not
		/// amount.
		/// </summary>
		public static bool MouseScrollUp()
		{
			return newMouseState.ScrollWheelValue > oldMouseState.ScrollWheelValue;
		}

		public static bool MouseScrollDown()
		{
			return newMouseState.ScrollWheelValue < oldMouseState.ScrollWheelValue;
		}

		/// <summary>
		/// Edge test like Trigger; false whenever the cursor is outside the area, since
		/// IsMouseButtonDown checks the current position.
		/// </summary>
		public static bool MouseLeftClick()
		{
			return IsMouseButtonDown(newMouseState, MouseButtons.Left) && !IsMouseButtonDown(oldMouseState, MouseButtons.Left);
		}

		public static bool MouseRightClick()
		{
			return IsMouseButtonDown(newMouseState, MouseButtons.Right) && !IsMouseButtonDown(oldMouseState, MouseButtons.Right);
		}

		/// <summary>
		/// Order matters: snapshots are shifted before reading, stick directions are derived from
		/// the filtered stick, and counters advance only after all new states exist.
		/// </summary>
		public static void Update(GameTime gameTime)
		{
			oldKeyboardState = newKeyboardState;
			newKeyboardState = Keyboard.GetState();
		
			for (int i = 0; i < 4; i++)
			{
				oldGamePadState[i] = newGamePadState[i];
			
				// Radial dead zone applied by hand to the raw stick: a vector of length 0.35 or
				// less becomes zero, and longer ones keep their full value without rescaling.
				float deadzonePad = 0.35f;
			
				GamePadState state = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.None);
				Vector2 left = state.ThumbSticks.Left;
			
				if (left.Length() <= deadzonePad)
					left = Vector2.Zero;
			
				// Rebuilds the snapshot with the filtered left stick and the other parts as read.
				newGamePadState[i] = new GamePadState(new GamePadThumbSticks(left, state.ThumbSticks.Right), state.Triggers, state.Buttons, state.DPad);
			
				UpdateLeftStick4DirState(i, left);
			}
		
			if (mouseActive)
			{
				oldMouseState = newMouseState;
				newMouseState = Mouse.GetState();
			}
			else
			{
				oldMouseState = default(MouseState);
				newMouseState = default(MouseState);
			}
		
			// Elapsed milliseconds are truncated to int in each counter step; at 16.67 ms per
			// frame each step adds 16.
			float timeDelta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
		
			for (int i = 0; i < 255; i++)
			{
				keyboardRepeatFlags[i] = false;
			
				// Worked example with repeatPeriod 125 and 16 ms frames: the counter runs 16, 32
				// ... 112 while held; on the next held frame 112+16 = 128 > 125, so the flag is
				// set and the counter becomes 128 % 125 = 3. The next repeat comes eight held
				// frames later, at 115+16 = 131.
				if (newKeyboardState.IsKeyDown((Keys)i) && oldKeyboardState.IsKeyDown((Keys)i))
				{
					if (keyboardRepeatCounters[i] + (int)timeDelta > repeatPeriod)
						keyboardRepeatFlags[i] = true;
				
					keyboardRepeatCounters[i] = (keyboardRepeatCounters[i] + (int)timeDelta) % repeatPeriod;
				}
			
				// Releasing the key restarts the count, so each new hold waits the full period
				// before its first repeat.
				if (!newKeyboardState.IsKeyDown((Keys)i))
					keyboardRepeatCounters[i] = 0;
			}
		
			// Same scheme for every pad button, using the 200 ms pad period.
			for (int i = 0; i < 4; i++)
			{
				foreach (int f in allButtons)
				{
					gamepadRepeatFlags[i][f] = false;
				
					if (newGamePadState[i].IsButtonDown((Buttons)f) && oldGamePadState[i].IsButtonDown((Buttons)f))
					{
						if (gamepadRepeatCounters[i][f] + (int)timeDelta > repeatPeriodPad)
							gamepadRepeatFlags[i][f] = true;
					
						gamepadRepeatCounters[i][f] = (gamepadRepeatCounters[i][f] + (int)timeDelta) % repeatPeriodPad;
					}
				
					if (!newGamePadState[i].IsButtonDown((Buttons)f))
						gamepadRepeatCounters[i][f] = 0;
				}
			}
		
			// Uses the direction states set per pad in the polling loop above.
			UpdateLeftStick4DirCounters(timeDelta);
		
			foreach (int i in allMouseButtons)
			{
				mouseRepeatFlags[i] = false;
			
				// With mouseActive false both snapshots are default, so no mouse counter advances.
				if (IsMouseButtonDown(newMouseState, (MouseButtons)i) && IsMouseButtonDown(oldMouseState, (MouseButtons)i))
				{
					if (mouseRepeatCounters[i] + (int)timeDelta > repeatPeriodMouse)
						mouseRepeatFlags[i] = true;
				
					mouseRepeatCounters[i] = (mouseRepeatCounters[i] + (int)timeDelta) % repeatPeriodMouse;
				}
			
				if (!IsMouseButtonDown(newMouseState, (MouseButtons)i))
					mouseRepeatCounters[i] = 0;
			}
		
			// Counts rumble time down, clamped at zero; each pad whose timer is zero is sent a
			// stop every frame. Example: a 300 ms rumble at 16 ms frames leaves 12 after 18
			// Updates and is stopped on the 19th.
			for (int i = 0; i < 4; i++)
			{
				rumbleTimer[i] = (int)System.Math.Max(0, rumbleTimer[i] - timeDelta);
			
				if (rumbleTimer[i] == 0)
					RumbleOff(i);
			}
		}

		/// <summary>
		/// Same counter scheme as the buttons, applied to the stick direction flags with the pad
		/// period.
		/// </summary>
		private static void UpdateLeftStick4DirCounters(float timeDelta)
		{
			for (int i = 0; i < 4; i++)
			{
				for (int dir = 0; dir < 4; dir++)
				{
					leftStick4DirRepeatFlags[i][dir] = false;
				
					if (newLeftStick4DirState[i][dir] && oldLeftStick4DirState[i][dir])
					{
						if (leftStick4DirRepeatCounters[i][dir] + (int)timeDelta > repeatPeriodPad)
							leftStick4DirRepeatFlags[i][dir] = true;
					
						leftStick4DirRepeatCounters[i][dir] = (leftStick4DirRepeatCounters[i][dir] + (int)timeDelta) % repeatPeriodPad;
					}
				
					if (!newLeftStick4DirState[i][dir])
						leftStick4DirRepeatCounters[i][dir] = 0;
				}
			}
		}

		/// <summary>
		/// Copies the previous directions first so edge tests can compare frames. The larger
		/// absolute component picks the axis, ties go to the vertical branch, and a zero stick sets
		/// no direction. Example: (0.6, -0.5) sets right (3); (0.5, 0.5) sets up (0).
		/// </summary>
		private static void UpdateLeftStick4DirState(int i, Vector2 leftStick)
		{
			for (int dir = 0; dir < 4; dir++)
			{
				oldLeftStick4DirState[i][dir] = newLeftStick4DirState[i][dir];
				newLeftStick4DirState[i][dir] = false;
			}
		
			//Horizontal
			if (System.Math.Abs(leftStick.X) > System.Math.Abs(leftStick.Y))
			{
				//Right
				if (leftStick.X > 0)
					newLeftStick4DirState[i][3] = true;

				//Left
				else if (leftStick.X < 0)
					newLeftStick4DirState[i][1] = true;
			}
		
			//Vertical
			else
			{
				//Up
				if (leftStick.Y > 0)
					newLeftStick4DirState[i][0] = true;

				//Down
				else if (leftStick.Y < 0)
					newLeftStick4DirState[i][2] = true;
			}
		}

		/// <summary>
		/// Starts full vibration on both motors; Update turns it off once the timer reaches zero. A
		/// later call replaces the remaining time.
		/// </summary>
		public static void Rumble(int index, int milliseconds)
		{
			rumbleTimer[index] = milliseconds;
			GamePad.SetVibration((PlayerIndex)index, 1, 1);
		}

		public static void RumbleOff(int index)
		{
			GamePad.SetVibration((PlayerIndex)index, 0, 0);
		}

		/// <summary>
		/// The position test uses the current snapshot, not ms, so for the old snapshot it also
		/// answers false once the cursor has left the area. Buttons other than Left and Right give
		/// false.
		/// </summary>
		public static bool IsMouseButtonDown(MouseState ms, MouseButtons mb)
		{
			if (!Utils.IsInside(new Rectangle(0, 0, 1280, 720), MousePosition()))
				return false;
		
			bool result = false;
		
			switch (mb)
			{
			case MouseButtons.Left:
				result = ms.LeftButton == ButtonState.Pressed;
				break;
			case MouseButtons.Right:
				result = ms.RightButton == ButtonState.Pressed;
				break;
			}
		
			return result;
		}

		/// <summary>
		/// Reports the first key in Keys enumeration order that went down this frame. When none
		/// did, it returns false and sets o to Keys.A, which callers must not read as a press.
		/// </summary>
		public static bool KeyTrigger(out Keys o)
		{
			foreach (Keys s in System.Enum.GetValues(typeof(Keys)))
			{
				if (newKeyboardState.IsKeyDown(s) && !oldKeyboardState.IsKeyDown(s))
				{
					o = s;
					return true;
				}
			}
		
			o = Keys.A;
			return false;
		}
	}
}

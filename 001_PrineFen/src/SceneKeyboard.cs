/*
 * Lets the player rebind keyboard keys, switching between a Select phase and a Set phase. In
 * Select the player picks a slot, discards, loads defaults into the window, or saves. In Set the
 * next pressed key is written into the chosen slot, then Select resumes. The window holds a flat
 * list of 17 keys in the order GetKeys builds. Saving copies those indices back into
 * Input.commandKeys, stores a copy in the game options and requests a save.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace PrineFen
{
	class SceneKeyboard : SceneBase
	{
		/// <summary>
		/// Select navigates the key list; Set waits for a raw key press.
		/// </summary>
		enum Phase
		{
			Select,
			Set
		}

		private Phase phase;

		private WindowKeys keysWindow;

		public SceneKeyboard(Game game)
			: base(game)
		{
			title = "Keyboard";
		}

		public override void Initialize()
		{
			base.Initialize();

			List<string> commands = new List<string>();
			foreach (Option option in ((Hartacon)Game).gameOptions.options)
			{
				commands.Add(option.name);
			}

			List<Keys> keys = GetKeys();

			keysWindow = new WindowKeys(Game, 0, 108, keys);
			keysWindow.Initialize();
			keysWindow.CenterH();
			keysWindow.HideIndicatorWhenNotActive();
			keysWindow.Show();
			Windows.Add(keysWindow);

			// Starting in Select activates the window and shows the command help.
			StartPhaseSelect();
		}

		private static List<Keys> GetKeys()
		{
			// The list is built as pairs. Even indices hold Up, Right, Down, Left, Cancel, Zoom,
			// Audit and Status; odd indices hold Select, Summary, Tent, Y, Camera, Rotate, Shop
			// and Recruit; index 16 holds Fullscreen. The save handler relies on exactly this
			// order.
			List<Keys> keys = new List<Keys>
			{
				Input.commandKeys[(int)Command.Up],		Input.commandKeys[(int)Command.Select],
				Input.commandKeys[(int)Command.Right],	Input.commandKeys[(int)Command.Summary],
				Input.commandKeys[(int)Command.Down],	Input.commandKeys[(int)Command.Tent],
				Input.commandKeys[(int)Command.Left],	Input.commandKeys[(int)Command.Y],
				Input.commandKeys[(int)Command.Cancel],	Input.commandKeys[(int)Command.Camera],
				Input.commandKeys[(int)Command.Zoom],	Input.commandKeys[(int)Command.Rotate],
				Input.commandKeys[(int)Command.Audit],	Input.commandKeys[(int)Command.Shop],
				Input.commandKeys[(int)Command.Status],	Input.commandKeys[(int)Command.Recruit],
				Input.commandKeys[(int)Command.Fullscreen]
			};

			return keys;
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);

			switch (phase)
			{
				case Phase.Select:
					UpdatePhaseSelect(gameTime);
					break;

				case Phase.Set:
					UpdatePhaseSet(gameTime);
					break;
			}
		}

		private void StartPhaseSelect()
		{
			phase = Phase.Select;
			keysWindow.Active = true;

			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(a, "Edit", Command.A));
			CommandHelpListAdd(new CommandHelp(b, "Discard changes", Command.B));
			CommandHelpListAdd(new CommandHelp(y, "Save and Exit", Command.Y));
			CommandHelpListAdd(new CommandHelp(x, "Reset Default", Command.X));
		}

		private void UpdatePhaseSelect(GameTime gameTime)
		{
			// Input.commandKeys is left untouched, so window edits are dropped, but a save is
			// still requested.
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				Exit();
				((Hartacon)Game).RequestSave();
				return;
			}

			if (Input.Trigger(Command.X) || Click(Command.X))
			{
				// The window is reloaded from the defaults; Input keeps its current keys until
				// Save and Exit.
				List<Keys> current = Input.commandKeys;
				Input.ResetKeys();
				List<Keys> keys = GetKeys();
				// Restoring the reference undoes the reset only if ResetKeys assigned a new list;
				// changes made in place to `current` would remain.
				Input.commandKeys = current;
				keysWindow.keys = keys;
				keysWindow.Refresh();
				return;
			}

			if (Input.Trigger(Command.Y) || Click(Command.Y))
			{
				// Each direction key is written to three slots: the command, the command + 4 and
				// the command + 8. For example, keys[0] becomes Up, Up + 4 and Up + 8.
				Input.commandKeys[(int)Command.Up] = keysWindow.keys[0];
				Input.commandKeys[(int)Command.Right] = keysWindow.keys[2];
				Input.commandKeys[(int)Command.Down] = keysWindow.keys[4];
				Input.commandKeys[(int)Command.Left] = keysWindow.keys[6];
				Input.commandKeys[(int)Command.Up + 4] = keysWindow.keys[0];
				Input.commandKeys[(int)Command.Right + 4] = keysWindow.keys[2];
				Input.commandKeys[(int)Command.Down + 4] = keysWindow.keys[4];
				Input.commandKeys[(int)Command.Left + 4] = keysWindow.keys[6];
				Input.commandKeys[(int)Command.Up + 8] = keysWindow.keys[0];
				Input.commandKeys[(int)Command.Right + 8] = keysWindow.keys[2];
				Input.commandKeys[(int)Command.Down + 8] = keysWindow.keys[4];
				Input.commandKeys[(int)Command.Left + 8] = keysWindow.keys[6];
				Input.commandKeys[(int)Command.Select] = keysWindow.keys[1];
				Input.commandKeys[(int)Command.Summary] = keysWindow.keys[3];
				Input.commandKeys[(int)Command.Tent] = keysWindow.keys[5];
				Input.commandKeys[(int)Command.Y] = keysWindow.keys[7];
				Input.commandKeys[(int)Command.Cancel] = keysWindow.keys[8];
				Input.commandKeys[(int)Command.Zoom] = keysWindow.keys[10];
				Input.commandKeys[(int)Command.Audit] = keysWindow.keys[12];
				Input.commandKeys[(int)Command.Status] = keysWindow.keys[14];
				Input.commandKeys[(int)Command.Camera] = keysWindow.keys[9];
				Input.commandKeys[(int)Command.Rotate] = keysWindow.keys[11];
				Input.commandKeys[(int)Command.Shop] = keysWindow.keys[13];
				Input.commandKeys[(int)Command.Recruit] = keysWindow.keys[15];
				Input.commandKeys[(int)Command.Fullscreen] = keysWindow.keys[16];
				// Exit does not end this handler; the options copy and the save request below
				// still run before the return.
				Exit();

				((Hartacon)Game).gameOptions.keys = new List<Keys>(Input.commandKeys);

				((Hartacon)Game).RequestSave();
				return;
			}

			// A keyboard trigger, a click on the selected item or a click on the A help entry all
			// enter Set.
			if (Input.Trigger(Command.A) || keysWindow.SelectionClick || Click(Command.A))
			{
				StartPhaseSet();
				return;
			}
		}

		private void StartPhaseSet()
		{
			phase = Phase.Set;
			keysWindow.phase = WindowKeysPhase.Set;
			keysWindow.ReDraw();
			// The command help is cleared because any key pressed next, including B, is captured
			// as the new binding.
			ClearCommandHelp();
		}

		private void UpdatePhaseSet(GameTime gameTime)
		{
			Keys key;
			// The key goes to the window's selected slot. Nothing here checks whether that key is
			// already bound to another slot.
			if (Input.KeyTrigger(out key))
			{
				keysWindow.Key = key;
				keysWindow.phase = WindowKeysPhase.Select;
				StartPhaseSelect();
				return;
			}
		}
	}
}

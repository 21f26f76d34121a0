using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace PrineFen.Tests
{
	/// <summary>
	/// The one game of the test run (MonoGame's OpenGL device allows one game in a process): the
	/// real Hartacon, created and run frame by frame on a thread of its own, with its saves in a
	/// folder of the run's own. Needs a display (Xvfb).
	/// </summary>
	public class GameFixture : IDisposable
	{
		// Runs what background threads (the database load) handed to the game's thread, as
		// MonoGame's own loop does before each frame.
		static readonly MethodInfo runQueuedActions = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);

		readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "prinefen-test-" + Guid.NewGuid().ToString("N"));
		public Hartacon Game;

		public GameFixture()
		{
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			Environment.SetEnvironmentVariable("PRINEFEN_SAVE_DIR", SaveDir);
			Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
			thread.IsBackground = true;
			thread.Start();
			Invoke(() => Game = new Hartacon());
		}

		/// <summary>
		/// Runs the action on the game's thread and waits for it.
		/// </summary>
		public void Invoke(Action action)
		{
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				work.Add(() =>
				{
					try { action(); }
					catch (Exception e) { error = e; }
					done.Set();
				});
				done.Wait();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>
		/// Runs frames until the condition holds.
		/// </summary>
		public void RunUntil(Func<bool> condition, int seconds = 90)
		{
			Invoke(() =>
			{
				Stopwatch watch = Stopwatch.StartNew();
				while (!condition())
				{
					Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "timed out in " + StartTests.TopScene(Game));
					runQueuedActions.Invoke(null, null);
					Game.RunOneFrame();
				}
			});
		}

		/// <summary>
		/// Runs frames until the scene is on top and takes input.
		/// </summary>
		public void RunUntilActive(SceneBase scene)
		{
			RunUntil(() => StartTests.TopScene(Game) == scene && scene.state == SceneState.Active);
		}

		/// <summary>
		/// Holds a key down for one frame of the game's own loop, as if pressed on the keyboard
		/// (MonoGame's keyboard state is the list of keys SDL reported down).
		/// </summary>
		public void PressKey(Microsoft.Xna.Framework.Input.Keys key)
		{
			List<Microsoft.Xna.Framework.Input.Keys> keys = (List<Microsoft.Xna.Framework.Input.Keys>)typeof(Microsoft.Xna.Framework.Input.Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			int frames = 0;
			Invoke(() => keys.Add(key));
			RunUntil(() => frames++ == 1);
			Invoke(() => keys.Remove(key));
			RunUntil(() => frames++ == 3);
		}

		/// <summary>
		/// Closes every scene above the main menu at once (a test's own scenes), and shows the
		/// menu again.
		/// </summary>
		public void ReturnToMainMenu()
		{
			// A scene still initializing on its worker thread reads openingScene: let it finish first.
			FieldInfo worker = typeof(Hartacon).GetField("sceneInitializeThread", BindingFlags.NonPublic | BindingFlags.Instance);
			RunUntil(() => !(worker.GetValue(Game) is Thread t && t.IsAlive));
			Invoke(() =>
			{
				List<SceneBase> scenes = (List<SceneBase>)typeof(Hartacon).GetField("scenes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
				while (scenes.Count > 0 && !(scenes[scenes.Count - 1] is SceneMainMenu))
					scenes.RemoveAt(scenes.Count - 1);
				foreach (string field in new[] { "openingScene", "closingScene" })
					typeof(Hartacon).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, null);
				if (scenes[scenes.Count - 1].state != SceneState.Active)
					scenes[scenes.Count - 1].Show();
			});
			RunUntil(() => StartTests.AtMainMenu(Game));
		}

		public void Dispose()
		{
			Invoke(() => Game.Dispose());
			work.CompleteAdding();
			if (Directory.Exists(SaveDir))
				Directory.Delete(SaveDir, true);
		}
	}

	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture>
	{
	}
}

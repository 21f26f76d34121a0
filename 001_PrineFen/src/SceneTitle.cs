/*
 * Runs startup loading as a three-phase state machine that SceneUpdate polls every frame. In
 * Database it asks db to load content and waits for dbLoaded. In Loading it requests the savegame,
 * waits for savegameLoaded, then starts one background thread that builds a GameMap per custom map
 * and sets customMapsLoaded. Once that flag is set, previews and players load on the update
 * thread. Ready marks the game loaded and opens the main menu, and Draw shows the game's status
 * text until then.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace PrineFen
{
	public class SceneTitle : SceneBase
	{
		private enum Phase { Database, Loading, Ready };

		private Thread mapsLoadThread;
		private Phase phase;

		/// <summary>
		/// Holds the sine of total milliseconds divided by 120, so it stays in -1..1 and repeats
		/// about every 754 ms (2π × 120).
		/// </summary>
		private double oscillator;

		public SceneTitle(Game game)
			: base(game)
		{
			this.backgroundName = "Title";
		}

		public override void Initialize()
		{
			base.Initialize();
			ClearCommandHelp();

			StartPhaseDatabase();
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);

			oscillator = Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 120);

			switch (phase) {
				case Phase.Database:
					UpdatePhaseDatabase(gameTime);
				break;

				case Phase.Loading:
					UpdatePhaseLoading(gameTime);
				break;

				case Phase.Ready:
					UpdatePhaseReady(gameTime);
				break;
			}
		}

		private void StartPhaseDatabase()
		{
			phase = Phase.Database;
			((Hartacon)Game).db.LoadContent(Game.Content);
		}

		private void UpdatePhaseDatabase(GameTime gameTime)
		{
			if (((Hartacon)Game).dbLoaded == false) return;

			StartPhaseLoading();
		}

		private void StartPhaseLoading()
		{
			phase = Phase.Loading;

			((Hartacon)Game).RequestLoad();
		}

		private void UpdatePhaseLoading(GameTime gameTime)
		{
			if (!((Hartacon)Game).savegameLoaded) return;


			// The null check starts the thread once only; later frames skip it and just poll
			// customMapsLoaded.
			if (mapsLoadThread == null) {
				mapsLoadThread = new Thread(LoadCustomMaps);
				mapsLoadThread.Start(gameTime);
			}

			// Previews and players are loaded only after the thread has filled db.maps, and they
			// run here on the update thread, not on the worker.
			if (!((Hartacon)Game).customMapsLoaded) return;

			((Hartacon)Game).db.LoadPreviews(gameTime, spriteBatch);
			((Hartacon)Game).db.LoadPlayers(GraphicsDevice);

			StartPhaseReady();
		}

		private void LoadCustomMaps(object gameTime_O)
		{
			((Hartacon)Game).status = "Loading Custom Maps...";

			// Container all loaded maps into db.maps.
			for (int i = 0; i < ((Hartacon)Game).db.customMaps.Count; i++) {
				IsoMapEditor.Classes.MapData map = ((Hartacon)Game).db.customMaps[i];

				GameMap gameMap = new GameMap(Game, map, ((Hartacon)Game).db.TilesetData(map.tilesetId), spriteBatch);
				gameMap.Initialize();
				gameMap.scene = this;
				((Hartacon)Game).db.maps.Add(gameMap);
			}

			((Hartacon)Game).status = "Custom Maps loaded...";
			((Hartacon)Game).customMapsLoaded = true;
		}

		private void StartPhaseReady()
		{
			phase = Phase.Ready;
		}

		/// <summary>
		/// Runs every frame while in Ready: it sets gameLoaded and passes this scene and a new main
		/// menu to OpenScene.
		/// </summary>
		private void UpdatePhaseReady(GameTime gameTime)
		{
			((Hartacon)Game).gameLoaded = true;

			SceneMainMenu sceneMainMenu = new SceneMainMenu(Game);
			((Hartacon)Game).OpenScene(this, sceneMainMenu);
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			switch (phase) {
				case Phase.Database:
				case Phase.Loading:
					Utils.DrawTextBordered(spriteBatch,
											new Rectangle(64, 688, 1240, 24),
											((Hartacon)Game).status,
											systemFont,
											Color.White, Color.Black,
											0.95f);
				break;
			}
		}
	}
}

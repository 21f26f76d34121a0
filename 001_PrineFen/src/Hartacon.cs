/*
 * Runs the game's main loop: it sets up graphics and the Steam-backed player and session, keeps a
 * stack of scenes whose top entry is the one updated and drawn, and loads and saves the player's
 * parties, campaigns, options and custom maps. Scene changes are requested through OpenScene,
 * SwitchScene or CloseScene and carried out later by UpdateScenes, which initializes a new scene
 * on a worker thread while Draw shows an animated loading text. Saving and loading are also
 * deferred: RequestSave and RequestLoad set flags and may open the storage device selector, and
 * UpdateSave and UpdateLoad finish the work on a later frame once a device is known. While a
 * message window is open it takes all input and pauses everything else in Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Steamworks;

using ValsaRel;

using BelveVik;

namespace PrineFen
{
    /// <summary>
    /// Derives from the XNA Game class, so the framework calls Initialize, LoadContent, Update,
    /// Draw and UnloadContent on it.
    /// </summary>
    public class Hartacon : Game
    {
        SpriteBatch spriteBatch;
        /// <summary>
        /// Static, so other code can reach the device manager without a reference to the game; it
        /// is assigned in the constructor.
        /// </summary>
        public static GraphicsDeviceManager graphicsDeviceManager;
        BlendState bs;
        SpriteFont titleFont;
        public string status = "Loading...";
        /// <summary>
        /// Written into every save and compared on load, so changing it decides whether older save
        /// files are fully restored.
        /// </summary>
        public string version = "v7.14";
        /// <summary>
        /// Holds the millisecond part of the total game time, 0 to 999, and drives the loading-text
        /// animation in Draw.
        /// </summary>
        double oscillator;

        //Saved game data
        public Database db;
        public List<Party> allParties;
        public List<CampaignSavedata> campaignsSavedataList;
        public List<Campaign> allCampaigns;
        public GameOptions gameOptions;

        SceneTitle titleScene;
        /// <summary>
        /// Used as a stack: the last element is the active scene, and lower entries stay in the
        /// list until removed.
        /// </summary>
        List<SceneBase> scenes;
        SceneBase activeScene;
        /// <summary>
        /// Scene waiting to be pushed by UpdateScenes; InitializeOpeningScene sets it back to null
        /// once the new scene's Initialize has returned.
        /// </summary>
        SceneBase openingScene;
        /// <summary>
        /// Scene waiting to be removed once its fade-out has left it Hidden.
        /// </summary>
        SceneBase closingScene;
        Thread sceneInitializeThread;
        
        //
        //Save & Load
        //
        bool GameSaveRequested = false;
        /// <summary>
        /// When several requests arrive before the next frame, they collapse into one pending load.
        /// </summary>
        bool GameLoadRequested = false;
        /// <summary>
        /// Once set, RequestSave returns at once for the rest of the run.
        /// </summary>
        bool GameSaveDisabled = false;

        StorageDevice device;
        public IAsyncResult StorageDeviceSelectionResult;

        /// <summary>
        /// Shared by save and load, so only one device selector is open at a time and whichever
        /// update sees it complete first takes the chosen device.
        /// </summary>
        bool ShowingDeviceSelector;

        public bool musicLoaded;
        public bool dbLoaded;
        public bool savegameLoaded;
        public bool customMapsLoaded;
        /// <summary>
        /// While false, UpdateScenes keeps running even when the window is not active.
        /// </summary>
        public bool gameLoaded;

        //Steam
        public Session session;
        public Player player;

        WindowMessage messageWindow;
        
        /// <summary>
        /// Sets a 1280x720 back buffer, creates a blend state, and creates the empty party,
        /// campaign and custom map lists so later code can add to them before any save is loaded.
        /// </summary>
        public Hartacon()
        {
            //Graphics
            GraphicsDeviceManager gdm = new GraphicsDeviceManager(this);

            //Game Window    
            gdm.PreferredBackBufferWidth = 1280;
            gdm.PreferredBackBufferHeight = 720;

            //Apply changes (!)
            gdm.ApplyChanges();            
            
            Content.RootDirectory = "Content";

            graphicsDeviceManager = gdm;

            // Standard non-premultiplied alpha blending, where the result is the source times its
            // alpha plus the destination times one minus that alpha; Draw passes it to every
            // sprite batch.
            bs = new BlendState();
            bs.AlphaBlendFunction = BlendFunction.Add;
            bs.AlphaDestinationBlend = Blend.InverseSourceAlpha;
            bs.AlphaSourceBlend = Blend.SourceAlpha;
            bs.ColorBlendFunction = BlendFunction.Add;
            bs.ColorDestinationBlend = Blend.InverseSourceAlpha;
            bs.ColorSourceBlend = Blend.SourceAlpha;

            //Database
            db = new Database(this);

            //Parties
            allParties = new List<Party>();
            //Campaigns
            campaignsSavedataList = new List<CampaignSavedata>();
            allCampaigns = new List<Campaign>();

            db.customMaps = new List<IsoMapEditor.Classes.MapData>();
            
            gameOptions = new GameOptions();
            gameOptions.Init();
        }

        /// <summary>
        /// Builds a new list on each call, so callers may change it without touching allParties.
        /// </summary>
        public List<Party> GetParties(GameMode partyType)
        {
            List<Party> parties = new List<Party>();
            foreach (Party party in allParties)
            {
                if (party.type == partyType)
                {
                    parties.Add(party);
                }
            }
            return parties;
        }

        /// <summary>
        /// Returns one more than the highest party id, and never less than 1. With no parties it
        /// returns 1; with ids 1 and 4 it returns 5.
        /// </summary>
        public int GetNewPartyId()
        {
            int id = 1;
            foreach (Party party in allParties)
            {
                id = Math.Max(id, party.id + 1);
            }
            return id;
        }

        /// <summary>
        /// Returns the first party with that id, or null when none matches.
        /// </summary>
        public Party GetParty(int partyId)
        {
            foreach (Party party in allParties)
            {
                if (party.id == partyId)
                {
                    return party;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds every Campaign object from the saved data and loads its content. Run it after a
        /// load replaces campaignsSavedataList, since GetSaveData does not touch allCampaigns.
        /// </summary>
        public void RefreshCampaigns()
        {
            allCampaigns.Clear();

            Campaign campaign;
            foreach (CampaignSavedata savedata in campaignsSavedataList)
            {
                campaign = new Campaign(this, savedata);
                campaign.LoadContent(this, Content);
                allCampaigns.Add(campaign);
            }
        }

        /// <summary>
        /// Converts the live campaigns back into savedata. Only campaignsSavedataList is
        /// serialized, so call this before RequestSave or campaign changes are not saved.
        /// </summary>
        public void SaveCampaigns()
        {
            campaignsSavedataList.Clear();

            CampaignSavedata savedata;
            foreach (Campaign campaign in allCampaigns)
            {
                savedata = new CampaignSavedata(campaign);
                campaignsSavedataList.Add(savedata);
            }
        }

        /// <summary>
        /// When the window regains focus, clears the back buffer to white and asks every window of
        /// the active scene to redraw.
        /// </summary>
        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);

            //BLANK bff
            if (graphicsDeviceManager != null)
            {
                graphicsDeviceManager.GraphicsDevice.Clear(Color.White);

                if (activeScene != null)
                {
                    foreach (Window window in activeScene.Windows)
                    {
                        window.ReDraw();
                    }
                }
            }
        }

        /// <summary>
        /// In XNA, base.Initialize calls LoadContent, so the sprite batch and fonts exist before
        /// the title scene is built below.
        /// </summary>
        protected override void Initialize()
        {
            //Init the base (including game services)
            base.Initialize();

            session = new Session(this);
            // Settings PRINEFEN_SERVER and PRINEFEN_PORT point the client at another server.
            session.server = Environment.GetEnvironmentVariable("PRINEFEN_SERVER") ?? "www.game-server.example";
            // Falls back to port 80 when the variable is missing or is not a valid integer.
            session.port = int.TryParse(Environment.GetEnvironmentVariable("PRINEFEN_PORT"), out int port) ? port : 80;
            player = new Player();

            // The player's Steam id is filled in here; it later names the save container and file
            // and is checked against loaded saves.
            Steam.SetMySteamId(player);
            Steam.SetMySteamUsername(player);
            Steam.SetMySteamAvatar(player, this.GraphicsDevice, this);

            scenes = new List<SceneBase>();
            titleScene = new SceneTitle(this);
            titleScene.Initialize();
            // The title scene starts as the only entry in the stack, so it is the first active
            // scene.
            scenes.Add(titleScene);
            titleScene.Show();

            Window.Position = new Point(72, 12);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            Services.AddService(typeof(SpriteBatch), spriteBatch);

            titleFont = Content.Load<SpriteFont>("Resources/Fonts/YikesLargeImageFont");
            CommandHelpImages.LoadContent(Content);
        }

        protected override void UnloadContent()
        {
            Content.Unload();
        }

        /// <summary>
        /// Forces a garbage collection after the base class has released its resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            GC.Collect();
        }
        /// <summary>
        /// Order each frame: Steam callbacks, exit handling, input and scenes, session, then any
        /// pending load and save.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            SteamAPI.RunCallbacks();

            // A connected session is sent a leave message and closed first. The game only exits
            // once the session reports Offline, and this is checked again each frame.
            if (ExitRequested)
            {
                if (session.state == SessionState.Connected)
                {
                    NetMessage message = Protocol.WriteLeave(session.NewMessage());
                    session.SendMessage(message);
                    session.Close();
                }
                if (session.state == SessionState.Offline)
                {
                    Exit();
                    return;
                }
            }

            if (IsActive)
            {
                //For blinking
                oscillator = gameTime.TotalGameTime.Milliseconds;
                
                Input.Update(gameTime);
                // An open message window is modal. The early return skips scene updates and also
                // UpdateSession, UpdateLoad and UpdateSave until button A closes it.
                if (messageWindow != null)
                {
                    messageWindow.Update(gameTime);
                    if (Input.Trigger(Command.A) || messageWindow.Click(Command.A))
                    {
                        CloseMessage();
                    }
                    return;
                }

                UpdateScenes(gameTime);
            }
            else if (!gameLoaded)
            {
                // Keeps loading scenes moving while the window is in the background, but only
                // until gameLoaded is set.
                UpdateScenes(gameTime);
            }
            
            UpdateSession(gameTime);

            // Pending loads wait until the database is ready, because loading builds parties and
            // characters that rely on it.
            if (dbLoaded)
            {
                UpdateLoad(gameTime);
            }
            UpdateSave();
        }

        void UpdateSession(GameTime gameTime)
        {
            if (session != null) session.Update(gameTime);
        }

        /// <summary>
        /// Updates the top scene, then carries out pending scene changes by state. Remove swaps the
        /// top scene for openingScene. Initialize waits for the worker thread to stop and then
        /// shows the scene. Hidden either pushes openingScene on top of the hidden scene, or
        /// removes closingScene and shows the scene below it.
        /// </summary>
        void UpdateScenes(GameTime gameTime)
        {
            // Called only from Update, so the scene list is never empty at this point.
            activeScene = scenes[scenes.Count - 1];
            if (activeScene.Enabled)
            {
                activeScene.Update(gameTime);
            }
            else
            {
                activeScene.ExternalUpdate(gameTime);
            }
            // Set after SwitchScene, so openingScene is expected to be non-null here. The new
            // scene takes the old one's place instead of going on top of it.
            if (activeScene.state == SceneState.Remove)
            {
                scenes.Remove(activeScene);
                scenes.Add(openingScene);
                activeScene = openingScene;
                openingScene.state = SceneState.Initialize;
                // Scene initialization runs off the main thread, so the loop keeps drawing the
                // loading text in the meantime.
                sceneInitializeThread = new Thread(new ThreadStart(InitializeOpeningScene));
                sceneInitializeThread.Start();
            }
            // Shows the scene only after the worker thread has finished; until then Draw shows the
            // loading text for it.
            if (activeScene.state == SceneState.Initialize)
            {
                if (sceneInitializeThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    activeScene.Show();
                }
            }
            // After OpenScene the hidden sender stays in the stack below the new scene, and this
            // frame activeScene is still the sender. The pushed scene becomes active on the next
            // frame.
            if (activeScene.state == SceneState.Hidden)
            {
                // Cleared by InitializeOpeningScene once initialization finishes, so a scene is
                // not pushed twice.
                if (openingScene != null)
                {
                    activeScene.Visible = false;
                    scenes.Add(openingScene);
                    openingScene.state = SceneState.Initialize;
                    sceneInitializeThread = new Thread(new ThreadStart(InitializeOpeningScene));
                    sceneInitializeThread.Start();
                }
                // Set by CloseScene. The scene below becomes active again and is shown.
                if (closingScene != null)
                {
                    scenes.Remove(closingScene);
                    closingScene = null;
                    System.GC.Collect();
                    activeScene = scenes[scenes.Count - 1];
                    activeScene.Show();
                }
            }
        }

        /// <summary>
        /// Runs on sceneInitializeThread and clears openingScene once Initialize returns.
        /// </summary>
        void InitializeOpeningScene()
        {
            openingScene.Initialize();
            openingScene = null;
        }

        /// <summary>
        /// Fades out the sender and queues newScene. The sender stays on the stack, and
        /// UpdateScenes pushes the new scene once the sender is Hidden.
        /// </summary>
        public void OpenScene(SceneBase senderScene, SceneBase newScene)
        {
            senderScene.FadeOut();
            openingScene = newScene;
        }

        /// <summary>
        /// Like OpenScene, but the sender is marked for removal and replaced by the new scene.
        /// </summary>
        public void SwitchScene(SceneBase senderScene, SceneBase newScene)
        {
            senderScene.FadeOutAndRemove();
            openingScene = newScene;
        }

        /// <summary>
        /// Queues the sender for removal; UpdateScenes drops it and shows the scene below once the
        /// sender is Hidden.
        /// </summary>
        public void CloseScene(SceneBase senderScene)
        {
            senderScene.FadeOut();
            closingScene = senderScene;
        }

        /// <summary>
        /// Removes the scene just below the top at once, without any fade, and needs at least two
        /// scenes in the stack.
        /// </summary>
        public void CloseParentScene()
        {
            SceneBase lastScene = scenes[scenes.Count - 2];
            scenes.Remove(lastScene);
        }

        public bool ExitRequested;

        public void RequestSave()
        {
            if (GameSaveDisabled) return; //ERROR or DATA PROTECTION

            GameSaveRequested = true;
            // A device that is still connected is reused, and UpdateSave then saves on the next
            // frame without opening the selector.
            if (device == null || !device.IsConnected)
            {
                device = null;
                if (!ShowingDeviceSelector)
                {
                    ShowingDeviceSelector = true;
                    StorageDeviceSelectionResult = StorageDevice.BeginShowSelector(
                        PlayerIndex.One, null, null);
                }
            }
        }

        /// <summary>
        /// Always asks for a device through the selector unless one is already open, even if a
        /// device is already connected.
        /// </summary>
        public void RequestLoad()
        {
            GameLoadRequested = true;
            if (!ShowingDeviceSelector)
            {
                ShowingDeviceSelector = true;
                StorageDeviceSelectionResult = StorageDevice.BeginShowSelector(
                    PlayerIndex.One, null, null);
            }
        }

        /// <summary>
        /// A save started through the selector waits for the selection to finish. Without a
        /// selector it saves to the current device if that is still connected. In both cases the
        /// request is cleared, and nothing is saved when no connected device is available.
        /// </summary>
        void UpdateSave()
        {
            if (GameSaveRequested)
            {
                if (ShowingDeviceSelector)
                {
                    if (StorageDeviceSelectionResult.IsCompleted)
                    {
                        ShowingDeviceSelector = false;
                        device = StorageDevice.EndShowSelector(
                            StorageDeviceSelectionResult);
                        if (device != null && device.IsConnected)
                        {
                            DoSaveGame(device);
                        }
                        GameSaveRequested = false;
                    }
                }
                else
                {
                    // Also reached when UpdateLoad in the same frame consumed a selector that both
                    // requests were waiting on, so the save reuses the device chosen for the load.
                    if (device != null && device.IsConnected)
                    {
                        DoSaveGame(device);
                    }
                    GameSaveRequested = false;
                }
            }
        }

        /// <summary>
        /// Loads from the chosen device, or keeps the defaults with a message when none is
        /// connected. In every path savegameLoaded is set, which marks the load attempt as finished
        /// rather than successful.
        /// </summary>
        void UpdateLoad(GameTime gameTime)
        {
            if (GameLoadRequested)
            {
                if (ShowingDeviceSelector)
                {
                    if (StorageDeviceSelectionResult.IsCompleted)
                    {
                        ShowingDeviceSelector = false;
                        device = StorageDevice.EndShowSelector(
                            StorageDeviceSelectionResult);
                        if (device != null && device.IsConnected)
                        {
                            DoLoadGame(device, gameTime);                                                        
                        }
                        else
                        {
                            ShowMessage(new List<string>() { "No storage device available. Default settings loaded (1)." });
                        }
                       
                        GameLoadRequested = false;
                        savegameLoaded = true;
                    }
                }
                else
                {
                    // Reached when a load is pending but no selector is open, for example after
                    // UpdateSave has already taken the selection.
                    ShowMessage(new List<string>() { "No storage device available. Default settings loaded (2)." });
                    GameLoadRequested = false;
                    savegameLoaded = true;
                }
            }
        }
        
        /// <summary>
        /// Opens the container named after the player id and waits for it, blocking the main
        /// thread. The inner catch makes sure the container is disposed even when writing fails,
        /// and the outer catch reports failures to open the container.
        /// </summary>
        void DoSaveGame(StorageDevice device)
        {
            try
            {
                IAsyncResult result = device.BeginOpenContainer(player.Id.ToString(), null, null);

                // Blocks the game loop until the storage container is ready.
                result.AsyncWaitHandle.WaitOne();
                StorageContainer container = device.EndOpenContainer(result);

                result.AsyncWaitHandle.Close();

                try
                {
                    SaveGameDataEncrypted(container);                    
                }
                catch (Exception) //ERROR on save
                {
                    ShowMessage(new List<string>() { "Error during data saving." });
                }

                container.Dispose();
            }
            catch (Exception) //ERROR N saveload
            {
                ShowMessage(new List<string>() { "Error during data saving." });
            }
        }

        /// <summary>
        /// Replaces the player's save file with the encrypted XML form of the player id, version,
        /// parties, campaign savedata, options and custom maps.
        /// </summary>
        private void SaveGameDataEncrypted(StorageContainer container)
        {
            string filename = player.Id.ToString() + ".sav";

            // An existing file is deleted first, so the new file holds only this save.
            if (container.FileExists(filename))
            {
                container.DeleteFile(filename);
            }

            Stream stream = container.CreateFile(filename);
            XmlSerializer serializer = new XmlSerializer(typeof(HartaconSavedata));

            // Serializes into memory first so the whole document can be encrypted in one call
            // before anything is written to the file.
            MemoryStream ms1 = new MemoryStream();
            serializer.Serialize(ms1, new HartaconSavedata(player.Id, version, allParties, campaignsSavedataList, gameOptions, db.customMaps));
            byte[] data = ms1.ToArray();

            // The key and initialization vector must match the ones in LoadGameDataEncrypted byte
            // for byte, or saved files can no longer be decrypted.
            byte[] key = System.Text.Encoding.Unicode.GetBytes("PLACEHOLDER_KEY0");
            byte[] initVec = new byte[16];
            byte[] e = Encryption.Encrypt(data, key, initVec);

            stream.Write(e, 0, e.Length);

            stream.Close();
        }

        /// <summary>
        /// Mirrors DoSaveGame, with messages 3 and 4 telling decode failures apart from failures to
        /// open the container.
        /// </summary>
        private void DoLoadGame(StorageDevice device, GameTime gameTime)
        {            
            try
            {
                IAsyncResult result = device.BeginOpenContainer(player.Id.ToString(), null, null);

                result.AsyncWaitHandle.WaitOne();
                StorageContainer container = device.EndOpenContainer(result);
                             
                result.AsyncWaitHandle.Close();

                try
                {
                    LoadGameDataEncrypted(container,gameTime);                    
                }
                catch (Exception) //ERROR
                {
                    ShowMessage(new List<string>() { "Error during data loading (3)." });
                }

                container.Dispose();
            }
            catch (Exception) //ERROR N saveload
            {
                ShowMessage(new List<string>() { "Error during data loading (4)." });
            }
        }

        /// <summary>
        /// Clears the parties, then fills them either from the save or with generated defaults.
        /// Afterwards it loads every party's content and characters, applies the options and
        /// updates fullscreen mode.
        /// </summary>
        private void LoadGameDataEncrypted(StorageContainer container, GameTime gameTime)
        {
            // Reset first, so a load replaces the parties instead of adding to the ones already in
            // memory.
            allParties = new List<Party>();

            string filename = player.Id.ToString() + ".sav";

            if (container.FileExists(filename))
            {
                try
                {
                    using (Stream stream = container.OpenFile(filename, FileMode.Open))
                    {
                        byte[] cryptedData = new byte[stream.Length];
                        // Reads the whole file in one call; its length is cast to int.
                        stream.Read(cryptedData, 0, (int)stream.Length);

                        byte[] key = System.Text.Encoding.Unicode.GetBytes("PLACEHOLDER_KEY0");
                        byte[] initVec = new byte[16];
                        byte[] data = Encryption.Decrypt(cryptedData, key, initVec);

                        MemoryStream ms2 = new MemoryStream(data);

                        XmlSerializer serializer2 = new XmlSerializer(typeof(HartaconSavedata));
                        HartaconSavedata savedata = (HartaconSavedata)serializer2.Deserialize(ms2);

                        stream.Close();

                        // A save written under another Steam id is not used, and saving is turned
                        // off so that file stays as it is.
                        if (savedata.steamUserId != player.Id)
                        {
                            ShowMessage(new List<string> { "Saved data not recognized. Saving disabled.", "Loading default settings." });
                            GameSaveDisabled = true;
                            LoadDefaultParties();
                        }
                        else if (savedata.version == version)
                        {
                            GetSaveData(savedata,true,true);
                        }
                        else if (savedata.version == "beta v7.6" || savedata.version == "beta v7.7" || savedata.version == "beta v7.8" || savedata.version == "beta v7.9" || savedata.version == "beta v7.10" || savedata.version == "beta v7.11" || savedata.version == "beta v7.12" || savedata.version == "beta v7.13")
                        {
                            // For these older versions only the custom maps and options are
                            // imported, while parties and campaigns are replaced by defaults.
                            ShowMessage(new List<string> { "Parties and Campaigns from previous versions", "cannot be loaded.", "Loading default Parties."});
                            LoadDefaultParties();
                            GetSaveData(savedata, false, false);
                        }
                        else
                        {
                            // For any other version nothing is imported, and the options keep the
                            // values set by Init in the constructor.
                            ShowMessage(new List<string> { "Saved data from version " + savedata.version + " cannot be loaded.", "Loading default settings." });
                            LoadDefaultParties();
                        }
                    }
                }
                catch (Exception)
                {
                    ShowMessage(new List<string> { "Error reading saved data (5). Loading default settings." });
                    LoadDefaultParties();
                }
            }
            else
            {
                LoadDefaultParties();
            }

            // Runs for default and loaded parties alike, after allParties has its final contents.
            foreach (Party party in allParties)
            {
                party.LoadContent(Content);
                party.InitializeCharacters(this);
            }
            ApplyOptions();

            CheckFullscreen(gameTime);
        }

        /// <summary>
        /// The two flags choose whether parties and campaign savedata are imported. Custom maps and
        /// options are always taken from the save.
        /// </summary>
        private void GetSaveData(HartaconSavedata savedata, bool parties, bool campaigns)
        {
            //Parties
            if (parties)
            {
                foreach (PartySavedata psd in savedata.partiesSavedataList)
                {
                    allParties.Add(new Party(psd, this));
                }
            }

            //Custom Maps
            db.customMaps = savedata.customMaps;

            //Use savedata options
            gameOptions.Import(savedata.gameOptions);

            //Campaigns
            if (campaigns)
            {
                // Only the savedata list is replaced; RefreshCampaigns must run to rebuild the
                // Campaign objects.
                campaignsSavedataList = savedata.campaignsSavedataList;
            }
        }

        /// <summary>
        /// Adds four random parties with four generated characters each, using a generator seeded
        /// from the current millisecond.
        /// </summary>
        private void LoadDefaultParties()
        {
            int seed = DateTime.Now.Millisecond;
            HTRandom rnd = new HTRandom(seed);

            for (int i = 0; i < 4; i++)
            {
                // Recomputed on every pass, so the parties get consecutive ids above any existing
                // one, and 1, 2, 3, 4 when the list starts empty.
                int newId = 1;
                foreach (Party party in allParties)
                {
                    newId = Math.Max(newId, party.id + 1);
                }
                Party defaultParty = new Party(rnd, GameMode.Random, this);
                defaultParty.id = newId;
                defaultParty.LoadContent(Content);
                allParties.Add(defaultParty);
                for (int j = 0; j < 4; j++)
                {
                    int newClass = GameValues.availableClasses[rnd.Next(GameValues.availableClasses.Length)];
                    // The level comes from two nested random draws.
                    int level = rnd.Next(1 + rnd.Next(4));
                    Character newChar = db.GenerateCharacter(rnd, -1, newClass, 1, true, level);
                    defaultParty.AddCharacter(newChar);
                }
            }
        }

        /// <summary>
        /// Copies the options into the audio and input settings.
        /// </summary>
        public void ApplyOptions()
        {
            // The volume options are divided by 20 to reach the 0 to 1 range these properties use.
            // A value of 10 gives 0.5.
            SoundEffect.MasterVolume = gameOptions.EffectsVolume / 20f;
            MediaPlayer.Volume = gameOptions.MusicVolume / 20f;
            // Each speed step shortens the key repeat period by 25 ms: speed 1 gives 175 ms and
            // speed 3 gives 125 ms.
            Input.repeatPeriod = 175 - (gameOptions.KeyRepeatSpeed - 1) * 25; // 25ms diff
            Input.mouseActive = (gameOptions.Mouse == 1);
            // Custom key bindings replace the defaults only when the options hold at least one
            // key.
            if (gameOptions.keys.Count > 0)
            {
                Input.commandKeys = new List<Microsoft.Xna.Framework.Input.Keys>(gameOptions.keys);
            }
        }

        /// <summary>
        /// Draws everything within one sprite batch, sorted front to back with the alpha blend
        /// state. This is either the active scene or, while it initializes, the loading text,
        /// followed by any message window on top.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            //Clear the back buffer.
            graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);

            spriteBatch.Begin(SpriteSortMode.FrontToBack, bs);

            base.Draw(gameTime);
            // activeScene is set in UpdateScenes, so Draw relies on at least one Update having run
            // first.
            if (activeScene.state != SceneState.Initialize)
            {
                activeScene.Draw(gameTime);
            }
            else
            {
                // Splits each second into four 250 ms steps. At 620 ms the tick is 2, which shows
                // "Loading..", and ticks of 3 or more show three dots.
                int tick = (int)(oscillator / 250);
                string text = "";
                switch (tick)
                {
                    case 0:
                        text = "Loading";
                        break;
                    case 1:
                        text = "Loading.";
                        break;
                    case 2:
                        text = "Loading..";
                        break;
                    default:
                        text = "Loading...";
                        break;
                }

                Utils.DrawText(spriteBatch, new Rectangle(600, 400, 280, 32), text, titleFont, Color.White, 1f);
            }

            // Drawn after the scene, in the same batch, so the message appears over it.
            if (messageWindow != null)
            {
                messageWindow.Draw(spriteBatch);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Replaces any message already open, so only one is shown at a time. The window is created
        /// at 480 by 30, centered, and closed with button A.
        /// </summary>
        public void ShowMessage(List<string> text)
        {
            messageWindow = new WindowMessage(this, 0, 0, 480, 30, text);
            messageWindow.Initialize();
            messageWindow.LoadMidButton(Command.A, Content.Load<Texture2D>("Resources/Pictures/Letter-A-icon"));
            messageWindow.Center();
            messageWindow.Show();
        }

        public void CloseMessage()
        {
            messageWindow = null;
        }

        /// <summary>
        /// Only acts when the fullscreen option differs from the current mode. It then applies the
        /// new mode, moves the window to the top-left corner in fullscreen or back to 72,12 in
        /// windowed mode, and reloads the database previews.
        /// </summary>
        public void CheckFullscreen(GameTime gameTime)
        {
            if (graphicsDeviceManager.IsFullScreen != (gameOptions.FullScreen == 1))
            {
                graphicsDeviceManager.IsFullScreen = gameOptions.FullScreen == 1;
                graphicsDeviceManager.ApplyChanges();

                if (gameOptions.FullScreen == 1)
                {
                    Window.Position = new Point(0, 0);
                }
                else
                {
                    Window.Position = new Point(72, 12);
                }

                RenderTarget2D renderTarget = new RenderTarget2D(graphicsDeviceManager.GraphicsDevice, 2048, 1536);
                db.LoadPreviews(gameTime, spriteBatch);
            }
        }
    }
}

/*
 * Runs the map editor scene as a phase state machine. SceneUpdate dispatches on the phase field to
 * one UpdatePhase method per phase, and each StartPhase method sets phase, shows or activates the
 * windows it needs and rebuilds the command help. From the main menu the user creates maps,
 * browses campaign, local or online maps, and views, edits, renames, clones, deletes, uploads or
 * downloads them; previousPhase records where shared phases such as map view, delete confirmation
 * and the connect step must return. Editing loads a GameMap around the cursor tile, paints the
 * tile chosen in a tile select window, and SaveMap writes the data and a scaled preview back to
 * the game database. Requests go out through the game's session, and CheckServerMessage, run after
 * each phase update, applies page and upload replies only while the matching wait phase is still
 * current.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using IsoMapEditor;
using IsoMapEditor.Classes;

using BelveVik;

#endregion

namespace PrineFen
{
    /// <summary>
    /// Editor state lives in fields that outlive individual phases: the windows built once in
    /// Initialize are shown, hidden and activated by each phase, while tileSelectWindow and
    /// currentMap are rebuilt for each editing session. Each StartPhase method sets phase before
    /// anything else, and CheckServerMessage, which runs after the phase update in the same frame,
    /// branches on that value.
    /// </summary>
    public class SceneMapEditor : SceneBase
    {

        #region Enums

        /// <summary>
        /// Positions of the three entries added to mapOptions in Initialize. NewMap casts these
        /// values to index that list, so the enum order and the insertion order must stay the same.
        /// </summary>
        private enum MapOptionsEnum { Tileset, Width, Height }
        /// <summary>
        /// One value per editor state. SceneUpdate maps most of them to an UpdatePhase method;
        /// OnlineMapDelete and OnlineMapDownload have no case there because their StartPhase
        /// methods move on to Connect or OnlineMapRequest before returning.
        /// </summary>
        private enum Phase { Command, NewMapOptions, LocalMapSelection,
            LocalMapCommand, InputMapName, MapView, TileSelection,
            MapNavigation, UploadLocalMap, DeleteMapConfirm,
            CampaignMapSelection, CampaignMapCommand, Connect,
            OnlineSearchCommand, OnlineSearchOptions, OnlineSearchInput,
            OnlineMapRequest, OnlineMapSelection, OnlineMapCommand,
            OnlineMapDelete, OnlineMapDownload }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the cursor tile. LoadMap hands this scene to the GameMap together with
        /// CameraMode.AreaCenter.
        /// </summary>
        public Point AreaCenter
        {
            get { return currentTile; }
        }

        #endregion

        #region Members

        /// <summary>
        /// The GameMap being viewed or edited. LoadMap creates it and adds it to Components;
        /// SaveMap and leaving map view remove it again.
        /// </summary>
        private GameMap currentMap;
        /// <summary>
        /// Cursor tile in map coordinates, X as column and Y as row. LoadMap centres it, and the
        /// movement code changes it one neighbour at a time, only to positions IsPositionInMap
        /// accepts.
        /// </summary>
        private Point currentTile;
        /// <summary>
        /// Rotation of the tile being placed, kept in 0..3 by the modulo steps in
        /// UpdatePhaseMapNavigation and passed to Iso.RotateX, Iso.RotateY and SetMapObject.
        /// </summary>
        private int currentTileOrientation;
        /// <summary>
        /// Tileset of the loaded map, looked up by LoadMap; the tile select window, object
        /// placement and preview content paths all use it.
        /// </summary>
        private TilesetData currentTileset;
        private Phase phase;
        /// <summary>
        /// Phase to return to or resume after a shared phase: map view, delete confirmation and
        /// LoginResult read it to decide where control goes next.
        /// </summary>
        private Phase previousPhase;
        /// <summary>
        /// Id of the map loaded by LoadMap; SaveMap stores the rendered preview under this id.
        /// </summary>
        private int currentMapId;

        /// <summary>
        /// Tileset, width and height options for a new map, in MapOptionsEnum order.
        /// </summary>
        private List<Option> mapOptions;

        private List<string> commandList;
        private WindowCommand commandWindow;

        private List<string> mapCommandList;
        private WindowCommand mapCommandWindow;

        private List<string> searchCommandList;
        private WindowCommand searchCommandWindow;

        private WindowMapSelectPreviews mapSelectWindow;
        /// <summary>
        /// Created anew for each edit session in StartPhaseTileSelection and stays null until the
        /// first edit; SetMapIndicator and AllPositionsInMap read the selected tile from it.
        /// </summary>
        private WindowTileSelect tileSelectWindow;

        private WindowConfirm deleteMapConfirmWindow;

        private WindowFastOptions optionsWindow;
        /// <summary>
        /// One keyboard window is shared by map renaming and search text input; each caller fills
        /// Text on entry and clears it on exit.
        /// </summary>
        private WindowKeyboard keyboardWindow;
        /// <summary>
        /// Shared status box for the upload, download-list and connect waits; each phase sets its
        /// Text before showing it.
        /// </summary>
        private WindowMessage messageWindow;

        /// <summary>
        /// Maps of the current online page, filled by each DataUpdateReply2. SceneUpdate also walks
        /// this list when a new avatar becomes available.
        /// </summary>
        private List<MapData> onlineMaps;
        /// <summary>
        /// Current page and total page count of the online list. The page is reset to 0 from the
        /// main menu and stepped with wrap-around in UpdatePhaseOnlineMapSelection.
        /// </summary>
        private int onlineMapsPage, onlineMapsNumPages;
        private WindowFastOptions searchWindow;
        /// <summary>
        /// Search filter values. StartPhaseOnlineMapRequest reads them by position 0 to 5, so the
        /// order built in Initialize is part of the request it sends.
        /// </summary>
        private List<Option> searchOptions;

        /// <summary>
        /// Milliseconds left before the connect phase opens the Steam login scene;
        /// StartPhaseConnect sets it to 750.
        /// </summary>
        private double waitCount;

        /// <summary>
        /// Arrow button textures that Draw places in the view and navigation phases; the same areas
        /// are hit-tested for clicks in UpdatePhaseMapNavigation and UpdatePhaseMapView.
        /// </summary>
        private Texture2D arrowNW, arrowSW, arrowNE, arrowSE;

        #endregion

        #region Constructors

        public SceneMapEditor(Game game)
            : base(game)
        {
            title = "Map Editor";
        }

        #endregion

        #region Main Methods

        /// <summary>
        /// Builds every persistent window once, registers each in Windows, hides those that start
        /// unused, and ends by entering the command phase.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            onlineMaps = new List<MapData>();

            // Menu commands
            commandList = new List<string>();
            // Item order matters: RefreshCommands enables or disables index 2 as Local Maps, and
            // UpdatePhaseCommand and StartPhaseOnlineMapRequest compare the selected text with
            // these exact strings.
            commandList.Add("New Map");
            commandList.Add("Campaign Maps");
            commandList.Add("Local Maps");
            commandList.Add("Online Maps");
            commandList.Add("My Channel");
            commandList.Add("Search");

            // Height is one 24-pixel row per command, 6 × 24 = 144 pixels here, laid out as one
            // column of six rows.
            commandWindow = new WindowCommand(Game, 24, 102, 168,
                commandList.Count * 24, 168, 24, 1, commandList.Count,
                commandList, false);
            commandWindow.Initialize();
            Windows.Add(commandWindow);

            // Map commands
            mapCommandList = new List<string>();
            // Indices 0 to 6 (View, Edit, Rename, Delete, Clone, Upload, Download) are enabled and
            // disabled by number in RefreshMapCommands, StartPhaseCampaignMapCommand and
            // StartPhaseOnlineMapCommand, so inserting an entry shifts every one of those calls.
            mapCommandList.Add("View");
            mapCommandList.Add("Edit");
            mapCommandList.Add("Rename");
            mapCommandList.Add("Delete");
            mapCommandList.Add("Clone");
            mapCommandList.Add("Upload");
            mapCommandList.Add("Download");

            mapCommandWindow = new WindowCommand(Game, 24, 120, 168,
                mapCommandList.Count * 24, 168, 24, 1, mapCommandList.Count,
                mapCommandList, false);
            mapCommandWindow.Initialize();
            mapCommandWindow.Center();
            mapCommandWindow.Visible = false;
            // Z is raised by 40 for this centred menu, which opens on top of the map selection
            // window.
            mapCommandWindow.Z += 40;
            Windows.Add(mapCommandWindow);

            // Search commands
            searchCommandList = new List<string>();
            searchCommandList.Add("Edit Filter");
            searchCommandList.Add("Run Search");

            searchCommandWindow = new WindowCommand(Game, 252, 102, 168,
                searchCommandList.Count * 24, 168, 24, 1,
                searchCommandList.Count, searchCommandList, false);
            searchCommandWindow.Initialize();
            searchCommandWindow.Visible = false;
            Windows.Add(searchCommandWindow);

            // One selection window serves the campaign, local and online lists; each StartPhase
            // method resets its MapType and Maps before showing it.
            mapSelectWindow = new WindowMapSelectPreviews(Game, 252, 102);
            mapSelectWindow.Initialize();
            mapSelectWindow.LoadSideButtonsBumpers();
            mapSelectWindow.Visible = false;
            Windows.Add(mapSelectWindow);

            // The text is replaced in StartPhaseDeleteMapConfirm. Option index 0 is Yes and 1 is
            // No, and UpdatePhaseDeleteMapConfirm tests the choice by index.
            deleteMapConfirmWindow = new WindowConfirm(Game, 0, 0, 400,
                new List<string>(new string[] { "" }),
                new List<string>(new string[] { "Yes", "No" }));
            deleteMapConfirmWindow.Initialize();
            deleteMapConfirmWindow.Center();
            Windows.Add(deleteMapConfirmWindow);

            // Names are listed in db.tilesets order, so the Tileset option value is an index into
            // db.tilesets; NewMap relies on that to look up the tileset id.
            List<string> tilesetStrings = new List<string>();
            foreach (TilesetData tilesetData in
                ((Hartacon)Game).db.tilesets)
            {
                tilesetStrings.Add(tilesetData.name);
            }

            mapOptions = new List<Option>();
            mapOptions.Add(new Option("Tileset", tilesetStrings, 0));
            mapOptions.Add(new Option("Width", 8, 20, 12));
            mapOptions.Add(new Option("Height", 8, 20, 12));

            List<string> optionStrings = new List<string>();
            optionStrings.Add("Tileset");
            optionStrings.Add("Width");
            optionStrings.Add("Height");

            // Three options at 30 pixels each give a 90-pixel-high window.
            optionsWindow = new WindowFastOptions(Game, 0, 0, 300, mapOptions.Count * 30, 300, 30,
                mapOptions.Count, mapOptions, optionStrings);
            optionsWindow.Initialize();
            optionsWindow.Center();
            optionsWindow.split = 0.5f;
            optionsWindow.Visible = false;
            Windows.Add(optionsWindow);

            keyboardWindow = new WindowKeyboard(Game, 360, 384);
            keyboardWindow.Initialize();
            keyboardWindow.LoadSideButtonsBumpers();
            keyboardWindow.Visible = false;
            keyboardWindow.Center();
            Windows.Add(keyboardWindow);

            messageWindow = new WindowMessage(Game, 0, 0, 300, 30,
                new List<string>(new string[] { "" }));
            messageWindow.Initialize();
            messageWindow.Center();
            Windows.Add(messageWindow);

            // Values are read by index 0 to 5 in StartPhaseOnlineMapRequest: map-name flag, map
            // name, user-name flag, user name, size and sort. Reordering these entries changes
            // what the request sends.
            searchOptions = new List<Option>();
            searchOptions.Add(new Option("Filter Map Name",
                new List<string>(new string[] { "Off", "On" }), 0));
            searchOptions.Add(new Option("Map Name", "", OptionType.String));
            searchOptions.Add(new Option("Filter User Name",
                new List<string>(new string[] { "Off", "On" }), 0));
            searchOptions.Add(new Option("User Name", "", OptionType.String));
            searchOptions.Add(new Option("Size",
                new List<string>(new string[] { "All", "Small", "Medium",
                    "Large" }), 0));
            searchOptions.Add(new Option("Sort",
                new List<string>(new string[] { "Newest",
                    "Most Popular" }), 0));

            List<string> searchOptionStrings = new List<string>();
            foreach (Option option in searchOptions)
            {
                searchOptionStrings.Add(option.name);
            }

            // Labels come from the option names, so the window shows the same six entries in the
            // same order as searchOptions.
            searchWindow = new WindowFastOptions(Game, 252, 204, 400,
                searchOptions.Count * 30, 400, 30, searchOptions.Count,
                searchOptions, searchOptionStrings);
            searchWindow.split = 0.5f;
            searchWindow.Initialize();
            searchWindow.title = "FILTER MAPS";
            searchWindow.Visible = false;
            Windows.Add(searchWindow);

            // The command phase also sets the Local Maps entry's enabled state from the current
            // custom map list.
            StartPhaseCommand();
        }

        /// <summary>
        /// Loads the four arrow textures Draw uses for the on-screen movement buttons.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            arrowNW = Game.Content.Load<Texture2D>(
                "Resources/Pictures/iso arrow NW");
            arrowNE = Game.Content.Load<Texture2D>(
                "Resources/Pictures/iso arrow NE");
            arrowSW = Game.Content.Load<Texture2D>(
                "Resources/Pictures/iso arrow SW");
            arrowSE = Game.Content.Load<Texture2D>(
                "Resources/Pictures/iso arrow SE");
        }
        
        /// <summary>
        /// Takes at most one message from the session per call, reads its leading Int32 as a
        /// MessageType and handles three types; any other type is read and dropped. Called at the
        /// end of SceneUpdate, so a reply is checked against the phase the update has just left the
        /// scene in.
        /// </summary>
        private void CheckServerMessage(GameTime gameTime)
        {
            //check for incoming network messages
            NetMessage message = ((Hartacon) Game).session.GetMessage();
            if (message != null && message.Length > 0)
            {
                MessageType id = (MessageType) message.ReadInt32();

                switch (id)
                {
                    // A page of online maps arrived. The list, page number and page count are
                    // replaced, avatars are requested, and a preview is rendered for each map
                    // before the list is shown, so the selection window finds previews already
                    // stored. A reply that arrives after the wait was cancelled is dropped.
                    case MessageType.DataUpdateReply2:
                        if (phase != Phase.OnlineMapRequest)
                            break;
                        // ReadMapsDataUpdate2 fills onlineMaps and sets both page fields from the
                        // message; StartPhaseOnlineMapSelection later passes these values to the
                        // selection window.
                        BelveVik.Protocol.ReadMapsDataUpdate2(onlineMaps, out onlineMapsPage,
                            out onlineMapsNumPages, message);
                        messageWindow.Hide();

                        foreach (MapData mapData in onlineMaps)
                        {
                            BelveVik.Steam.SetSteamAvatar(mapData.player, GraphicsDevice, Game);
                        }

                        // Each map is drawn full size into a 2048 × 1536 target, then drawn scaled
                        // into a target a quarter of the map's bounding box on each side; a 1600 ×
                        // 1200 box, for example, gives a 400 × 300 preview. The small target is
                        // stored in the database under the map id.
                        foreach (MapData mapData in onlineMaps)
                        {
                            GameMap gampTest = new GameMap(Game, mapData,
                                ((Hartacon)Game).db.TilesetData(mapData.tilesetId), spriteBatch);
                            gampTest.Initialize();
                            gampTest.Validate();
                            RenderTarget2D renderTarget = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice,
                                2048, 1536);
                            gampTest.GetMapPreview(gameTime, renderTarget);

                            RenderTarget2D renderFinal = new RenderTarget2D(Hartacon.
                                graphicsDeviceManager.GraphicsDevice, GameMap.BoundingBox(mapData).Width / 4,
                                GameMap.BoundingBox(mapData).Height / 4);
                            Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(renderFinal);
                            Hartacon.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
                            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                            spriteBatch.Draw(renderTarget, renderFinal.Bounds, renderTarget.Bounds,
                                Color.White);
                            spriteBatch.End();
                            // Setting the target back to null returns drawing to the back buffer;
                            // the large intermediate target is disposed because only renderFinal
                            // is stored.
                            Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
                            renderTarget.Dispose();
                            ((Hartacon)Game).db.AddMapPreview(mapData.id, renderFinal);
                        }

                        StartPhaseOnlineMapSelection();
                        break;
                    // The achievement is recorded on every upload reply, but the reply is read and
                    // the local list reopened only if the scene is still waiting in
                    // UploadLocalMap; after a cancel the rest is skipped.
                    case MessageType.UploadMapReply:
                        Steamworks.SteamUserStats.SetAchievement("CustomMapOnline");
                        Steamworks.SteamUserStats.StoreStats();

                        if (phase == Phase.UploadLocalMap)
                        {
                            BelveVik.Protocol.ReadUploadMapReply(message);
                            messageWindow.Hide();
                            HideOverlay();
                            ShowPopupMessage(new List<string>(new string[] { "Map uploaded."}));
                            StartPhaseLocalMapSelection();
                        }
                        break;
                    // Every error shows the same popup. Only the two wait phases are also closed
                    // and sent back, uploads to the local list and page requests to the main menu;
                    // in any other phase the scene stays where it is.
                    case MessageType.ErrorMessage:
                        {
                            string errorMsg;
                            BelveVik.Protocol.ReadErrorMessage(out errorMsg, message);
                            ShowPopupMessage(new List<string>(new string[] { "Communication Error." }));

                            switch (phase)
                            {
                                case Phase.UploadLocalMap:
                                    messageWindow.Hide();
                                    HideOverlay();
                                    StartPhaseLocalMapSelection();
                                    break;
                                case Phase.OnlineMapRequest:
                                    messageWindow.Hide();
                                    HideOverlay();
                                    StartPhaseCommand();
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs once per frame: refreshes avatars when Program signals a new one, runs the handler
        /// for the current phase, then processes one network message.
        /// </summary>
        public override void SceneUpdate(GameTime gameTime)
        {
            base.SceneUpdate(gameTime);

            if (Program.newAvatarAvailable)
            {
                // The flag is cleared before the loop, so one avatar notification causes one pass
                // over the current online list.
                Program.newAvatarAvailable = false;

                foreach (MapData mapData in onlineMaps)
                {
                    BelveVik.Steam.SetSteamAvatar(mapData.player, GraphicsDevice, Game);
                }
            }
            
            switch (phase)
            {
                case Phase.Command:
                    UpdatePhaseCommand(gameTime);
                    break;
                case Phase.CampaignMapSelection:
                    UpdatePhaseCampaignMapSelection(gameTime);
                    break;
                case Phase.CampaignMapCommand:
                    UpdatePhaseCampaignMapCommand(gameTime);
                    break;
                case Phase.LocalMapSelection:
                    UpdatePhaseLocalMapSelection(gameTime);
                    break;
                case Phase.LocalMapCommand:
                    UpdatePhaseLocalMapCommand(gameTime);
                    break;
                case Phase.UploadLocalMap:
                    UpdatePhaseUploadLocalMap(gameTime);
                    break;
                case Phase.NewMapOptions:
                    UpdatePhaseNewMapOptions(gameTime);
                    break;
                case Phase.MapNavigation:
                    UpdatePhaseMapNavigation(gameTime);
                    break;
                case Phase.TileSelection:
                    UpdatePhaseTileSelection(gameTime);
                    break;
                case Phase.DeleteMapConfirm:
                    UpdatePhaseDeleteMapConfirm(gameTime);
                    break;
                case Phase.InputMapName:
                    UpdatePhaseInputMapName(gameTime);
                    break;
                case Phase.Connect:
                    UpdatePhaseConnect(gameTime);
                    break;
                case Phase.OnlineSearchCommand:
                    UpdatePhaseOnlineSearchCommand();
                    break;
                case Phase.OnlineSearchOptions:
                    UpdatePhaseOnlineSearchOptions();
                    break;
                case Phase.OnlineSearchInput:
                    UpdatePhaseOnlineSearchInput();
                    break;
                case Phase.OnlineMapRequest:
                    UpdatePhaseOnlineMapRequest(gameTime);
                    break;
                case Phase.OnlineMapSelection:
                    UpdatePhaseOnlineMapSelection(gameTime);
                    break;
                case Phase.OnlineMapCommand:
                    UpdatePhaseOnlineMapCommand(gameTime);
                    break;
                case Phase.MapView:
                    UpdatePhaseMapView(gameTime);
                    break;
            }

            // Runs after the phase handler, so a reply arriving in the same frame as a cancel sees
            // the phase the cancel set.
            CheckServerMessage(gameTime);
        }
        
        #endregion

        #region Initial Command Methods

        /// <summary>
        /// Returns to the main menu and re-checks whether Local Maps can be chosen, since maps may
        /// have been added or deleted in the meantime.
        /// </summary>
        private void StartPhaseCommand()
        {
            phase = Phase.Command;
            RefreshCommands();
            commandWindow.Show();
            commandWindow.Active = true;
            ResetCommandHelp();
        }

        private void UpdatePhaseCommand(GameTime gameTime)
        {
            if (Input.Trigger(Command.A) || commandWindow.SelectionClick ||
                Click(Command.A))
            {
                // A disabled entry, such as Local Maps with no custom maps, ignores the confirm
                // input.
                if (!commandWindow.CurrentItemEnabled) return;

                switch (commandWindow.Command)
                {
                    case "New Map":
                        commandWindow.Active = false;
                        mapSelectWindow.Visible = false;
                        StartPhaseNewMapOptions();
                        break;
                    case "Campaign Maps":
                        commandWindow.Active = false;
                        StartPhaseCampaignMapSelection();
                        break;
                    case "Local Maps":
                        commandWindow.Active = false;
                        StartPhaseLocalMapSelection();
                        // First() puts the selection on the first local map whenever the list is
                        // opened from the menu; New Map and Clone select the last one instead.
                        mapSelectWindow.First();
                        break;
                    case "Online Maps":
                        commandWindow.Active = false;
                        // Online Maps, My Channel and Search all start from page 0;
                        // StartPhaseOnlineMapRequest later tells them apart by the highlighted
                        // command text.
                        onlineMapsPage = 0;
                        StartPhaseOnlineMapRequest();
                        break;
                    case "My Channel":
                        commandWindow.Active = false;
                        onlineMapsPage = 0;
                        StartPhaseOnlineMapRequest();
                        break;
                    case "Search":
                        commandWindow.Active = false;
                        onlineMapsPage = 0;
                        StartPhaseOnlineSearchCommand();
                        break;
                }
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                // B leaves the scene; the Exit override also requests a save.
                Exit();
            }
        }

        /// <summary>
        /// Index 2 is Local Maps; it is enabled only while db.customMaps holds at least one map, so
        /// the menu cannot open the local selection on an empty list.
        /// </summary>
        private void RefreshCommands()
        {
            if (((Hartacon)Game).db.customMaps.Count > 0)
            {
                commandWindow.EnableItem(2);
            }
            else
            {
                commandWindow.DisableItem(2);
            }
        }

        #endregion

        #region Local Maps Phase Methods

        /// <summary>
        /// Points the shared selection window at db.customMaps and activates it, with the main
        /// command window visible beside it. It is also the landing phase after saving, renaming,
        /// uploading and deleting local maps.
        /// </summary>
        private void StartPhaseLocalMapSelection()
        {
            phase = Phase.LocalMapSelection;
            mapSelectWindow.MapType = MapType.Local;
            mapSelectWindow.Maps = ((Hartacon)Game).db.customMaps;
            mapSelectWindow.Show();
            mapSelectWindow.Active = true;
            commandWindow.Show();
            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Prev/Next",
                Command.RB, Command.LB));
        }

        /// <summary>
        /// A or a click opens the command menu for the selected map and B closes the list. Only
        /// clicks on the LB and RB side buttons page here; no Input.Trigger check is made for them,
        /// unlike the online list.
        /// </summary>
        private void UpdatePhaseLocalMapSelection(GameTime gameTime)
        {
            if (Input.Trigger(Command.A) || mapSelectWindow.SelectionClick ||
                Click(Command.A))
            {
                mapSelectWindow.Active = false;
                StartPhaseLocalMapCommand();
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                mapSelectWindow.Active = false;
                mapSelectWindow.Hide();
                StartPhaseCommand();
            }
            else if (Click(Command.LB))
            {
                mapSelectWindow.PrevPage();
            }
            else if (Click(Command.RB))
            {
                mapSelectWindow.NextPage();
            }
        }

        /// <summary>
        /// Sets which map commands apply to the selected map before showing the menu; the map
        /// selection stays visible but inactive underneath.
        /// </summary>
        private void StartPhaseLocalMapCommand()
        {
            phase = Phase.LocalMapCommand;
            RefreshMapCommands();
            mapCommandWindow.Active = true;
            mapCommandWindow.Show();
            ResetCommandHelp();
        }

        private void UpdatePhaseLocalMapCommand(GameTime gameTime)
        {
            if (Input.Trigger(Command.A) || mapCommandWindow.SelectionClick ||
                Click(Command.A))
            {
                if (mapCommandWindow.CurrentItemEnabled)
                {
                    switch (mapCommandWindow.Command)
                    {
                        // View records LocalMapSelection so UpdatePhaseMapView returns here; Edit
                        // goes straight to tile selection, whose save path ends in the local list.
                        case "View":
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            mapSelectWindow.Hide();
                            commandWindow.Hide();
                            previousPhase = Phase.LocalMapSelection;
                            LoadMap(mapSelectWindow.SelectedMap);
                            StartPhaseMapView();
                            break;
                        case "Edit":
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            mapSelectWindow.Hide();
                            commandWindow.Hide();
                            LoadMap(mapSelectWindow.SelectedMap);
                            StartPhaseTileSelection();
                            break;
                        case "Rename":
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            StartPhaseInputMapName();
                            break;
                        // Delete stores LocalMapCommand so the confirm phase treats this as a
                        // local delete and knows where No or Back returns.
                        case "Delete":
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            previousPhase = Phase.LocalMapCommand;
                            StartPhaseDeleteMapConfirm();
                            break;
                        // CloneMap appends the copy to db.customMaps, so Last() selects it in the
                        // refreshed local list that tile selection returns to after saving.
                        case "Clone":
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            mapSelectWindow.Hide();
                            commandWindow.Hide();
                            MapData mapData = CloneMap();
                            LoadMap(mapData);

                            mapSelectWindow.MapType = MapType.Local;
                            mapSelectWindow.Maps = ((Hartacon)Game).db.customMaps;
                            mapSelectWindow.Last();
                            StartPhaseTileSelection();
                            break;
                        // Only maps whose validated flag is set may be uploaded; otherwise the
                        // popup explains the condition and this menu stays open.
                        case "Upload":
                            if (mapSelectWindow.SelectedMap.validated)
                            {
                                mapCommandWindow.Active = false;
                                mapCommandWindow.Hide();
                                StartPhaseUploadLocalMap();
                            }
                            else
                            {
                                ShowPopupMessage(new List<string>(
                                    new string[] {
                                    "This map is either not connected or",
                                    "it doesn't have at least",
                                    "24 free squares for characters."}));
                            }
                            break;
                    }
                }
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                mapCommandWindow.Active = false;
                mapCommandWindow.Hide();
                StartPhaseLocalMapSelection();
            }
        }
        
        /// <summary>
        /// Maps with the network flag allow only View (0) and Delete (3); other local maps allow
        /// every command except Download (6).
        /// </summary>
        private void RefreshMapCommands()
        {
            if (mapSelectWindow.SelectedMap.network)
            {
                mapCommandWindow.EnableItem(0);
                mapCommandWindow.DisableItem(1);
                mapCommandWindow.DisableItem(2);
                mapCommandWindow.EnableItem(3);
                mapCommandWindow.DisableItem(4);
                mapCommandWindow.DisableItem(5);
                mapCommandWindow.DisableItem(6);
            }
            else
            {
                mapCommandWindow.EnableItem(0);
                mapCommandWindow.EnableItem(1);
                mapCommandWindow.EnableItem(2);
                mapCommandWindow.EnableItem(3);
                mapCommandWindow.EnableItem(4);
                mapCommandWindow.EnableItem(5);
                mapCommandWindow.DisableItem(6);
            }
        }

        #endregion

        #region Rename Map Phase Methods

        /// <summary>
        /// Opens the keyboard prefilled with the current map name over an overlay, listing help for
        /// writing, cancelling and moving the cursor.
        /// </summary>
        private void StartPhaseInputMapName()
        {
            phase = Phase.InputMapName;
            keyboardWindow.Show();
            keyboardWindow.Active = true;
            keyboardWindow.Text = mapSelectWindow.SelectedMap.name;
            keyboardWindow.plainText = true;
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Write/OK", Command.A));
            CommandHelpListAdd(new CommandHelp(b, "Cancel", Command.B));
            CommandHelpListAdd(new CommandHelp(lbrb, "Move Cursor",
                Command.RB, Command.LB));
            Overlay(OverlayZ);
        }

        /// <summary>
        /// B discards the edit and returns to the map's command menu. A commits only when
        /// keyboardWindow.OnOk is true; otherwise the press is left to the keyboard window. LB and
        /// RB clicks move the text cursor.
        /// </summary>
        private void UpdatePhaseInputMapName(GameTime gameTime)
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();
                HideOverlay();
                StartPhaseLocalMapCommand();
            }
            else if (Input.Trigger(Command.A) || Click(Command.A) ||
                keyboardWindow.OkClick)
            {
                if (keyboardWindow.OnOk)
                {
                    // The new name is written into the MapData held in the list, RequestSave asks
                    // the game to persist it, and Refresh lets the selection window show it.
                    mapSelectWindow.SelectedMap.name = keyboardWindow.Text;
                    keyboardWindow.Text = "";
                    keyboardWindow.Active = false;
                    keyboardWindow.Hide();

                    ((Hartacon)Game).RequestSave();
                    HideOverlay();
                    mapSelectWindow.Refresh();
                    StartPhaseLocalMapSelection();
                }
            }
            else if (Click(Command.LB))
            {
                keyboardWindow.CursorLeft();
            }
            else if (Click(Command.RB))
            {
                keyboardWindow.CursorRight();
            }
        }

        #endregion

        #region Upload Local Map Phase Methods

        /// <summary>
        /// Without a connected session, stores this phase in previousPhase and goes to Connect;
        /// LoginResult calls this method again after a successful login. Otherwise it sends the
        /// upload request and waits, with B to cancel, until CheckServerMessage sees UploadMapReply
        /// or ErrorMessage.
        /// </summary>
        private void StartPhaseUploadLocalMap()
        {
            phase = Phase.UploadLocalMap;

            if (((Hartacon)Game).session.state !=
                BelveVik.SessionState.Connected)
            {
                previousPhase = phase;
                StartPhaseConnect();
                return;
            }

            // minGridSize grows with the tile count: up to 144 tiles (12 × 12) it stays 1, above
            // 144 it is 2, above 256 (16 × 16) it is 3. A 14 × 14 map has 196 tiles and sends 2; a
            // 20 × 20 map has 400 and sends 3.
            int minGridSize = 1;
            if (mapSelectWindow.SelectedMap.width *
                mapSelectWindow.SelectedMap.height > 12 * 12)
            {
                minGridSize = 2;
            }
            if (mapSelectWindow.SelectedMap.width *
                mapSelectWindow.SelectedMap.height > 16 * 16)
            {
                minGridSize = 3;
            }

            NetMessage message = Protocol.WriteUploadMapRequest(
                mapSelectWindow.SelectedMap, minGridSize,
                ((Hartacon)Game).session.NewMessage());
            ((Hartacon)Game).session.SendMessage(message);

            ClearCommandHelp();
            messageWindow.Text = new List<string>(new string[] {
                "Uploading Map..."
            } );
            messageWindow.Show();
            Overlay(OverlayZ);
            CommandHelpListAdd(new CommandHelp(b, "Cancel", Command.B));
        }

        /// <summary>
        /// Cancelling only leaves the phase; the request already sent still stands, and a later
        /// UploadMapReply then only records the achievement because the phase check in
        /// CheckServerMessage fails.
        /// </summary>
        private void UpdatePhaseUploadLocalMap(GameTime gameTime)
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                messageWindow.Hide();
                HideOverlay();
                StartPhaseLocalMapSelection();
            }
        }

        #endregion

        #region Campaign Maps Phase Methods

        /// <summary>
        /// Shows the project's campaign maps in the shared selection window; paging and going back
        /// work as in the local list.
        /// </summary>
        private void StartPhaseCampaignMapSelection()
        {
            phase = Phase.CampaignMapSelection;
            commandWindow.Show();
            mapSelectWindow.MapType = MapType.Campaign;
            mapSelectWindow.Maps = ((Hartacon)Game).db.project.maps;
            mapSelectWindow.Show();
            mapSelectWindow.Active = true;
            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Prev/Next",
                Command.RB, Command.LB));
        }

        private void UpdatePhaseCampaignMapSelection(GameTime gameTime)
        {
            if (Input.Trigger(Command.A) || mapSelectWindow.SelectionClick ||
                Click(Command.A))
            {
                mapSelectWindow.Active = false;
                StartPhaseCampaignMapCommand();
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                mapSelectWindow.Active = false;
                mapSelectWindow.Hide();
                StartPhaseCommand();
            }
            else if (Click(Command.LB))
            {
                mapSelectWindow.PrevPage();
            }
            else if (Click(Command.RB))
            {
                mapSelectWindow.NextPage();
            }
        }

        /// <summary>
        /// Campaign maps allow only View (0) and Clone (4); the other five commands are disabled by
        /// index.
        /// </summary>
        private void StartPhaseCampaignMapCommand()
        {
            phase = Phase.CampaignMapCommand;
            mapCommandWindow.EnableItem(0);
            mapCommandWindow.DisableItem(1);
            mapCommandWindow.DisableItem(2);
            mapCommandWindow.DisableItem(3);
            mapCommandWindow.EnableItem(4);
            mapCommandWindow.DisableItem(5);
            mapCommandWindow.DisableItem(6);
            mapCommandWindow.Active = true;
            mapCommandWindow.Show();
            ResetCommandHelp();
        }

        /// <summary>
        /// Clone copies the campaign map into db.customMaps and switches the selection window to
        /// the local list with the copy selected, so saving from tile selection lands on that copy.
        /// </summary>
        private void UpdatePhaseCampaignMapCommand(GameTime gameTime)
        {
            if (Input.Trigger(Command.A) || mapCommandWindow.SelectionClick ||
                Click(Command.A))
            {
                if (mapCommandWindow.CurrentItemEnabled)
                {
                    switch (mapCommandWindow.Command)
                    {
                        case "View":
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            mapSelectWindow.Hide();
                            commandWindow.Hide();
                            previousPhase = Phase.CampaignMapSelection;
                            LoadMap(mapSelectWindow.SelectedMap);
                            StartPhaseMapView();
                            break;
                        case "Clone":
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            mapSelectWindow.Hide();
                            commandWindow.Hide();
                            MapData mapData = CloneMap();
                            LoadMap(mapData);

                            mapSelectWindow.MapType = MapType.Local;
                            mapSelectWindow.Maps = ((Hartacon)Game).db.customMaps;
                            mapSelectWindow.Last();
                            StartPhaseTileSelection();
                            break;
                    }
                }
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                mapCommandWindow.Active = false;
                mapCommandWindow.Hide();
                StartPhaseCampaignMapSelection();
            }
        }

        #endregion

        #region Connect Phase Methods

        /// <summary>
        /// Shows a status message and arms a 750 ms delay. The caller has already stored in
        /// previousPhase the phase that needs the connection.
        /// </summary>
        private void StartPhaseConnect()
        {
            phase = Phase.Connect;
            messageWindow.Text = new List<string>(new string[] {
                "Checking connection status..."
            } );
            messageWindow.Show();
            waitCount = 750.0;
        }

        /// <summary>
        /// Counts waitCount down by the frame time, clamped at 0; at about 16.7 ms per frame the
        /// login scene opens after roughly 45 frames. That scene receives this one as an argument,
        /// and LoginResult handles the outcome for the phase in previousPhase.
        /// </summary>
        private void UpdatePhaseConnect(GameTime gameTime)
        {
            float elapsedMilliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            waitCount = Math.Max(0, waitCount -
                elapsedMilliseconds);

            if (waitCount == 0)
            {
                SceneSteamLogin sceneSteamLogin =
                    new SceneSteamLogin(Game, this);
                ((Hartacon)Game).OpenScene(this,
                    sceneSteamLogin);
            }
        }

        /// <summary>
        /// On success, retries the start method of the phase stored in previousPhase; on failure,
        /// falls back to the local list for an upload or to the main menu for an online request,
        /// delete or download. At most one branch runs, because each retried start method either
        /// leaves previousPhase alone or sets it to its own phase.
        /// </summary>
        public override void LoginResult(bool result)
        {
            messageWindow.Hide();

            if (result)
            {
                if (previousPhase == Phase.UploadLocalMap)
                {
                    StartPhaseUploadLocalMap();
                }
                if (previousPhase == Phase.OnlineMapRequest)
                {
                    StartPhaseOnlineMapRequest();
                }
                if (previousPhase == Phase.OnlineMapDelete)
                {
                    StartPhaseOnlineMapDelete();
                }
                if (previousPhase == Phase.OnlineMapDownload)
                {
                    StartPhaseOnlineMapDownload();
                } 
            }
            else
            {
                if (previousPhase == Phase.UploadLocalMap)
                {
                    StartPhaseLocalMapSelection();
                }
                if (previousPhase == Phase.OnlineMapRequest)
                {
                    StartPhaseCommand();
                }
                if (previousPhase == Phase.OnlineMapDelete)
                {
                    StartPhaseCommand();
                }
                if (previousPhase == Phase.OnlineMapDownload)
                {
                    StartPhaseCommand();
                }
            }
        }

        #endregion

        #region Online Map Requests Phase Methods

        /// <summary>
        /// Requests one page (onlineMapsPage) of online maps and shows a waiting message;
        /// CheckServerMessage handles the reply, renders previews and opens the selection. Without
        /// a connection it defers to Connect, as the upload phase does.
        /// </summary>
        private void StartPhaseOnlineMapRequest()
        {
            phase = Phase.OnlineMapRequest;

            if (((Hartacon)Game).session.state !=
                BelveVik.SessionState.Connected)
            {
                previousPhase = phase;
                StartPhaseConnect();
                return;
            }

            // request map data

            switch (commandWindow.Command)
            {
                // The query type comes from the main menu entry still highlighted in
                // commandWindow. Online Maps sends both filters off and 1 in the position the
                // Search case fills from the Sort option, where 1 is the index of Most Popular.
                case "Online Maps":
                    NetMessage message = Protocol.WriteMapsDataUpdateRequest(0,
                        "", 0, "", 0, 1, onlineMapsPage, ((Hartacon)Game).session.NewMessage());
                    ((Hartacon)Game).session.SendMessage(message);
                    break;
                // My Channel turns the user-name filter on with the player's own username and
                // sends sort 0, the index of Newest.
                case "My Channel":
                    NetMessage message2 = Protocol.WriteMapsDataUpdateRequest(0,
                        "", 1, ((Hartacon)Game).player.Username, 0, 0,
                        onlineMapsPage, ((Hartacon)Game).session.NewMessage());
                    ((Hartacon)Game).session.SendMessage(message2);
                    break;
                // Search passes the six filter values as currently set in the search window, in
                // the order built in Initialize.
                case "Search":
                    NetMessage message3 = Protocol.WriteMapsDataUpdateRequest(
                        searchOptions[0].value,
                        searchOptions[1].stringValue, 
                        searchOptions[2].value,
                        searchOptions[3].stringValue,
                        searchOptions[4].value,
                        searchOptions[5].value,
                        onlineMapsPage, ((Hartacon)Game).session.NewMessage());
                    ((Hartacon)Game).session.SendMessage(message3);
                    break;
            }

            messageWindow.Text = new List<string>(new string[]{
                "Downloading Maps..."
            } );
            messageWindow.Show();
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Cancel", Command.B));
        }

        /// <summary>
        /// B abandons the wait and returns to the main menu; nothing is sent to the server.
        /// </summary>
        private void UpdatePhaseOnlineMapRequest(GameTime gameTime)
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                messageWindow.Hide();
                StartPhaseCommand();
            }
        }

        #endregion

        #region Online Map Selection Phase Methods

        /// <summary>
        /// Passes the page numbers and onlineMaps to the selection window. Select and paging help
        /// appear only when the page has at least one map, matching the Count checks in the update
        /// method.
        /// </summary>
        private void StartPhaseOnlineMapSelection()
        {
            phase = Phase.OnlineMapSelection;
            commandWindow.Show();
            mapSelectWindow.OnlineMapsPage = onlineMapsPage;
            mapSelectWindow.OnlineMapsNumPages = onlineMapsNumPages;
            mapSelectWindow.MapType = MapType.Online;
            mapSelectWindow.Maps = onlineMaps;
            mapSelectWindow.Show();
            mapSelectWindow.Active = true;
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            if (onlineMaps.Count > 0)
            {
                CommandHelpListAdd(new CommandHelp(a, "Select", Command.A));
                CommandHelpListAdd(new CommandHelp(lbrb, "Prev/Next",
                Command.RB, Command.LB));
            }
        }

        /// <summary>
        /// Unlike the local list, LB and RB also respond to Input.Trigger here, and each page
        /// change goes back through OnlineMapRequest because onlineMaps holds only one page.
        /// </summary>
        private void UpdatePhaseOnlineMapSelection(GameTime gameTime)
        {
            if (Input.Trigger(Command.A) || mapSelectWindow.SelectionClick ||
                Click(Command.A))
            {
                if (onlineMaps.Count > 0)
                {
                    mapSelectWindow.Active = false;
                    StartPhaseOnlineMapCommand();
                }
            }
            else if (Input.Trigger(Command.LB) || Click(Command.LB))
            {
                if (onlineMaps.Count > 0)
                {
                    // The page wraps at both ends: with 3 pages, LB on page 0 gives (0 + 3 − 1) %
                    // 3 = 2, and RB on page 2 gives (2 + 1) % 3 = 0. Adding onlineMapsNumPages
                    // before subtracting keeps the value from going negative.
                    onlineMapsPage = (onlineMapsPage + onlineMapsNumPages - 1)
                        % onlineMapsNumPages;
                    mapSelectWindow.Active = false;
                    StartPhaseOnlineMapRequest();
                }
            }
            else if (Input.Trigger(Command.RB) || Click(Command.RB))
            {
                if (onlineMaps.Count > 0)
                {
                    onlineMapsPage = (onlineMapsPage + 1)
                        % onlineMapsNumPages;
                    mapSelectWindow.Active = false;
                    StartPhaseOnlineMapRequest();
                }
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                mapSelectWindow.Active = false;
                mapSelectWindow.Hide();
                StartPhaseCommand();
            }
        }

        #endregion

        #region Online Map Command Phase Methods

        /// <summary>
        /// Online maps allow View (0) and Download (6); Edit, Rename, Clone and Upload are off.
        /// When the page has maps, Delete (3) is enabled if the selected map's authorId equals the
        /// player's Id and disabled otherwise.
        /// </summary>
        private void StartPhaseOnlineMapCommand()
        {
            phase = Phase.OnlineMapCommand;
            mapCommandWindow.EnableItem(0);
            mapCommandWindow.DisableItem(1);
            mapCommandWindow.DisableItem(2);
            if (onlineMaps.Count > 0)
            {
                if (mapSelectWindow.SelectedMap.authorId ==
                    ((Hartacon)Game).player.Id)
                {
                    mapCommandWindow.EnableItem(3);
                }
                else
                {
                    mapCommandWindow.DisableItem(3);
                }
            }
            mapCommandWindow.DisableItem(4);
            mapCommandWindow.DisableItem(5);
            mapCommandWindow.EnableItem(6);
            mapCommandWindow.Active = true;
            mapCommandWindow.Show();
            ResetCommandHelp();
        }

        private void UpdatePhaseOnlineMapCommand(GameTime gameTime)
        {
            if (Input.Trigger(Command.A) || mapCommandWindow.SelectionClick ||
                Click(Command.A))
            {
                if (mapCommandWindow.CurrentItemEnabled)
                {
                    switch (mapCommandWindow.Command)
                    {
                        case "View":
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            mapSelectWindow.Hide();
                            commandWindow.Hide();
                            previousPhase = Phase.OnlineMapSelection;
                            LoadMap(mapSelectWindow.SelectedMap);
                            StartPhaseMapView();
                            break;
                        case "Delete":
                            // Recording OnlineMapCommand makes the confirm phase send a delete to
                            // the server instead of removing a local map.
                            previousPhase = Phase.OnlineMapCommand;
                            mapCommandWindow.Active = false;
                            mapCommandWindow.Hide();
                            StartPhaseDeleteMapConfirm();
                            break;
                        // Download goes through StartPhaseOnlineMapDownload, which may first pass
                        // through Connect.
                        case "Download":
                            if (onlineMaps.Count > 0)
                            {
                                mapCommandWindow.Active = false;
                                mapCommandWindow.Hide();
                                StartPhaseOnlineMapDownload();
                            }
                            break;
                    }
                }
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                mapCommandWindow.Active = false;
                mapCommandWindow.Hide();
                StartPhaseOnlineMapSelection();
            }
        }

        #endregion

        #region New Map Phase Methods

        /// <summary>
        /// Shows the tileset, width and height options. A creates the map, and Left/Right or the
        /// mouse wheel change the highlighted value.
        /// </summary>
        private void StartPhaseNewMapOptions()
        {
            phase = Phase.NewMapOptions;
            optionsWindow.Show();
            optionsWindow.Active = true;
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            CommandHelpListAdd(new CommandHelp(a, "Create Map", Command.A));
            CommandHelpListAdd(new CommandHelp(dLeftRight, "Change",
                Command.Right, Command.Left));
            CommandHelpListAdd(new CommandHelp(scroll, "Change",
                Command.Right, Command.Left));
        }

        private void UpdatePhaseNewMapOptions(GameTime gameTime)
        {
            if (Input.Trigger(Command.A) || optionsWindow.SelectionClick ||
                Click(Command.A))
            {
                commandWindow.Hide();
                // Index 2 is the Local Maps entry; the new map joins db.customMaps, and the save
                // path from tile selection ends in the local list.
                commandWindow.Index = 2;
                optionsWindow.Active = false;
                optionsWindow.Hide();
                // NewMap builds the map from the option values and appends it, so Last() below
                // selects it.
                MapData mapData = NewMap();
                LoadMap(mapData);

                // The local custom map achievement is set each time a map is created, and the
                // stats are stored at once.
                Steamworks.SteamUserStats.SetAchievement("CustomMapLocal");
                Steamworks.SteamUserStats.StoreStats();

                mapSelectWindow.MapType = MapType.Local;
                mapSelectWindow.Maps = ((Hartacon)Game).db.customMaps;
                mapSelectWindow.Last();
                StartPhaseTileSelection();
            }
            else if (Click(Command.Left) || Input.MouseScrollDown())
            {
                // Scrolling down or Left lowers the highlighted option; scrolling up or Right
                // raises it.
                optionsWindow.Minus();
            }
            else if (Click(Command.Right) || Input.MouseScrollUp())
            {
                optionsWindow.Plus();
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                optionsWindow.Active = false;
                optionsWindow.Hide();
                StartPhaseCommand();
            }
        }

        #endregion

        #region Map Navigation Methods

        /// <summary>
        /// Enters painting mode. The tile select window is left inactive, the footprint marker is
        /// drawn at the cursor, and the help lists every control handled by
        /// UpdatePhaseMapNavigation.
        /// </summary>
        private void StartPhaseMapNavigation()
        {
            phase = Phase.MapNavigation;
            SetMapIndicator();
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            CommandHelpListAdd(new CommandHelp(lbrb, "Change Height",
                Command.RB, Command.LB));
            CommandHelpListAdd(new CommandHelp(ltrt, "Change Orientation",
                Command.RT, Command.LT));
            CommandHelpListAdd(new CommandHelp(x, "Delete", Command.X));
            CommandHelpListAdd(new CommandHelp(rsUpDown, "Zoom",
                Command.Up2, Command.Down2));
            CommandHelpListAdd(new CommandHelp(rsLeftRight, "Rotate",
                Command.Right2, Command.Left2));
            CommandHelpListAdd(new CommandHelp(a, "Paint", Command.A));
        }

        /// <summary>
        /// The if-else chain takes one action per frame. Movement by keys or arrow buttons is in
        /// the final else, so it does not run in a frame where another listed input fired. B clears
        /// the markers and returns to tile selection without saving.
        /// </summary>
        private void UpdatePhaseMapNavigation(GameTime gameTime)
        {

            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                currentMap.ClearAreaIndicators();
                ResumePhaseTileSelection();
            }
            else if (Input.Repeat(Command.A) || Click(Command.A))
            {
                // Layers 0 and 1 place a map object and need its whole rotated footprint inside
                // the map; layer 2 sets a spawn position, also passing the tile window's Index;
                // layer 3 marks the tile unpassable. Painting uses Input.Repeat rather than
                // Trigger.
                if (tileSelectWindow.SelectedTileData.layer < 2 &&
                    AllPositionsInMap())
                {
                    currentMap.SetMapObject(currentTile, currentTileOrientation,
                        tileSelectWindow.SelectedTileData,
                        currentTileset);
                }
                if (tileSelectWindow.SelectedTileData.layer == 2)
                {
                    currentMap.SetSpawnPosition(currentTile,
                        tileSelectWindow.SelectedTileData,
                        tileSelectWindow.Index);
                }
                if (tileSelectWindow.SelectedTileData.layer == 3)
                {
                    currentMap.SetUnpassablePosition(currentTile,
                        tileSelectWindow.SelectedTileData);
                }
            }
            else if (Input.Repeat(Command.LB) || Click(Command.LB))
            {
                // LB lowers and RB raises the cursor tile's terrain by one; the marker is rebuilt
                // because its objects are placed at the terrain height.
                currentMap.SetTerrainHeight(currentTile, -1);
                SetMapIndicator();
            }
            else if (Input.Repeat(Command.RB) || Click(Command.RB))
            {
                currentMap.SetTerrainHeight(currentTile, 1);
                SetMapIndicator();
            }
            else if (Input.Repeat(Command.LT) || Click(Command.LT))
            {
                // Adding 3 modulo 4 steps the orientation back by one without going negative, so 0
                // becomes 3 and 2 becomes 1. RT adds 1, so 3 becomes 0.
                currentTileOrientation = (currentTileOrientation + 3) % 4;
                SetMapIndicator();
            }
            else if (Input.Repeat(Command.RT) || Click(Command.RT))
            {
                currentTileOrientation = (currentTileOrientation + 1) % 4;
                SetMapIndicator();
            }
            else if (Input.Repeat(Command.X) || Click(Command.X))
            {
                // X clears what the selected layer would paint: the map object for layers 0 and 1,
                // or the spawn or unpassable mark for layers 2 and 3.
                if (tileSelectWindow.SelectedTileData.layer < 2)
                {
                        currentMap.ClearMapObject(currentTile,
                    tileSelectWindow.SelectedTileData,
                    currentTileset);
                }
                if (tileSelectWindow.SelectedTileData.layer == 2)
                {
                    currentMap.ClearSpawnPosition(currentTile);
                }
                if (tileSelectWindow.SelectedTileData.layer == 3)
                {
                    currentMap.ClearUnpassablePosition(currentTile);
                }
            }
            else if (Click(Command.Up2))
            {
                currentMap.camera.ZoomIn();
            }
            else if (Click(Command.Down2))
            {
                currentMap.camera.ZoomOut();
            }
            else if (Click(Command.Left2))
            {
                // Left2 turns the camera rotation forward by one and Right2 back by one (adding 3
                // modulo 4), both within 0..3; InstantCameraUpdate applies the new rotation at
                // once.
                currentMap.camera.rotation = (currentMap.camera.rotation + 1)
                    % 4;
                currentMap.InstantCameraUpdate();
            }
            else if (Click(Command.Right2))
            {
                currentMap.camera.rotation = (currentMap.camera.rotation + 3)
                    % 4;
                currentMap.InstantCameraUpdate();
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    // The commands are rotated by the camera rotation before testing, so citypes
                    // can be indexed by i directly. Since && binds tighter than ||, a step fires
                    // on Repeat of the plain direction, or on Repeat of the first LT command while
                    // the second is pressed.
                    if ((Input.Repeat(Input.Rotate(commands[i],
                        currentMap.camera.rotation))) ||
                        (Input.Repeat(Input.Rotate(acommands[i][0],
                        currentMap.camera.rotation))) &&
                        Input.Pressed(Input.Rotate(acommands[i][1],
                        currentMap.camera.rotation)))
                    {
                        // Neighbours in index order 0 to 3 are Y − 1, X + 1, Y + 1 and X − 1,
                        // matching Up, Right, Down and Left in commands. A step outside the map is
                        // ignored.
                        Point[] citypes = new Point[] {
                            new Point(currentTile.X, currentTile.Y - 1),
                            new Point(currentTile.X + 1, currentTile.Y),
                            new Point(currentTile.X, currentTile.Y + 1),
                            new Point(currentTile.X - 1, currentTile.Y) };
                        if (currentMap.IsPositionInMap(citypes[i]))
                        {
                            currentTile = citypes[i];
                            SetMapIndicator();
                        }
                    }
                }

                // The four 100 × 50 buttons form a 2 × 2 block at x 320, y 516, where Draw places
                // them in this phase.
                int mapMenuButtonOffsetX = 320;
                int mapMenuButtonY = 516;

                if (Input.MouseLeftClick())
                {
                    // Rectangles are ordered top-left, top-right, bottom-right, bottom-left, which
                    // are the NW, NE, SE and SW arrows Draw puts there.
                    Rectangle[] rects = new Rectangle[]
                        {
                            new Rectangle(mapMenuButtonOffsetX,
                                mapMenuButtonY, 100, 50),
                            new Rectangle(mapMenuButtonOffsetX + 100,
                                mapMenuButtonY, 100, 50),
                            new Rectangle(mapMenuButtonOffsetX + 100,
                                mapMenuButtonY + 50, 100, 50),
                            new Rectangle(mapMenuButtonOffsetX,
                                mapMenuButtonY + 50, 100, 50) 
                        };
                    Point[] citypes = new Point[] {
                        new Point(currentTile.X, currentTile.Y - 1),
                        new Point(currentTile.X + 1, currentTile.Y),
                        new Point(currentTile.X, currentTile.Y + 1),
                        new Point(currentTile.X - 1, currentTile.Y) };

                    for (int i = 0; i < 4; i++)
                    {
                        if (Utils.IsInside(rects[i], Input.MousePosition()))
                        {
                            // The clicked button is offset by the camera rotation, as the keyboard
                            // commands are through Input.Rotate. With rotation 1, the top-left
                            // button gives (0 + 1) % 4 = 1, the X + 1 neighbour; with rotation 0
                            // it gives 0, the Y − 1 neighbour.
                            int newOption = (i + currentMap.camera.rotation) % 4;
                            Point newTile = citypes[newOption];

                            if (currentMap.IsPositionInMap(newTile))
                            {
                                currentTile = newTile;
                                SetMapIndicator();
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Map View Methods

        /// <summary>
        /// Read-only viewing: the cursor is shown as a single-tile marker, and only Back, zoom and
        /// rotate are listed.
        /// </summary>
        private void StartPhaseMapView()
        {
            phase = Phase.MapView;
            SetMapViewIndicator();
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            CommandHelpListAdd(new CommandHelp(rsUpDown, "Zoom",
                Command.Up2, Command.Down2));
            CommandHelpListAdd(new CommandHelp(rsLeftRight, "Rotate",
                Command.Right2, Command.Left2));
        }

        /// <summary>
        /// B clears the markers, returns to the list stored in previousPhase and removes the map
        /// component without saving. Zoom and rotation work as in navigation, but the keyboard and
        /// button movement below runs after the if-else chain in every frame.
        /// </summary>
        private void UpdatePhaseMapView(GameTime gameTime)
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                currentMap.ClearAreaIndicators();

                switch (previousPhase)
                {
                    case Phase.LocalMapSelection:
                        StartPhaseLocalMapSelection();
                        break;
                    case Phase.CampaignMapSelection:
                        StartPhaseCampaignMapSelection();
                        break;
                    case Phase.OnlineMapSelection:
                        StartPhaseOnlineMapSelection();
                        break;
                }

                Components.Remove(currentMap);
            }
            else if (Click(Command.Up2))
            {
                currentMap.camera.ZoomIn();
            }
            else if (Click(Command.Down2))
            {
                currentMap.camera.ZoomOut();
            }
            else if (Click(Command.Left2))
            {
                currentMap.camera.rotation = (currentMap.camera.rotation + 1)
                    % 4;
                currentMap.InstantCameraUpdate();
            }
            else if (Click(Command.Right2))
            {
                currentMap.camera.rotation = (currentMap.camera.rotation + 3)
                    % 4;
                currentMap.InstantCameraUpdate();
            }

            // Same movement rules as UpdatePhaseMapNavigation, but each step redraws the
            // single-tile marker from SetMapViewIndicator.
            for (int i = 0; i < 4; i++)
            {
                if ((Input.Repeat(Input.Rotate(commands[i],
                    currentMap.camera.rotation))) ||
                    (Input.Repeat(Input.Rotate(acommands[i][0],
                    currentMap.camera.rotation))) &&
                    Input.Pressed(Input.Rotate(acommands[i][1],
                    currentMap.camera.rotation)))
                {
                    Point[] citypes = new Point[] {
                        new Point(currentTile.X, currentTile.Y - 1),
                        new Point(currentTile.X + 1, currentTile.Y),
                        new Point(currentTile.X, currentTile.Y + 1),
                        new Point(currentTile.X - 1, currentTile.Y) };
                    if (currentMap.IsPositionInMap(citypes[i]))
                    {
                        currentTile = citypes[i];
                        SetMapViewIndicator();
                    }
                }
            }

            // The buttons sit at x 24 in map view, matching where Draw places them for this phase.
            int mapMenuButtonOffsetX = 24;
            int mapMenuButtonY = 516;

            if (Input.MouseLeftClick())
            {
                Rectangle[] rects = new Rectangle[]
                    {
                        new Rectangle(mapMenuButtonOffsetX, mapMenuButtonY,
                            100, 50),
                        new Rectangle(mapMenuButtonOffsetX + 100,
                            mapMenuButtonY, 100, 50),
                        new Rectangle(mapMenuButtonOffsetX + 100,
                            mapMenuButtonY + 50, 100, 50),
                        new Rectangle(mapMenuButtonOffsetX, mapMenuButtonY
                            + 50, 100, 50)
                    };
                Point[] citypes = new Point[] {
                    new Point(currentTile.X, currentTile.Y - 1),
                    new Point(currentTile.X + 1, currentTile.Y),
                    new Point(currentTile.X, currentTile.Y + 1),
                    new Point(currentTile.X - 1, currentTile.Y) };

                for (int i = 0; i < 4; i++)
                {
                    if (Utils.IsInside(rects[i], Input.MousePosition()))
                    {
                        int newOption = (i + currentMap.camera.rotation) % 4;
                        Point newTile = citypes[newOption];

                        if (currentMap.IsPositionInMap(newTile))
                        {
                            currentTile = newTile;
                            SetMapViewIndicator();
                        }
                    }
                }
            }
        }

        #endregion

        #region Tile Selection Phase Methods

        /// <summary>
        /// Creates a new tile select window for the loaded map's tileset and adds it to Windows;
        /// UpdatePhaseTileSelection removes it again on save, so each edit session has its own
        /// window.
        /// </summary>
        private void StartPhaseTileSelection()
        {
            phase = Phase.TileSelection;
            tileSelectWindow = new WindowTileSelect(Game, 24, 120,
                currentTileset);
            tileSelectWindow.Initialize();
            tileSelectWindow.LoadSideButtonsBumpers();
            tileSelectWindow.Active = true;
            Windows.Add(tileSelectWindow);
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Select", Command.A));
            CommandHelpListAdd(new CommandHelp(b, "Save and close", Command.B));
            CommandHelpListAdd(new CommandHelp(lbrb, "Terrain/Objects",
                Command.RB, Command.LB));
        }

        /// <summary>
        /// B saves the map and returns to the local list, A takes the selected tile into map
        /// navigation, and LB/RB cycle the window's Type.
        /// </summary>
        private void UpdatePhaseTileSelection(GameTime gameTime)
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                Windows.Remove(tileSelectWindow);
                SaveMap(gameTime);
                StartPhaseLocalMapSelection();
            }
            else if (Input.Trigger(Command.A) || tileSelectWindow.SelectionClick
                || Click(Command.A))
            {
                tileSelectWindow.Active = false;
                StartPhaseMapNavigation();
            }
            else if (Input.Repeat(Command.LB) || Click(Command.LB))
            {
                // Type cycles through the first four MapObjectType values: from 0, LB gives (0 +
                // 3) % 4 = 3 and RB gives 1.
                tileSelectWindow.Type =
                    (MapObjectType)(((int)tileSelectWindow.Type + 3)
                    % 4);
            }
            else if (Input.Repeat(Command.RB) || Click(Command.RB))
            {
                tileSelectWindow.Type =
                    (MapObjectType)(((int)tileSelectWindow.Type + 1)
                    % 4);
            }
        }

        /// <summary>
        /// Returns from navigation to the existing window and keeps its selection, instead of
        /// creating a new one as StartPhaseTileSelection does.
        /// </summary>
        private void ResumePhaseTileSelection()
        {
            phase = Phase.TileSelection;
            tileSelectWindow.Active = true;
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Select", Command.A));
            CommandHelpListAdd(new CommandHelp(b, "Save and close", Command.B));
            CommandHelpListAdd(new CommandHelp(lbrb, "Terrain/Objects",
                Command.RB, Command.LB));
        }

        #endregion

        #region Phase: Delete Map Confirm

        /// <summary>
        /// Shows the yes/no box over an overlay. previousPhase, set by the caller, tells the update
        /// method whether a local or an online map is being deleted.
        /// </summary>
        private void StartPhaseDeleteMapConfirm()
        {
            phase = Phase.DeleteMapConfirm;
            Overlay(OverlayZ);
            deleteMapConfirmWindow.Text = new List<string>(new string[]{
                "Delete map?"
            } );
            deleteMapConfirmWindow.Show();
            deleteMapConfirmWindow.Active = true;
            ResetCommandHelp();
        }

        /// <summary>
        /// B or No returns to the map command menu named by previousPhase. Yes (Index 0) removes a
        /// local map directly or hands an online map to StartPhaseOnlineMapDelete.
        /// </summary>
        private void UpdatePhaseDeleteMapConfirm(GameTime gameTime)
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                deleteMapConfirmWindow.Hide();
                deleteMapConfirmWindow.Active = false;
                HideOverlay();

                switch (previousPhase)
                {
                    case Phase.LocalMapCommand:
                        StartPhaseLocalMapCommand();
                        break;
                    case Phase.OnlineMapCommand:
                        StartPhaseOnlineMapCommand();
                        break;
                }

            }
            else if (Input.Trigger(Command.A) || deleteMapConfirmWindow.SelectionClick
                || Click(Command.A))
            {
                if (deleteMapConfirmWindow.Index == 0)
                {
                    switch (previousPhase)
                    {
                        // The local map is removed by id, the selection window is pointed at the
                        // updated list, and Local Maps is re-evaluated; if no maps are left, the
                        // user goes to the main menu instead of an empty selection.
                        case Phase.LocalMapCommand:
                            ((Hartacon)Game).db.RemoveCustomMap(
                                mapSelectWindow.SelectedMap.id);

                            mapSelectWindow.MapType = MapType.Local;
                            mapSelectWindow.Maps = ((Hartacon)Game).db.customMaps;

                            RefreshCommands();

                            deleteMapConfirmWindow.Hide();
                            deleteMapConfirmWindow.Active = false;
                            HideOverlay();

                            if (((Hartacon)Game).db.customMaps.Count > 0)
                            {
                                StartPhaseLocalMapSelection();
                            }
                            else
                            {
                                mapSelectWindow.Hide();
                                StartPhaseCommand();
                            }
                            break;
                        case Phase.OnlineMapCommand:
                            deleteMapConfirmWindow.Hide();
                            deleteMapConfirmWindow.Active = false;
                            HideOverlay();
                            StartPhaseOnlineMapDelete();
                            break;
                    }
                }
                else
                {
                    deleteMapConfirmWindow.Hide();
                    deleteMapConfirmWindow.Active = false;
                    HideOverlay();

                    switch (previousPhase)
                    {
                        case Phase.LocalMapCommand:
                            StartPhaseLocalMapCommand();
                            break;
                        case Phase.OnlineMapCommand:
                            StartPhaseOnlineMapCommand();
                            break;
                    }
                }
            }
        }

        #endregion

        #region Online Map Delete Methods

        /// <summary>
        /// Sends a delete notification for the selected map, shows the popup without waiting for a
        /// reply, and reloads the current page through StartPhaseOnlineMapRequest. Without a
        /// connected session it defers to Connect first.
        /// </summary>
        private void StartPhaseOnlineMapDelete()
        {
            phase = Phase.OnlineMapDelete;

            if (((Hartacon)Game).session.state !=
                BelveVik.SessionState.Connected)
            {
                previousPhase = phase;
                StartPhaseConnect();
                return;
            }

            NetMessage message =
                BelveVik.Protocol.
                WriteDeleteMapNotification(
                    mapSelectWindow.SelectedMap.id,
                    ((Hartacon)Game).session.NewMessage());
            ((Hartacon)Game).session.SendMessage(message);

            ShowPopupMessage(new List<string>(new string[]{
                "Map deleted."}));

            StartPhaseOnlineMapRequest();
        }

        /// <summary>
        /// Sends a download notification, appends the selected MapData to db.customMaps and reloads
        /// the page. As with delete, the popup appears without waiting for a server reply.
        /// </summary>
        private void StartPhaseOnlineMapDownload()
        {
            phase = Phase.OnlineMapDownload;

            if (((Hartacon)Game).session.state !=
                BelveVik.SessionState.Connected)
            {
                previousPhase = phase;
                StartPhaseConnect();
                return;
            }

            NetMessage message = Protocol.WriteDownloadMapNotification(
                mapSelectWindow.SelectedMap.id,
                ((Hartacon)Game).session.NewMessage());
            ((Hartacon)Game).session.SendMessage(message);

            ((Hartacon)Game).db.customMaps.Add(mapSelectWindow.SelectedMap);

            ShowPopupMessage(new List<string>(new string[]{
                "Map added."}));

            StartPhaseOnlineMapRequest();
        }

        #endregion

        #region Online Search Methods

        /// <summary>
        /// Shows the Edit Filter / Run Search menu beside the filter window, which stays inactive,
        /// and hides the map list.
        /// </summary>
        private void StartPhaseOnlineSearchCommand()
        {
            phase = Phase.OnlineSearchCommand;
            searchCommandWindow.Show();
            searchCommandWindow.Active = true;
            searchWindow.Show();
            mapSelectWindow.Hide();
        }

        /// <summary>
        /// Run Search leaves commandWindow on Search, which StartPhaseOnlineMapRequest uses to
        /// build the request from searchOptions.
        /// </summary>
        private void UpdatePhaseOnlineSearchCommand()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                searchWindow.Hide();
                searchCommandWindow.Active = false;
                searchCommandWindow.Hide();
                StartPhaseCommand();
            }
            else if (Input.Trigger(Command.A) || searchCommandWindow.SelectionClick
                || Click(Command.A))
            {
                if (searchCommandWindow.CurrentItemEnabled)
                {
                    switch (searchCommandWindow.Command)
                    {
                        case "Edit Filter":
                            searchCommandWindow.Active = false;
                            StartPhaseOnlineSearchOptions();
                            break;
                        case "Run Search":
                            searchWindow.Hide();
                            searchCommandWindow.Active = false;
                            searchCommandWindow.Hide();
                            StartPhaseOnlineMapRequest();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves focus from the search menu to the filter window; it is also the return point after
        /// the keyboard closes.
        /// </summary>
        private void StartPhaseOnlineSearchOptions()
        {
            phase = Phase.OnlineSearchOptions;
            searchCommandWindow.Active = false;
            searchWindow.Active = true;
            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(dLeftRight,
                "Change", Command.Right, Command.Left));
            CommandHelpListAdd(new CommandHelp(scroll,
                "Change", Command.Right, Command.Left));
        }

        /// <summary>
        /// A opens the keyboard only on string options, the two name fields; Left/Right and the
        /// wheel change only non-string options, so each option type has one input path.
        /// </summary>
        private void UpdatePhaseOnlineSearchOptions()
        {
            if (Input.Trigger(Command.A) || searchWindow.SelectionClick
                || Click(Command.A))
            {
                if (searchWindow.Option.optionType == OptionType.String)
                {
                    searchWindow.Active = false;
                    StartPhaseOnlineSearchInput();
                }
            }
            else if (Click(Command.Left) || Input.MouseScrollDown())
            {
                if (searchWindow.Option.optionType != OptionType.String)
                {
                    searchWindow.Minus();
                }
            }
            else if (Click(Command.Right) || Input.MouseScrollUp())
            {
                if (searchWindow.Option.optionType != OptionType.String)
                {
                    searchWindow.Plus();
                }
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                searchWindow.Active = false;
                StartPhaseOnlineSearchCommand();
            }
        }

        /// <summary>
        /// Prefills the keyboard with the option's current text. plainText is false only for
        /// Password options, and none of the search options built in Initialize has that type.
        /// </summary>
        private void StartPhaseOnlineSearchInput()
        {
            phase = Phase.OnlineSearchInput;
            keyboardWindow.Show();
            keyboardWindow.Active = true;
            keyboardWindow.Text = searchWindow.Option.stringValue;
            keyboardWindow.plainText =
                !(searchWindow.Option.optionType == OptionType.Password);
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Write/OK", Command.A));
            CommandHelpListAdd(new CommandHelp(b, "Cancel", Command.B));
            CommandHelpListAdd(new CommandHelp(lbrb, "Move Cursor",
                Command.RB, Command.LB));
            Overlay(OverlayZ);
        }

        /// <summary>
        /// B discards the typed text; A commits it into the option's stringValue only when OnOk is
        /// true. Both paths return to the filter window.
        /// </summary>
        private void UpdatePhaseOnlineSearchInput()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();
                HideOverlay();
                StartPhaseOnlineSearchOptions();
            }
            else if (Input.Trigger(Command.A) || Click(Command.A) ||
                keyboardWindow.OkClick)
            {
                if (keyboardWindow.OnOk)
                {
                    searchWindow.Option.stringValue = keyboardWindow.Text;
                    keyboardWindow.Text = "";
                    keyboardWindow.Active = false;
                    keyboardWindow.Hide();
                    HideOverlay();
                    StartPhaseOnlineSearchOptions();
                }
            }
            else if (Click(Command.LB))
            {
                keyboardWindow.CursorLeft();
            }
            else if (Click(Command.RB))
            {
                keyboardWindow.CursorRight();
            }
        }
        #endregion

        #region Methods: Map Data Handling

        /// <summary>
        /// Makes a new map with given options and adds that map to custom maps
        /// list.
        /// </summary>
        private MapData NewMap()
        {
            // pick best available id for new map
            int mapId = 500;
            // Network maps are skipped, so only local ids raise the new id: with local ids 500 and
            // 502 and a network map 900, the new id is 503. With no local maps it stays 500.
            foreach (MapData mapData in ((Hartacon)Game).db.customMaps)
            {
                if (!mapData.network)
                {
                    mapId = Math.Max(mapId, mapData.id + 1);
                }
            }

            // The tileset option value indexes db.tilesets to get the tileset id; width and height
            // come straight from the options.
            MapData newMapData = CreateNewMapData(mapId, "Custom map",
                mapOptions[(int)MapOptionsEnum.Width].value,
                mapOptions[(int)MapOptionsEnum.Height].value,
                ((Hartacon)Game).db.tilesets[
                mapOptions[(int)MapOptionsEnum.Tileset].value].id);
            ((Hartacon)Game).db.customMaps.Add(newMapData);

            return newMapData;
        }

        /// <summary>
        /// Makes a new map that is a copy of the selected map. Adds that map
        /// to custom maps list.
        /// </summary>
        private MapData CloneMap()
        {
            // pick best available id for new map
            int mapId = 500;
            // Unlike NewMap, every custom map counts here, network ones included: with ids 500,
            // 502 and 900, the clone gets 901.
            foreach (MapData mapData in ((Hartacon)Game).db.customMaps)
            {
                mapId = Math.Max(mapId, mapData.id + 1);
            }

            // create copy map data
            MapData sourceMap = mapSelectWindow.SelectedMap;
            // The copy starts blank from CreateNewMapData, so its author is the current player and
            // its name is the source name plus " Copy".
            MapData destinationMap = CreateNewMapData(mapId,
                sourceMap.name + " Copy", sourceMap.width, sourceMap.height,
                sourceMap.tilesetId);

            // copy map contents
            for (int i = 0; i < destinationMap.height; i++)
            {
                for (int j = 0; j < destinationMap.width; j++)
                {
                    // Tiles are stored row-major at i × width + j; in a 12-wide map, row 2 column
                    // 5 is index 29. Both maps have the same width, so one index addresses
                    // matching tiles.
                    MapTile destinationMapTile = destinationMap.maptiles[
                        i * destinationMap.width + j];
                    MapTile sourceMapTile = sourceMap.maptiles[
                        i * sourceMap.width + j];

                    destinationMapTile.Height =
                        sourceMapTile.Height;
                    destinationMapTile.TileId =
                        sourceMapTile.TileId;
                    destinationMapTile.ObjectId =
                        sourceMapTile.ObjectId;
                    destinationMapTile.Orientation =
                        sourceMapTile.Orientation;
                    destinationMapTile.TeamId =
                        sourceMapTile.TeamId;
                    destinationMapTile.ForcedUnpassable =
                        sourceMapTile.ForcedUnpassable;
                }
            }
            // The validated flag is copied along with the tiles, so a clone of a validated map
            // passes the Upload check without edits.
            destinationMap.validated = sourceMap.validated;

            ((Hartacon)Game).db.customMaps.Add(destinationMap);

            return destinationMap;
        }

        /// <summary>
        /// Loads the map data and shows the map.
        /// </summary>
        private void LoadMap(MapData mapData)
        {
            // Builds and initializes a GameMap for the data with its tileset, including spawn and
            // unpassable markers, then registers it in Components.
            currentMapId = mapData.id;
            currentTileset = ((Hartacon)Game).db.TilesetData(mapData.tilesetId);
            currentMap = new GameMap(Game, mapData,
                currentTileset, spriteBatch);
            currentMap.Initialize();
            currentMap.InitializeSpawnPositionIndicators();
            currentMap.InitializeUnpassablePositionIndicators();
            currentMap.scene = this;
            currentMap.cameraMode = CameraMode.AreaCenter;
            Components.Add(currentMap);
            // The cursor starts at the centre by integer division: a 12 × 12 map puts it at (6,
            // 6), and a 13-wide map at column 6.
            currentTile.X = currentMap.Width / 2;
            currentTile.Y = currentMap.Height / 2;
        }

        /// <summary>
        /// Writes the edited data back to the database, clears the editing markers and detaches the
        /// scene, renders a scaled preview and stores it under currentMapId, then removes the map
        /// component. The markers are cleared before the preview is rendered.
        /// </summary>
        private void SaveMap(GameTime gameTime)
        {
            MapData newData = currentMap.UpdateMapData();
            ((Hartacon)Game).db.UpdateCustomMap(newData);

            currentMap.ClearSpawnPositionIndicators();
            currentMap.ClearUnpassablePositionIndicators();
            currentMap.scene = null;

            // Store map preview
            RenderTarget2D renderTarget = new RenderTarget2D(Hartacon.
                graphicsDeviceManager.GraphicsDevice, 2048, 1536);
            currentMap.GetMapPreview(gameTime, renderTarget);

            // Same quarter-size scaling as the online previews: a full 2048 × 1536 render, then a
            // target one quarter of the bounding box on each side.
            RenderTarget2D renderFinal = new RenderTarget2D(Hartacon.
                graphicsDeviceManager.GraphicsDevice,
                GameMap.BoundingBox(newData).Width / 4,
                GameMap.BoundingBox(newData).Height / 4);
            Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(
                renderFinal);
            Hartacon.graphicsDeviceManager.GraphicsDevice.Clear(
                Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            spriteBatch.Draw(renderTarget, renderFinal.Bounds, renderTarget.Bounds,
                Color.White);
            spriteBatch.End();
            Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
            renderTarget.Dispose();
            ((Hartacon)Game).db.AddMapPreview(currentMapId,
                renderFinal);

            Components.Remove(currentMap);
        }

        /// <summary>
        /// Creates width × height tiles with height 0, tile id 1 and team -1, authored by the
        /// current player. Each MapTile is built with (j, i), column then row.
        /// </summary>
        private MapData CreateNewMapData(int mapId, string mapName,
            int width, int height, int tilesetId)
        {
            MapData mapData = new MapData();
            mapData.id = mapId;
            mapData.name = mapName;
            mapData.author = ((Hartacon)Game).player.Username;
            mapData.authorId = ((Hartacon)Game).player.Id;
            mapData.player = ((Hartacon)Game).player;
            mapData.width = width;
            mapData.height = height;
            mapData.tilesetId = tilesetId;
            // One tile per cell: a 12 × 20 map gets 240 tiles.
            mapData.maptiles = new MapTile[width * height];
            for (int i = 0; i < mapData.height; i++)
            {
                for (int j = 0; j < mapData.width; j++)
                {
                    MapTile mapTile = new MapTile(j, i);
                    mapTile.Height = 0;
                    mapTile.TileId = 1;
                    mapTile.TeamId = -1;

                    mapData.maptiles[i * width + j] = mapTile;
                }
            }

            return mapData;
        }

        #endregion

        #region Methods: Map Indicator

        /// <summary>
        /// Redraws the selected tile's footprint at the cursor: one area marker per footprint cell,
        /// rotated by currentTileOrientation, plus a preview at the origin cell with sprite opacity
        /// 128. The marker animation shows whether the footprint fits: AttackRange when every cell
        /// is inside the map, AttackArea otherwise.
        /// </summary>
        private void SetMapIndicator()
        {
            currentMap.ClearAreaIndicators();
            TileData tileDataArea;
            if (AllPositionsInMap())
            {
                tileDataArea = Game.Content.Load<TileData>(
                    "XML/Animations/Tiles/AttackRange");
            }
            else
            {
                tileDataArea = Game.Content.Load<TileData>(
                    "XML/Animations/Tiles/AttackArea");
            }
            for (int i = 0; i < tileSelectWindow.SelectedTileData.width; i++)
            {
                for (int j = 0; j < tileSelectWindow.SelectedTileData.height;
                    j++)
                {
                    int xcoord = Iso.RotateX(i, j, currentTileOrientation);
                    int ycoord = Iso.RotateY(i, j, currentTileOrientation);
                    MapObject mapObject =
                        new MapObject(Game, tileDataArea, MapObjectType.AreaIndicator,
                            spriteBatch);
                    mapObject.Initialize();
                    mapObject.InitPosition(currentTile.X + xcoord, 
                        currentTile.Y + ycoord, 
                        currentMap.TerrainHeight(new Point(
                        currentTile.X + xcoord, currentTile.Y + ycoord)),
                        0);
                    currentMap.AddAreaIndicator(mapObject);

                    // Only the origin cell (0, 0) gets the preview. Its type follows the layer, 0
                    // tile, 1 object, 2 spawn, 3 unpassable, and only tiles and objects load art
                    // from the tileset's content folder.
                    if (i == 0 && j == 0)
                    {
                        MapObjectType type =
                            MapObjectType.TilePreview;
                        if (tileSelectWindow.SelectedTileData.layer == 1)
                        {
                            type = MapObjectType.ObjectPreview;
                        }
                        if (tileSelectWindow.SelectedTileData.layer == 2)
                        {
                            type = MapObjectType.SpawnPosition;
                        }
                        if (tileSelectWindow.SelectedTileData.layer == 3)
                        {
                            type = MapObjectType.UnpassablePosition;
                        }

                        MapObject tileObject =
                            new MapObject(Game,
                                tileSelectWindow.SelectedTileData, type,
                                spriteBatch);
                        if (type != MapObjectType.SpawnPosition &&
                            type != MapObjectType.UnpassablePosition)
                        {
                            tileObject.SetContentPath(currentTileset.id + "/");
                        }
                        tileObject.InitPosition(currentTile.X,
                            currentTile.Y,
                            currentMap.TerrainHeight(
                                new Point(currentTile.X,
                                currentTile.Y)),
                            currentTileOrientation);
                        tileObject.Initialize();
                        tileObject.sprite.Opacity.Set(128);
                        currentMap.AddAreaIndicator(tileObject);
                    }
                }
            }
        }

        /// <summary>
        /// Map view marks only the cursor tile, at its terrain height, with the AttackRange marker.
        /// </summary>
        private void SetMapViewIndicator()
        {
            currentMap.ClearAreaIndicators();

            TileData tileDataArea = Game.Content.Load<TileData>(
                    "XML/Animations/Tiles/AttackRange");
            MapObject mapObject =
                new MapObject(Game, tileDataArea, MapObjectType.AreaIndicator,
                    spriteBatch);
            mapObject.Initialize();
            mapObject.InitPosition(currentTile.X,
                currentTile.Y,
                currentMap.TerrainHeight(
                    new Point(currentTile.X, currentTile.Y)), 0);
            currentMap.AddAreaIndicator(mapObject);
        }

        /// <summary>
        /// Returns false at the first rotated footprint cell outside the map. Painting of layers 0
        /// and 1 and the marker choice in SetMapIndicator depend on this result.
        /// </summary>
        private bool AllPositionsInMap()
        {
            for (int i = 0; i < tileSelectWindow.SelectedTileData.width; i++)
            {
                for (int j = 0; j < tileSelectWindow.SelectedTileData.height;
                    j++)
                {
                    int xcoord = Iso.RotateX(i, j, currentTileOrientation);
                    int ycoord = Iso.RotateY(i, j, currentTileOrientation);
                    if (!currentMap.IsPositionInMap(new Point(
                        currentTile.X + xcoord, currentTile.Y + ycoord))){
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region Main Methods

        /// <summary>
        /// After the base draw, adds the four arrow buttons in the view and navigation phases, at x
        /// 24 or 320 and y 516, tinted red under the mouse pointer and white otherwise. These
        /// positions must match the rectangles hit-tested in UpdatePhaseMapView and
        /// UpdatePhaseMapNavigation.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            if (phase == Phase.MapView || phase == Phase.MapNavigation)
            {
                int mapMenuButtonOffsetX = 0;

                if (phase == Phase.MapView) mapMenuButtonOffsetX = 24;
                if (phase == Phase.MapNavigation) mapMenuButtonOffsetX = 320;

                int mapMenuButtonY = 516;

                if (Utils.IsInside(new Rectangle(mapMenuButtonOffsetX,
                    mapMenuButtonY, 100, 50), Input.MousePosition()))
                {
                    spriteBatch.Draw(arrowNW,
                        new Rectangle(mapMenuButtonOffsetX, mapMenuButtonY,
                            100, 50),
                        new Rectangle(arrowNW.Bounds.X, arrowNW.Bounds.Y,
                            arrowNW.Bounds.Width, arrowNW.Bounds.Height),
                        Color.Red, 0.0f, Vector2.Zero,
                        SpriteEffects.None, 0.03f);
                }
                else
                {
                    spriteBatch.Draw(arrowNW,
                        new Rectangle(mapMenuButtonOffsetX, mapMenuButtonY,
                            100, 50),
                        new Rectangle(arrowNW.Bounds.X, arrowNW.Bounds.Y,
                            arrowNW.Bounds.Width, arrowNW.Bounds.Height),
                        Color.White, 0.0f, Vector2.Zero,
                        SpriteEffects.None, 0.03f);
                }

                if (Utils.IsInside(new Rectangle(mapMenuButtonOffsetX + 100,
                    mapMenuButtonY, 100, 50), Input.MousePosition()))
                {
                    spriteBatch.Draw(arrowNE,
                        new Rectangle(mapMenuButtonOffsetX + 100,
                            mapMenuButtonY, 100, 50),
                        new Rectangle(arrowNE.Bounds.X, arrowNE.Bounds.Y,
                            arrowNE.Bounds.Width, arrowNE.Bounds.Height),
                        Color.Red, 0.0f, Vector2.Zero,
                        SpriteEffects.None, 0.03f);
                }
                else
                {
                    spriteBatch.Draw(arrowNE,
                        new Rectangle(mapMenuButtonOffsetX + 100,
                            mapMenuButtonY,
                            100, 50),
                        new Rectangle(arrowNE.Bounds.X, arrowNE.Bounds.Y,
                            arrowNE.Bounds.Width, arrowNE.Bounds.Height),
                        Color.White, 0.0f, Vector2.Zero,
                        SpriteEffects.None, 0.03f);
                }


                if (Utils.IsInside(new Rectangle(mapMenuButtonOffsetX,
                    mapMenuButtonY + 50, 100, 50), Input.MousePosition()))
                {
                    spriteBatch.Draw(arrowSW,
                        new Rectangle(mapMenuButtonOffsetX,
                            mapMenuButtonY + 50, 100, 50),
                        new Rectangle(arrowSW.Bounds.X, arrowSW.Bounds.Y,
                            arrowSW.Bounds.Width, arrowSW.Bounds.Height),
                        Color.Red, 0.0f, Vector2.Zero,
                        SpriteEffects.None, 0.03f);
                }
                else
                {
                    spriteBatch.Draw(arrowSW,
                        new Rectangle(mapMenuButtonOffsetX,
                            mapMenuButtonY + 50, 100, 50),
                        new Rectangle(arrowSW.Bounds.X, arrowSW.Bounds.Y,
                            arrowSW.Bounds.Width, arrowSW.Bounds.Height),
                        Color.White, 0.0f, Vector2.Zero,
                        SpriteEffects.None, 0.03f);
                }


                if (Utils.IsInside(new Rectangle(mapMenuButtonOffsetX + 100,
                    mapMenuButtonY + 50, 100, 50), Input.MousePosition()))
                {
                    spriteBatch.Draw(arrowSE,
                        new Rectangle(mapMenuButtonOffsetX + 100,
                            mapMenuButtonY + 50, 100, 50),
                        new Rectangle(arrowSE.Bounds.X, arrowSE.Bounds.Y,
                            arrowSE.Bounds.Width, arrowSE.Bounds.Height),
                        Color.Red, 0.0f, Vector2.Zero,
                        SpriteEffects.None, 0.03f);
                }
                else
                {
                    spriteBatch.Draw(arrowSE,
                        new Rectangle(mapMenuButtonOffsetX + 100,
                            mapMenuButtonY + 50, 100, 50),
                        new Rectangle(arrowSE.Bounds.X, arrowSE.Bounds.Y,
                            arrowSE.Bounds.Width, arrowSE.Bounds.Height),
                        Color.White, 0.0f, Vector2.Zero,
                        SpriteEffects.None, 0.03f);
                }
            }
        }

        /// <summary>
        /// Leaving the scene also asks the game to save, which persists the custom map changes made
        /// here.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            ((Hartacon)Game).RequestSave();
        }

        #endregion

        /// <summary>
        /// Directions for keyboard movement, indexed like the neighbour arrays: Up, Right, Down,
        /// Left.
        /// </summary>
        readonly Command[] commands = new Command[] {
            Command.Up, Command.Right, Command.Down, Command.Left };
        /// <summary>
        /// For each direction, a pair tested as Repeat of the first command while the second is
        /// pressed; index 0, for example, moves on LTUp held together with LTLeft.
        /// </summary>
        readonly Command[][] acommands = new Command[][] {
            new Command[] { Command.LTUp, Command.LTLeft },
            new Command[] { Command.LTRight, Command.LTUp },
            new Command[] { Command.LTDown, Command.LTRight },
            new Command[] { Command.LTLeft, Command.LTDown } };
    }
}

/*
 * Sets up and runs the opening of a battle scene in which every character of every alliance is
 * placed on a map, windows are built, and the turn flow starts. The constructor picks the random
 * seed and map, so host, client and single-player sessions differ only in where the seed comes
 * from. Initialize relies on environmentEffect and helpPages, which LoadContent sets, so
 * LoadContent must have run before those lines are reached. After BattleInit on every party and
 * character, units are placed, windows are built and phase 0 starts. The helpers near the end pick
 * the next battler, count down burials and destructibles, and decide whether the battle is over.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using ValsaRel;

namespace PrineFen
{
    public partial class SceneBattle : SceneBase
    {
        /// <summary>
        /// Draw-order layers for the scene's windows, all given as offsets from BattleWindowsZ:
        /// command selector 225100, arrows 225200, overlay 225500, skill, results and
        /// active-battler windows 226000, and messages 230000.
        /// </summary>
        public const int BattleWindowsZ = 225000;
        public const int CommandSelectorZ = BattleWindowsZ + 100;
        public const int ArrowsZ = CommandSelectorZ + 100;
        public const int BattleOverlayZ = BattleWindowsZ + 500;
        public const int SkillWindowsZ = BattleWindowsZ + 1000;
        public const int ResultsWindowZ = BattleWindowsZ + 1000;
        public const int ActiveBattlerWindowZ = BattleWindowsZ + 1000;
        public const int BattleMessagesZ = BattleWindowsZ + 5000;
        /// <summary>
        /// A const may refer to a const declared after it, so this evaluates to 241000 - 500 =
        /// 240500, between the battle layers and the settings windows.
        /// </summary>
        public const int SettingsOverlayZ = SettingsWindowsZ - 500;
        public const int SettingsWindowsZ = 241000;

        SceneBase parent;
        public BattleOptions battleOptions;

        public List<Alliance> alliances;
        List<Character> characters;
        RoomBaseProtocol protocol;
        bool isHost;
        /// <summary>
        /// Filled by CheckBattleEnd with one entry per alliance, in the order of the alliances
        /// list, so results[i] belongs to alliances[i].
        /// </summary>
        public List<BattleResult> results;
        /// <summary>
        /// Set only by CheckBattleEnd, and only in Campaign mode when alliances[1] is the alliance
        /// that was defeated.
        /// </summary>
        bool singlePlayerCampaignSuccess;

        int difficulty;
        int mapId;
        GameMap map;
        Transition mapNameTransition;
        Color mapNameColor;
        RenderTarget2D mapNameTexture;
        SpriteBatch mapNameSpriteBatch;
        Texture2D pixel;
        Animation battleStartAnimation;
        Animation battleOverAnimation;
        const int turnBeginDelay = 500;
        const int actionSequenceStartDelay = 250;
        const int counterattackDelay = 500;
        const int supportDelay = 500;
        string environmentSoundName;
        SoundEffectInstance soundEffectInstance;
        SoundEffect environmentEffect;
        List<Point> activeBattlerWalkPositions;

        public int turn;

        /// <summary>
        /// The previous values are kept beside the current phase and sub-phase so the scene can
        /// tell what it left.
        /// </summary>
        Phase phase, previousPhase;
        SubPhase subPhase, previousSubPhase;
        public bool tacticalView;

        public Character activeBattler;
        Character counterAttacker;
        List<Character> supporters;
        public List<Character> killedCharacters;
        Point initialActiveBattlerPosition;
        int initialActiveBattlerOrientation;
        Point areaOffset;
        Point moveTargetPosition;
        Sequence stageSequence;
        List<Sequence> actionSequences;
        /// <summary>
        /// Seeded in the constructor and shared with character setup and placement. Host and client
        /// seeded alike get the same values only if they draw in the same order.
        /// </summary>
        public HTRandom rng;
        List<Character> actionTargets;
        float waitCount;
        List<Damage> drainDamages;
        Character viewTargetCharacter;
        bool showingCharacterRangeIndicators;

        int currentStageMessagePosition;

        #region Timeout
        public float turnTimeout;
        public bool turnTimeoutActive;
        bool aiActionReady;

        #region AI weights
        double aiDamageWeight = 500;
        double aiHealWeight = 500;
        double aiRaiseWeight = 500;
        double aiKillWeight = 500;
        double aiStatusAilmentWeight = 50;
        double aiCounterAttackWeight = 0.5;
        double aiMpConsumptionWeight = 150;
        double aiActionActivationThreshold = 25;
        #endregion
        #endregion

        #region Windows
        /// <summary>
        /// Two selectors are built with opposite hidden positions; characterCommandSelector points
        /// at whichever one is in use, starting with selector 1.
        /// </summary>
        CommandSelector characterCommandSelector, characterCommandSelector1, characterCommandSelector2;
        int characterCommandSelectorNumber;
        WindowSkills skillsWindow;
        WindowSkillInfo skillInfoWindow;
        WindowBattleStatus battleStatusWindow;
        WindowResults resultsWindow;
        WindowTurns turnsWindow;
        WindowCharacterStatusBattle activeBattlerStatusWindow;
        List<WindowDamage> damageWindows;
        WindowFastOptions optionsWindow;
        WindowConfirm quitConfirmWindow;
        WindowConfirm settingsConfirmWindow;
        WindowSelectedSkill selectedSkillWindow;
        WindowInventory inventoryWindow;
        WindowEquipmentInfo equipmentInfoWindow;
        WindowCharacterStatusBattleView characterStatusViewWindow;
        WindowStageMessage[] stageMessageWindows;
        WindowCommand settingsCommandWindow;
        List<Party> ghostParties;
        WindowMessage messageWindow;
        #endregion

        #region Battle Room
        float timeout;
        /// <summary>
        /// True only during the command phase, and then only in the five sub-phases listed, four of
        /// which are selection or viewing states.
        /// </summary>
        public bool ShouldDrawAreaCenterHeight
        {
            get
            {
                return phase == Phase.Phase3_Command && (subPhase == SubPhase.AttackAreaSelection || subPhase == SubPhase.SkillAreaSelection || subPhase == SubPhase.Viewing || subPhase == SubPhase.CommandWaiting || subPhase == SubPhase.MoveTargetSelection);
            }
        }
        public bool ShouldDrawPointedTileIndicator
        {
            get
            {
                return phase == Phase.Phase3_Command && (subPhase == SubPhase.Viewing || subPhase == SubPhase.CommandWaiting);
            }
        }
        /// <summary>
        /// While a move target is being chosen this is the chosen tile; otherwise it is the
        /// battler's tile shifted by areaOffset, e.g. battler at (5,7) with offset (1,-2) gives
        /// (6,5). The second case needs activeBattler to be set.
        /// </summary>
        public Point AreaCenter
        {
            get
            {
                if (phase == Phase.Phase3_Command && subPhase == SubPhase.MoveTargetSelection)
                    return moveTargetPosition;
                else
                    return new Point(activeBattler.MapPositionPoint.X + areaOffset.X,
                                     activeBattler.MapPositionPoint.Y + areaOffset.Y);
            }
        }

        bool mustEndTurn;
        bool mustRestartTurn;
        int ghostCharacterIndex;
        bool roomClosed;
        bool sessionClosed;
        float timerMs;

        /// <summary>
        /// Builds a new list on each read. Dead characters stay in it until they are buried, so a
        /// corpse can still be targeted.
        /// </summary>
        private List<Character> TargetableCharacters
        {
            get
            {
                List<Character> result = new List<Character>();
                foreach (Character c in characters)
                {
                    if (!c.buried)
                        result.Add(c);
                }

                return result;
            }
        }
        /// <summary>
        /// arrows and arrowRects pair by index: NW, NE, SE and SW textures match the top-left,
        /// top-right, bottom-right and bottom-left rectangles.
        /// </summary>
        Texture2D[] arrows;
        Rectangle[] arrowRects;
        #endregion

        #region Constructor
        /// <summary>
        /// seed is passed by ref so a host or single-player caller gets back the seed it picked,
        /// while a client must pass in the seed it was given. Only names and data are set here; the
        /// map and windows are built in Initialize.
        /// </summary>
        public SceneBattle(Game game, SceneBase parent, List<Alliance> alliances, BattleOptions options, RoomBaseProtocol protocol, int difficulty, ref int seed)
            : base(game)
        {
            this.parent = parent;
            this.alliances = alliances;
            battleOptions = options;
            this.protocol = protocol;
            this.difficulty = difficulty;

            if (protocol is RoomHostProtocol)
            {
                // The seed is the millisecond part of the clock, so it lies in 0 to 999.
                isHost = true;
                seed = DateTime.Now.Millisecond;
                rng = new HTRandom(seed);
                // A mapId of -1 means pick at random: index 1 + Next(count - 2) skips the first
                // and last maps, e.g. with 10 default maps Next(8) gives 0..7 and the index runs
                // 1..8.
                mapId = options.mapId == -1 ? ((Hartacon)Game).db.project.maps[1 + rng.Next(((Hartacon)Game).db.DefaultMapsCount() - 2)].id : options.mapId;
            }
            else if (protocol is RoomClientProtocol)
            {
                // The client uses the seed it was handed and makes the same single draw as the
                // host, so with equal seeds both get the same map.
                rng = new HTRandom(seed);
                mapId = options.mapId == -1 ? ((Hartacon)Game).db.project.maps[1 + rng.Next(((Hartacon)Game).db.DefaultMapsCount() - 2)].id : options.mapId;
            }
            else
            {
                seed = DateTime.Now.Millisecond;
                rng = new HTRandom(seed);
                mapId = options.mapId == -1 ? ((Hartacon)Game).db.project.maps[1 + rng.Next(((Hartacon)Game).db.DefaultMapsCount() - 2)].id : options.mapId;
            }

            // Ids below 500 are looked up in the database; any other id uses the map data carried
            // in battleOptions.
            if (mapId < 500)
            {
                // The tileset name serves both as the background name and as the environment sound
                // asset name loaded in LoadContent.
                backgroundName = ((Hartacon)Game).db.TilesetData(((Hartacon)Game).db.MapData(mapId).tilesetId).name;
                environmentSoundName = ((Hartacon)Game).db.TilesetData(((Hartacon)Game).db.MapData(mapId).tilesetId).name;
            }
            else
            {
                backgroundName = ((Hartacon)Game).db.TilesetData(battleOptions.mapData.tilesetId).name;
                environmentSoundName = ((Hartacon)Game).db.TilesetData(battleOptions.mapData.tilesetId).name;
            }

            // Enum.Parse throws ArgumentException when the tileset name matches no MusicType
            // member, so each tileset name needs a matching music type.
            musicType = (MusicType)Enum.Parse(typeof(MusicType), backgroundName);

            singlePlayerCampaignSuccess = false;
            characters = new List<Character>();
            drainDamages = new List<Damage>();
            damageWindows = new List<WindowDamage>();
            // Three stage-message slots; currentStageMessagePosition indexes into this array.
            stageMessageWindows = new WindowStageMessage[3];
            supporters = new List<Character>();
            killedCharacters = new List<Character>();
            ghostParties = new List<Party>();
            actionSequences = new List<Sequence>();
            results = new List<BattleResult>();

            int x = 260;
            int y = 516;
            // A 2x2 grid of 100x50 cells starting at (260,516), listed clockwise from the
            // top-left.
            arrowRects = new Rectangle[] { new Rectangle(x, y, 100, 50),
                                           new Rectangle(x + 100, y, 100, 50),
                                           new Rectangle(x + 100, y + 50, 100, 50),
                                           new Rectangle(x, y + 50, 100, 50)
            };
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Builds the map and camera, starts the ambient loop, prepares and places every character,
        /// creates all windows, then starts the first phase. Placement comes after every
        /// BattleInit, and map.AddCharacter after placement, so each character enters the map at
        /// its final tile.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            IsoMapEditor.Classes.MapData currentMap;

            if (mapId < 500)
                currentMap = ((Hartacon)Game).db.MapData(mapId);
            else
                currentMap = battleOptions.mapData;
            
            map = new GameMap(Game, currentMap, ((Hartacon)Game).db.TilesetData(currentMap.tilesetId), spriteBatch);
            map.camera.speed = CameraSpeed.Slow;
            // The pointed location starts at the target's X but at -1.5 times its Y, e.g. target
            // (400,300) gives (400,-450), while TargetLocation is the real target.
            map.camera.PointedLocation = new Point(map.GetTargetForCamera().X, (int)(-1.5 * map.GetTargetForCamera().Y));
            map.camera.TargetLocation = map.GetTargetForCamera();
            // The offset is set to pointed location minus screen centre, so the pointed location
            // sits at the screen centre.
            map.camera.offset.X = map.camera.PointedLocation.X - map.camera.screenCenter.X;
            map.camera.offset.Y = map.camera.PointedLocation.Y - map.camera.screenCenter.Y;
            map.Initialize();
            map.scene = this;
            Components.Add(map);

            // environmentEffect is loaded in LoadContent; the instance loops until it is stopped.
            soundEffectInstance = environmentEffect.CreateInstance();
            soundEffectInstance.IsLooped = true;
            soundEffectInstance.Play();

            foreach (Alliance alliance in alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    party.BattleInit();
                    foreach (Character c in party.characters)
                    {
                        // Each character gets the scene's rng, so its setup draws share the
                        // sequence that placement uses next.
                        c.BattleInit(rng, battleOptions);
                        characters.Add(c);
                    }
                }
            }

            // Runs before any character is added to the map, so IsPositionWalkable during
            // placement does not see units that are not yet on the map.
            InitializeCharactersPositions(rng);

            foreach (Alliance alliance in alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    foreach (Character c in party.characters)
                    {
                        map.AddCharacter(c);
                    }
                }
            }

            pixel = Game.Content.Load<Texture2D>("Resources/Pictures/pixel");

            battleStatusWindow = new WindowBattleStatus(Game, -12, -18, alliances);
            battleStatusWindow.Initialize();
            battleStatusWindow.Visible = false;
            battleStatusWindow.Z = BattleWindowsZ;
            Windows.Add(battleStatusWindow);

            // Auto-positioned windows slide between hidePosition and showPosition; the skills
            // window moves from x 0 to x 270, and the info window from x 270 to x 610, to sit
            // beside it.
            skillsWindow = new WindowSkills(Game, 0, 260, 268, 11);
            skillsWindow.Initialize();
            skillsWindow.Z = SkillWindowsZ;
            skillsWindow.autoPositioning = true;
            skillsWindow.hidePosition = new Point(0, skillsWindow.Position.Y);
            skillsWindow.showPosition = new Point(270, skillsWindow.Position.Y);
            skillsWindow.Visible = false;
            skillsWindow.LoadSideButtons();
            Windows.Add(skillsWindow);

            skillInfoWindow = new WindowSkillInfo(Game, 270, 260);
            skillInfoWindow.Initialize();
            skillInfoWindow.autoPositioning = true;
            skillInfoWindow.hidePosition = new Point(270, skillInfoWindow.Position.Y);
            skillInfoWindow.showPosition = new Point(610, skillInfoWindow.Position.Y);
            skillInfoWindow.Visible = false;
            skillInfoWindow.Z = SkillWindowsZ;
            Windows.Add(skillInfoWindow);


            // The turns window is given the same characters list that SelectActiveBattler sorts in
            // place.
            turnsWindow = new WindowTurns(Game, 1116, -2, characters);
            turnsWindow.Initialize();
            turnsWindow.Visible = false;
            turnsWindow.Z = BattleWindowsZ;
            Windows.Add(turnsWindow);

            activeBattlerStatusWindow = new WindowCharacterStatusBattle(Game, 0, 420, null);
            activeBattlerStatusWindow.Visible = false;
            activeBattlerStatusWindow.Initialize();
            activeBattlerStatusWindow.showPosition = new Point(-12, activeBattlerStatusWindow.Position.Y);
            activeBattlerStatusWindow.hidePosition = new Point(-200, activeBattlerStatusWindow.Position.Y);
            activeBattlerStatusWindow.autoPositioning = true;
            activeBattlerStatusWindow.Initialize();
            activeBattlerStatusWindow.Z = ActiveBattlerWindowZ;
            Windows.Add(activeBattlerStatusWindow);

            // Both selectors show at x 248 but hide on opposite sides, at x 448 and x 48.
            characterCommandSelector1 = new CommandSelector(Game, 16, 456, false);
            characterCommandSelector1.Initialize();
            characterCommandSelector1.hidePosition = new Point(448, 456);
            characterCommandSelector1.visiblePosition = new Point(248, 456);
            characterCommandSelector1.Visible = false;
            Components.Add(characterCommandSelector1);
            
            characterCommandSelector2 = new CommandSelector(Game, 16, 456, true);
            characterCommandSelector2.Initialize();
            characterCommandSelector2.hidePosition = new Point(48, characterCommandSelector2.Position.Y);
            characterCommandSelector2.visiblePosition = new Point(248, characterCommandSelector2.Position.Y);
            characterCommandSelector2.Visible = false;
            Components.Add(characterCommandSelector2);
            
            characterCommandSelector = characterCommandSelector1;

            #region Settings Windows Initialization
            List<String> formulas = new List<string>();

            foreach (Option o in map.options.options)
                formulas.Add(o.name);

            // The window is one 30-pixel row per map option, e.g. 4 options give a height of 120,
            // and each row is labelled with the option's name.
            optionsWindow = new WindowFastOptions(Game, 0, 0, 300, map.options.options.Count * 30, 300, 30, map.options.options.Count, map.options.options, formulas);
            optionsWindow.split = 0.55;
            optionsWindow.Initialize();
            optionsWindow.Center();
            optionsWindow.Visible = false;
            optionsWindow.Active = false;
            optionsWindow.Z = SettingsWindowsZ;;
            Windows.Add(optionsWindow);

            // Three 24-pixel rows in a 240x72 window, one per command.
            settingsCommandWindow = new WindowCommand(Game, 0, 0, 240, 72, 240, 24, 1, 3,
                new List<string> { "Options", "Help", "Quit" }, false);
            settingsCommandWindow.Initialize();
            settingsCommandWindow.Center();
            settingsCommandWindow.Visible = false;
            settingsCommandWindow.Active = false;
            settingsCommandWindow.title = "SETTINGS";
            settingsCommandWindow.Z = SettingsWindowsZ;;
            settingsCommandWindow.LoadMidButton(Command.B, b);
            Windows.Add(settingsCommandWindow);

            settingsConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>
                                    { 
                                        "Do you really want to quit?"
                                    },
            new List<string>
                                     {
                                         "Yes", "No"
                                     }
                                     );
            settingsConfirmWindow.Initialize();
            settingsConfirmWindow.Center();
            settingsConfirmWindow.Z = SettingsWindowsZ;;
            Windows.Add(settingsConfirmWindow);
            #endregion

            #region Other Windows Initialization
            equipmentInfoWindow = new WindowEquipmentInfo(Game, 648, 192);
            equipmentInfoWindow.Initialize();
            equipmentInfoWindow.autoPositioning = true;
            equipmentInfoWindow.hidePosition = new Point(308, 192);
            equipmentInfoWindow.showPosition = new Point(648, 192);
            equipmentInfoWindow.Visible = false;
            equipmentInfoWindow.Z = 226000;
            Windows.Add(equipmentInfoWindow);

            characterStatusViewWindow = new WindowCharacterStatusBattleView(Game, 450, 420);
            characterStatusViewWindow.Initialize();
            characterStatusViewWindow.Visible = false;
            characterStatusViewWindow.Z = BattleWindowsZ;
            Windows.Add(characterStatusViewWindow);

            int damageCoordX = 292;
            int damageCoordY = 84;

            // Six damage windows in two columns and three rows: x = 470 + 292 * (i % 2) and y =
            // 576 - 84 * (i / 2), e.g. i = 0 is at (470,576) and i = 5 at (762,408). Z drops by
            // one per index, so each window sits one step below the one before it.
            for (int i = 0; i < 6; i++)
            {
                WindowDamage damage = new WindowDamage(Game, 470 + damageCoordX * (i % 2), 576 - damageCoordY * (i / 2));
                damage.Z = BattleWindowsZ - i;
                damage.Visible = false;
                damage.Initialize();
                Windows.Add(damage);
                damageWindows.Add(damage);
            }

            selectedSkillWindow = new WindowSelectedSkill(Game, 496, 72);
            selectedSkillWindow.Initialize();
            selectedSkillWindow.Visible = false;
            Windows.Add(selectedSkillWindow);

            // helpPages was filled in LoadContent; its Z is 240550, between the settings overlay
            // and the settings windows.
            helpWindow = new WindowHelp(Game, 104, 120, 1024, 480, this.helpPages);
            helpWindow.Initialize();
            helpWindow.Visible = false;
            helpWindow.Z = SettingsOverlayZ + 50;
            helpWindow.LoadSideButtons();
            Windows.Add(helpWindow);

            messageWindow = new WindowMessage(Game, 310, 120, 600, 30,
                new List<string>{""});
        messageWindow.Initialize();
            messageWindow.Z = BattleMessagesZ;
            Windows.Add(messageWindow);

            quitConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>
                                    { 
                                        "Are you sure?" 
                                    },
                                    new List<string> 
                                     {
                                         "Yes", "No"
                                     }
                                     );
            quitConfirmWindow.Initialize();
            quitConfirmWindow.Center();
            quitConfirmWindow.Z = BattleWindowsZ;
            // Index 1 is the position of "No" in this window's option list.
            quitConfirmWindow.Index = 1;
            Windows.Add(quitConfirmWindow);

            ClearCommandHelp();
            // Runs last, once every window and map object it may touch exists.
            StartPhase0_Open();

            #endregion
        }

        #region InitializeCharactersPositions
        /// <summary>
        /// Each character first takes the first free spawn tile whose alliance tag matches, and
        /// falls back to a random walkable tile when none is left. Alliance ids are compared modulo
        /// 4, so ids must lie in 0 to 3.
        /// </summary>
        private void InitializeCharactersPositions(Random rng)
        {
            if (battleOptions.IsRandomPlacement)
            {
                // Clearing the spawn list sends every character to the random fallback below.
                map.spawnPositions.Clear();
            }

            int diagonalOffset = 0;

            if (battleOptions.IsRandomizedTeamPlacement)
                diagonalOffset = rng.Next(4);

            List<Point> takenPositions = new List<Point>();

            foreach (Alliance alliance in alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    foreach (Character c in party.characters)
                    {
                        bool stop = false;
                        foreach (GameMap.SpawnPosition pos in map.spawnPositions)
                        {
                            // takenPositions stops two characters from sharing a spawn tile. The
                            // first matching tile in list order wins.
                            if (!takenPositions.Contains(pos.point) && alliance.id == (pos.allianceId + diagonalOffset) % 4)
                            {
                                c.MapPosition = new Vector2(pos.point.X, pos.point.Y);
                                stop = true;
                                takenPositions.Add(pos.point);
                                break;
                            }
                        }

                        // The loop has no bound: it only ends once a walkable tile turns up.
                        // takenPositions is not checked here; a tile already given to a unit is
                        // refused anyway, as IsPositionWalkable with no alliance counts every living
                        // unit.
                        while (!stop)
                        {
                            int x = rng.Next(map.Width);
                            int y = rng.Next(map.Height);
                            Point p = new Point(x, y);

                            if (map.IsPositionWalkable(p, null))
                            {
                                c.MapPosition = new Vector2(x, y);
                                // The random facing is set here, but the Turn call below runs for
                                // every character and sets the final facing.
                                c.Turn((Direction)rng.Next(4));
                                stop = true;
                                takenPositions.Add(p);
                            }
                        }

                        // Every character ends up facing the map centre, e.g. (Width/2, Height/2)
                        // on a 20x16 map is (10,8).
                        c.Turn(Iso.GetDirection(c.MapPositionPoint, new Point(map.Width / 2, map.Height / 2)));
                    }
                }
            }
        }
        #endregion
        #endregion

        #region LoadContent
        /// <summary>
        /// Loads the textures, animations and sounds the battle needs, then calls the base loader
        /// last.
        /// </summary>
        protected override void LoadContent()
        {
            Texture2D[] texturesIcons = new Texture2D[4];
            texturesIcons[0] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1-small");
            texturesIcons[1] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2-small");
            texturesIcons[2] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3-small");
            texturesIcons[3] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4-small");

            foreach (Alliance alliance in alliances)
            {
                // The icon is indexed by alliance id, so an id outside 0 to 3 throws
                // IndexOutOfRangeException.
                alliance.icon = texturesIcons[alliance.id];
                foreach (Party party in alliance.parties)
                {
                    foreach (Character c in party.characters)
                    {
                        c.LoadBattleContent();
                    }
                }
            }

            battleStartAnimation = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/BattleStart"));
            battleStartAnimation.Initialize();
            battleStartAnimation.Z = 230000;
            battleOverAnimation = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/BattleOver"));
            battleOverAnimation.Initialize();
            battleOverAnimation.Z = 230000;
            // The asset name comes from the tileset name chosen in the constructor.
            environmentEffect = Game.Content.Load<SoundEffect>("Resources/Sounds/" + environmentSoundName);

            helpPages = new List<Texture2D>();
            helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Battle Help"));

            // The order NW, NE, SE, SW must stay matched to arrowRects.
            arrows = new Texture2D[] {  Game.Content.Load<Texture2D>("Resources/Pictures/iso arrow NW"),
                                        Game.Content.Load<Texture2D>("Resources/Pictures/iso arrow NE"),
                                        Game.Content.Load<Texture2D>("Resources/Pictures/iso arrow SE"),
                                        Game.Content.Load<Texture2D>("Resources/Pictures/iso arrow SW")};
            
            base.LoadContent();
        }
        #endregion

        #region Battle Helpers
        /// <summary>
        /// Each call counts down burialTimeout by one for every dead, unburied character, and
        /// buries it on the call that reaches exactly 0, e.g. a timeout of 3 buries on the third
        /// call. A timeout already at or below 0 goes negative and never buries. Buried characters
        /// drop out of TargetableCharacters.
        /// </summary>
        private void CheckBuriedCharacters()
        {
            foreach (Alliance alliance in alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    foreach (Character c in party.characters)
                    {
                        if (c.IsDead && !c.buried)
                        {
                            c.burialTimeout--;
                            if (c.burialTimeout == 0)
                            {
                                c.buried = true;
                                Animation buriedAnimation = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Buried"));
                                buriedAnimation.Initialize();
                                c.AddAnimation(buriedAnimation);
                                // Points the map at the character as it is buried.
                                map.PointOnCharacter(c);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every destructible loses one hp per call. Removal runs after the loop, so it sees the
        /// new hp values, and the collection is not changed while the loop walks it.
        /// </summary>
        private void CheckDestructibles()
        {
            foreach (MapObject destructible in map.Destructibles)
                destructible.hp--;

            map.RemoveDestructibles();
        }

        /// <summary>
        /// Sorts the shared characters list in place by next action time and takes the first
        /// character that is alive and has not surrendered. If none qualifies, activeBattler keeps
        /// its earlier value, and TurnInit throws when that value is null.
        /// </summary>
        private void SelectActiveBattler()
        {
            characters.Sort(new Comparison<Character>(Character.SortByNextActionTime));

            foreach (Character c in characters)
            {
                if (c.IsAlive && !c.Surrendered)
                {
                    activeBattler = c;
                    break;
                }
            }

            activeBattlerStatusWindow.Character = activeBattler;
            activeBattler.TurnInit();
        }

        /// <summary>
        /// Two characters are allies when their parties' alliance references compare equal with ==.
        /// </summary>
        private bool AreAllies(Character a, Character b)
        {
            return a.party.alliance == b.party.alliance;
        }

        /// <summary>
        /// Answers the same question as CheckBattleEnd but changes nothing. Fewer than two
        /// undefeated alliances covers both the last-one-standing and the nobody-left cases. A
        /// MatchDuration of 0 means no turn limit; otherwise the battle ends when turn equals it
        /// exactly.
        /// </summary>
        private bool IsBattleEnd()
        {
            int aliveAlliances = 0;

            foreach (Alliance alliance in alliances)
            {
                if (!alliance.IsDefeated())
                    aliveAlliances++;
            }

            if (aliveAlliances < 2)
                return true;

            if (battleOptions.MatchDuration != 0 && turn == battleOptions.MatchDuration)
                return true;

            return false;
        }

        /// <summary>
        /// Like IsBattleEnd, but it also appends one result per alliance to results and may set the
        /// campaign flag. results is appended to, not cleared, so calling this again after the end
        /// adds a second set.
        /// </summary>
        private bool CheckBattleEnd()
        {
            int aliveAlliances = 0;

            foreach (Alliance alliance in alliances)
            {
                if (!alliance.IsDefeated())
                    aliveAlliances++;
            }

            if (aliveAlliances == 1)
            {
                // Campaign success needs at least two alliances and is judged only on alliances[1]
                // being the defeated side.
                if (battleOptions.battleType == GameMode.Campaign && alliances[1].IsDefeated())
                    singlePlayerCampaignSuccess = true;

                foreach (Alliance alliance in alliances)
                {
                    if (alliance.IsDefeated())
                        results.Add(BattleResult.Defeat);
                    else
                        results.Add(BattleResult.Victory);
                }

                return true;
            }

            // When no alliance is left standing, every alliance gets a Draw.
            if (aliveAlliances == 0)
            {
                foreach (Alliance alliance in alliances)
                    results.Add(BattleResult.Draw);

                return true;
            }

            // This check comes after the survivor checks, so a lone survivor on the last turn
            // still wins. At the turn limit, defeated alliances lose and the rest draw, e.g. three
            // alliances with the third defeated give Draw, Draw, Defeat.
            if (battleOptions.MatchDuration != 0 && turn == battleOptions.MatchDuration)
            {
                foreach (Alliance alliance in alliances)
                {
                    if (alliance.IsDefeated())
                        results.Add(BattleResult.Defeat);
                    else
                        results.Add(BattleResult.Draw);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the targeted flag on every character in every party and hides the damage windows,
        /// so nothing from a previous selection stays marked.
        /// </summary>
        private void ResetTargetedCharacters()
        {
            foreach (Alliance alliance in alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    foreach (Character c in party.characters)
                    {
                        c.targeted = false;
                    }
                }
            }

            HideDamageWindows();
        }
        #endregion

    }
}

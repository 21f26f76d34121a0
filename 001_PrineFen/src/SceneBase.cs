/*
 * Runs the shared life cycle that every game screen derives from. The screen fades in and out
 * behind a black layer, runs its child components and windows, and draws dimming layers, a title
 * band, a bar of clickable button hints and the mouse pointer. Each frame, Update first advances
 * the fades in ExternalUpdate, then records mouse clicks on the hint bar, picks the next song, and
 * passes input to exactly one mode: help, popup message, or the screen's own SceneUpdate. The hint
 * bar and Click read the same ten slots, so what is drawn is also what can be clicked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;

namespace PrineFen
{
    public class SceneBase : DrawableGameComponent
    {
        /// <summary>
        /// Moves Initialize → FadeIn → Active, then FadeOut → Hidden or FadeOutAndRemove → Remove.
        /// ExternalUpdate makes each transition once the black layer's opacity reaches its end
        /// value.
        /// </summary>
        public SceneState state;
        private readonly List<GameComponent> components;
        private readonly List<Window> windows;

        public List<GameComponent> Components
        {
            get { return components; }
        }

        public List<Window> Windows
        {
            get { return windows; }
        }

        public string backgroundName;
        private Texture2D background;
        private Texture2D logo;
        private Texture2D overlay;
        private Texture2D helpOverlay;
        private Texture2D popupMessageOverlay;
        private Texture2D black;
        private Color overlayTint = Color.Transparent;
        /// <summary>
        /// Scene-wide depth slots. The constructor and Overlay/HelpOverlay divide them by 1,000,000
        /// to get a SpriteBatch layer depth, so 15000 becomes 0.015 and 250000 becomes 0.25.
        /// </summary>
        protected const int OverlayZ = 15000;
        public const int OverOverlayZ = 16000;
        protected const int HelpOverlayZ = 17000;
        protected const int HelpWindowZ = 18000;
        protected const int PopupMessageOverlayZ = 250000;
        protected const int PopupMessageZ = 251000;
        private float overlayZ;
        private float helpOverlayZ;
        private float popupMessageOverlayZ;
        private float blackZ;
        /// <summary>
        /// Opacities from 0 to 255 that Draw copies into the alpha of each full-screen layer.
        /// </summary>
        protected Transition overlayOpacity;
        protected Transition helpOverlayOpacity;
        protected Transition popupMessageOverlayOpacity;
        protected Transition blackOpacity;

        private Texture2D pixel;
        private Texture2D mousePointer;
        private Texture2D windowskin;

        protected SpriteBatch spriteBatch;

        protected Texture2D a;
        protected Texture2D b;
        protected Texture2D x;
        protected Texture2D y;
        protected Texture2D xPlusDir;
        protected Texture2D right, left;
        protected Texture2D right2, left2;
        protected Texture2D lb, rb;
        protected Texture2D lt, rt;
        protected Texture2D lbrb, ltrt;
        protected Texture2D dLeftRight;
        protected Texture2D dUpDown;
        protected Texture2D rStick;
        protected Texture2D start;
        protected Texture2D scroll;
        protected Texture2D rsLeftRight;
        protected Texture2D rsUpDown;

        protected string title;
        protected string subtitle;
        /// <summary>
        /// Ten hint slots in two rows of five. Empty slots are those whose Text is null. The
        /// private methods below only fill slot 0 and 1 or the first free slot, so filled slots are
        /// always contiguous from 0.
        /// </summary>
        private CommandHelp[] commandHelpList;
        /// <summary>
        /// Keeps the array reference taken when help opens, so closing help brings back the exact
        /// hints shown before.
        /// </summary>
        private CommandHelp[] savedCommandHelpList;

        protected SpriteFont systemFont;
        protected SpriteFont titleFont;
        protected SpriteFont numbersFont;

        /// <summary>
        /// One pair per hint slot. Index 0 records a left click and index 1 a right click landing
        /// on that slot during the current frame.
        /// </summary>
        private bool[][] commandHelpClicks = new bool[10][];

        public SceneBase(Game game) : base(game)
        {
            // A new scene stays hidden and ignores updates until Show starts the fade-in and
            // ExternalUpdate enables it.
            Visible = false;
            Enabled = false;
            // LoadContent builds the background path from this name, so a subclass has to change
            // it before content is loaded.
            backgroundName = "bg";
            title = "";
            subtitle = "";
            commandHelpList = new CommandHelp[10];
            components = new List<GameComponent>();
            windows = new List<Window>();

            overlayZ = OverlayZ / 1000000.0F;
            helpOverlayZ = HelpOverlayZ / 1000000.0F;
            popupMessageOverlayZ = PopupMessageOverlayZ / 1000000.0F;
            // The black fade layer uses a fixed depth of 0.99 instead of one of the scaled Z
            // constants.
            blackZ = 0.99f;

            overlayOpacity = new Transition(0);
            helpOverlayOpacity = new Transition(0);
            popupMessageOverlayOpacity = new Transition(0);
            // Starts fully black; Show then lowers it to 0 to reveal the scene.
            blackOpacity = new Transition(255);
            // musicType is static, so building any scene switches the music selection shared by
            // all scenes back to menu songs.
            musicType = MusicType.Menu;
            // With repeat off, each song ends and leaves the player Stopped, which is the
            // condition Update waits for before choosing the next track.
            MediaPlayer.IsRepeating = false;
            for (int i = 0; i < 10; i++)
            {
                commandHelpClicks[i] = new bool[2]{false, false};
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // All four dimming layers below load the same asset name, and the content manager
            // caches by name, so they share one texture instance.
            background = Game.Content.Load<Texture2D>("Resources/Backgrounds/" + backgroundName);
            overlay = Game.Content.Load<Texture2D>("Resources/Backgrounds/Title");
            black = Game.Content.Load<Texture2D>("Resources/Backgrounds/Title");
            popupMessageOverlay = Game.Content.Load<Texture2D>("Resources/Backgrounds/Title");
            helpOverlay = Game.Content.Load<Texture2D>("Resources/Backgrounds/Title");
            logo = Game.Content.Load<Texture2D>("Resources/Pictures/logonewc");

            a = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-A-icon");
            b = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-B-icon");
            x = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-X-icon");
            y = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-Y-icon");
            xPlusDir = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-X-plus-dir-icon");
            left = Game.Content.Load<Texture2D>("Resources/Pictures/Actions-arrow-left-icon");
            right = Game.Content.Load<Texture2D>("Resources/Pictures/Actions-arrow-right-icon");
            left2 = Game.Content.Load<Texture2D>("Resources/Pictures/Actions-arrow-left-double-icon");
            right2 = Game.Content.Load<Texture2D>("Resources/Pictures/Actions-arrow-right-double-icon");
            lb = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
            rb = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
            lt = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Trigger_left");
            rt = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Trigger_right");
            lbrb = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left-right");
            ltrt = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Trigger_left-right");
            dLeftRight = Game.Content.Load<Texture2D>("Resources/Pictures/DLeftRight");
            dUpDown = Game.Content.Load<Texture2D>("Resources/Pictures/DUpDown");
            rStick = Game.Content.Load<Texture2D>("Resources/Pictures/RightStick");
            start = Game.Content.Load<Texture2D>("Resources/Pictures/Start_button_Xbox");
            scroll = Game.Content.Load<Texture2D>("Resources/Pictures/mouse scroll");
            rsLeftRight = Game.Content.Load<Texture2D>("Resources/Pictures/RSLeftRight");
            rsUpDown = Game.Content.Load<Texture2D>("Resources/Pictures/RSUpDown");

            systemFont = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFont");
            // With a default character set, text containing a glyph the font lacks draws a space
            // instead of throwing.
            systemFont.DefaultCharacter = ' ';
            numbersFont = Game.Content.Load<SpriteFont>("Resources/Fonts/MinimImageFont");
            numbersFont.DefaultCharacter = ' ';
            titleFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesLargeImageFont");
            titleFont.DefaultCharacter = ' ';

            pixel = Game.Content.Load<Texture2D>("Resources/Pictures/pixel");
            mousePointer = Game.Content.Load<Texture2D>("Resources/Pictures/mousePointer");
            windowskin = Game.Content.Load<Texture2D>("Resources/HUD/Windows/windowskin");
        }

        public override void Initialize()
        {
            // In XNA, the base Initialize of a drawable component calls LoadContent. This has to
            // run first so that the a and b textures exist before ResetCommandHelp and
            // LoadMidButton use them.
            base.Initialize();
            // Assumes the game has already registered a SpriteBatch service; every Draw call here
            // uses this one shared batch.
            spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
            ResetCommandHelp();
            // A single popup window is created once and reused. ShowPopupMessage only swaps its
            // text.
            popupMessageWindow = new WindowMessage(Game, 0, 0, 300, 30, new List<string>() { "" });
            ((GameComponent)popupMessageWindow).Initialize();
            popupMessageWindow.LoadMidButton(Command.A, a);
            popupMessageWindow.Center();
            // Set after Center so the popup sits in its own depth slot, just above the popup's
            // dimming layer (250000).
            popupMessageWindow.Z = PopupMessageZ;
        }

        public virtual void Show()
        {
            Visible = true;
            state = SceneState.FadeIn;
            // ExternalUpdate moves the state to Active and sets Enabled once this opacity reads 0.
            blackOpacity.Value = 0;
        }

        public virtual void FadeOut()
        {
            // Input stops at once, while ExternalUpdate keeps running the fade until the opacity
            // reads 255 and the state becomes Hidden.
            Enabled = false;
            state = SceneState.FadeOut;
            blackOpacity.Value = 255;
        }

        public virtual void FadeOutAndRemove()
        {
            Enabled = false;
            // Same as FadeOut, but it ends in Remove instead of Hidden.
            state = SceneState.FadeOutAndRemove;
            blackOpacity.Value = 255;
        }

        public bool IsFadeOutComplete()
        {
            return blackOpacity.Value == 255;
        }

        public bool IsFadeInComplete()
        {
            return blackOpacity.Value == 0;
        }

        /// <summary>
        /// Dims the scene at half opacity (128) at a caller-chosen depth. For example,
        /// Overlay(OverOverlayZ) places the layer at 0.016.
        /// </summary>
        protected void Overlay(int Z)
        {
            overlayOpacity.Value = 128;
            overlayZ = Z / 1000000.0F;
        }

        protected void HideOverlay()
        {
            overlayOpacity.Set(0);
        }

        protected WindowMessage popupMessageWindow;
        private bool showingPopupMessage = false;
        /// <summary>
        /// Update checks the flag set here, and while it is set, input goes only to dismissing the
        /// popup. Windows and SceneUpdate are paused until A or the OK hint is used.
        /// </summary>
        protected void ShowPopupMessage(List<string> message)
        {
            showingPopupMessage = true;
            popupMessageWindow.Text = message;
            popupMessageWindow.Show();
            popupMessageOverlayOpacity.Value = 128;
        }

        protected void HidePopupMessage()
        {
            showingPopupMessage = false;
            popupMessageWindow.Hide();
            // Set(0) is called here, whereas ShowPopupMessage sets Value directly.
            popupMessageOverlayOpacity.Set(0);
        }

        protected WindowHelp helpWindow;
        protected List<Texture2D> helpPages;
        private bool showingHelp = false;
        /// <summary>
        /// Does nothing for scenes without a help window. Save has to run before Clear: Clear
        /// assigns a new array, so the Add calls that follow write into that array and leave the
        /// saved hints unchanged.
        /// </summary>
        protected virtual void OpenHelp()
        {
            if (helpWindow != null)
            {
                showingHelp = true;
                HelpOverlay(HelpOverlayZ);
                helpWindow.Show();
                helpWindow.active = true;
                SaveCommandHelp();
                ClearCommandHelp();
                CommandHelpListAdd(new CommandHelp(dLeftRight, "Prev/Next", Command.Right, Command.Left));
                CommandHelpListAdd(new CommandHelp(b, "Close Help", Command.B));
            }
        }

        protected void HelpOverlay(int Z)
        {
            helpOverlayOpacity.Value = 128;
            helpOverlayZ = Z / 1000000.0F;
        }

        /// <summary>
        /// Runs instead of all other scene input while help is open. Page turns return at once, so
        /// one click never both turns a page and closes help.
        /// </summary>
        protected void UpdateHelp()
        {
            if (Click(Command.Left))
            {
                helpWindow.PrevPage();
                return;
            }
            if (Click(Command.Right))
            {
                helpWindow.NextPage();
                return;
            }
            // Closing reverses OpenHelp in the opposite order, ending with the saved hint array
            // being put back.
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                HideHelpOverlay();
                helpWindow.Hide();
                helpWindow.active = false;
                showingHelp = false;
                RestoreCommandHelp();
            }
        }

        protected void HideHelpOverlay()
        {
            helpOverlayOpacity.Set(0);
        }

        /// <summary>
        /// Milliseconds left before another song may start. It counts down with game time and is
        /// never below 0.
        /// </summary>
        private double mediaPlayerCount = 0;
        protected static MusicType musicType;
        /// <summary>
        /// Alternates the music between a main song and an interlude song each time the player
        /// stops.
        /// </summary>
        private bool playInterludeNext = false;
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The fades and state changes are advanced before anything else, so a scene that
            // finishes fading in this frame already runs its Active branch below.
            ExternalUpdate(gameTime);
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].Enabled)
                {
                    components[i].Update(gameTime);
                }
            }

            // Clicks are recorded before any input handling, so Click calls later in this Update
            // see this frame's clicks. Slot i sits at x = 20 + 240·(i mod 5), y = 688 − 24·(i /
            // 5). For example, slot 7 covers x 500–740 and y 664–688.
            for (int i = 0; i < commandHelpList.Length; i++)
            {
                commandHelpClicks[i][0] = false;
                if (Input.MouseLeftClick())
                {
                    commandHelpClicks[i][0] = commandHelpList[i].Text != null && Utils.IsInside(new Rectangle(20 + 240 * (i % 5), 688 - 24 * (i / 5), 240, 24), Input.MousePosition());
                }
                commandHelpClicks[i][1] = false;
                if (Input.MouseRightClick())
                {
                    commandHelpClicks[i][1] = commandHelpList[i].Text != null && Utils.IsInside(new Rectangle(20 + 240 * (i % 5), 688 - 24 * (i / 5), 240, 24), Input.MousePosition());
                }
            }

            float gameTimeMilliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // For example, 5000 ms of cooldown minus a 16.7 ms frame leaves 4983.3; the Max keeps
            // it from going below 0.
            mediaPlayerCount = Math.Max(0, mediaPlayerCount - gameTimeMilliseconds);

            // A new song starts only once a savegame is loaded, nothing is playing, and the
            // cooldown has run out.
            if (((Hartacon)Game).savegameLoaded && MediaPlayer.State == MediaState.Stopped && mediaPlayerCount == 0)
            {
                if (musicType == MusicType.Menu)
                {
                    if (playInterludeNext)
                    {
                        playInterludeNext = false;
                        // Seeded from the clock's millisecond (0–999), so two scenes that pick in
                        // the same millisecond choose the same index.
                        Random r = new Random(DateTime.Now.Millisecond);
                        int i = r.Next(((Hartacon)Game).db.menuInterludeSongs.Count);
                        // The list index sits inside the try. With an empty list, Next(0) gives 0,
                        // the lookup throws, the catch swallows it, and the cooldown below still
                        // delays the next attempt by 5 seconds.
                        try
                        {
                            MediaPlayer.Play(((Hartacon)Game).db.menuInterludeSongs[i]);
                        }
                        catch
                        {

                        }
                        // Blocks any new pick for five seconds, whether or not the song started.
                        mediaPlayerCount = 5000;
                    }
                    else
                    {
                        playInterludeNext = true;
                        Random r = new Random(DateTime.Now.Millisecond);
                        int i = r.Next(((Hartacon)Game).db.menuSongs.Count);
                        try
                        {
                            MediaPlayer.Play(((Hartacon)Game).db.menuSongs[i]);
                        }
                        catch
                        {

                        }
                        mediaPlayerCount = 5000;
                    }
                }
                else
                {
                    if (playInterludeNext)
                    {
                        playInterludeNext = false;
                        Random r = new Random(DateTime.Now.Millisecond);
                        int i = r.Next(((Hartacon)Game).db.battleInterludeSongs.Count);
                        try
                        {
                            MediaPlayer.Play(((Hartacon)Game).db.battleInterludeSongs[i]);
                        }
                        catch
                        {

                        }
                        mediaPlayerCount = 5000;
                    }
                    else
                    {
                        playInterludeNext = true;
                        Random r = new Random(DateTime.Now.Millisecond);
                        // For music types other than Menu, the enum value is used directly as an
                        // index into the battle song lists.
                        int i = r.Next(((Hartacon)Game).db.battleSongs[(int)musicType].Count);
                        try
                        {
                            MediaPlayer.Play(((Hartacon)Game).db.battleSongs[(int)musicType][i]);
                        }
                        catch
                        {

                        }
                        mediaPlayerCount = 5000;
                    }
                }
            }

            popupMessageWindow.Update(gameTime);
            if (helpWindow != null)
            {
                helpWindow.Update(gameTime);
            }
            // Only one input mode runs per frame: help first, then, for an Active scene, Start to
            // open help, the popup, or normal windows and SceneUpdate.
            if (showingHelp)
            {
                UpdateHelp();
            }
            else if (state == SceneState.Active)
            {
                // This is checked before the popup, so Start opens help even while a popup message
                // is showing.
                if (Input.Trigger(Command.Start) || Click(Command.Start))
                {
                    OpenHelp();
                    return;
                }
                else if (showingPopupMessage)
                {
                    // && binds tighter than ||, so a mouse click counts only inside the OK hint's
                    // area, which is the same 240×24 box as hint slot 0.
                    if (Input.Trigger(Command.A) || Input.MouseLeftClick() && Utils.IsInside(new Rectangle(20, 688, 240, 24), Input.MousePosition()) || popupMessageWindow.Click(Command.A))
                    {
                        HidePopupMessage();
                        return;
                    }
                }
                else
                {
                    foreach (Window window in windows)
                    {
                        window.Update(gameTime);
                    }
                    SceneUpdate(gameTime);
                }
            }
        }

        public virtual void SceneUpdate(GameTime gameTime)
        {
            
        }

        /// <summary>
        /// Public, and called at the start of Update. It does nothing until Show or a fade method
        /// has moved the state out of Initialize.
        /// </summary>
        public void ExternalUpdate(GameTime gameTime)
        {
            if (state == SceneState.Initialize)
            {
                return;
            }

            overlayOpacity.Update(gameTime);
            helpOverlayOpacity.Update(gameTime);
            popupMessageOverlayOpacity.Update(gameTime);
            blackOpacity.Update(gameTime);

            // Enabled is restored only here, which completes the re-enabling that FadeOut and
            // FadeOutAndRemove switched off.
            if (state == SceneState.FadeIn && IsFadeInComplete())
            {
                state = SceneState.Active;
                Enabled = true;
            }

            if (state == SceneState.FadeOut && IsFadeOutComplete())
            {
                state = SceneState.Hidden;
            }

            if (state == SceneState.FadeOutAndRemove && IsFadeOutComplete())
            {
                state = SceneState.Remove;
            }
        }

        /// <summary>
        /// Replaces the array rather than clearing it, so an array held by SaveCommandHelp is not
        /// touched. The default hints are Back in slot 0 and Select in slot 1.
        /// </summary>
        protected void ResetCommandHelp()
        {
            commandHelpList = new CommandHelp[10];
            commandHelpList[0] = new CommandHelp(b, "Back", Command.B);
            commandHelpList[1] = new CommandHelp(a, "Select", Command.A);
        }

        protected void ClearCommandHelp()
        {
            commandHelpList = new CommandHelp[10];
        }

        /// <summary>
        /// Fills the first slot whose Text is null. When all ten slots are filled, the index
        /// reaches 10 and the array access throws IndexOutOfRangeException.
        /// </summary>
        protected void CommandHelpListAdd(CommandHelp item)
        {
            int i = 0;
            while (commandHelpList[i].Text != null)
            {
                i++;
            }
            commandHelpList[i] = item;
        }

        protected void SaveCommandHelp()
        {
            // Stores the reference only. It stays intact because every path that changes the hints
            // afterwards assigns a new array first.
            savedCommandHelpList = commandHelpList;
        }

        protected void RestoreCommandHelp()
        {
            commandHelpList = savedCommandHelpList;
        }

        /// <summary>
        /// A command counts as clicked if a left click hit a hint slot whose left command matches,
        /// a right click hit a slot whose right command matches, any window reports it, or the help
        /// window does. All sources are ORed, so any single one is enough.
        /// </summary>
        protected virtual bool Click(Command command)
        {
            bool result = false;
            for (int i = 0; i < commandHelpList.Length; i++)
            {
                if (commandHelpList[i].Text != null && commandHelpList[i].CommandLeft == command)
                {
                    result |= commandHelpClicks[i][0];
                }
                if (commandHelpList[i].Text != null && commandHelpList[i].CommandRight == command)
                {
                    result |= commandHelpClicks[i][1];
                }
            }
            foreach (Window window in Windows)
            {
                result |= window.Click(command);
            }
            result |= helpWindow != null && helpWindow.Click(command);
            return result;
        }

        public override void Draw(GameTime gameTime)
        {
            // Child components draw first, through their own Draw. Everything after goes into the
            // shared batch, whose Begin and End have to be called by the caller, because XNA only
            // accepts Draw between them.
            base.Draw(gameTime);
            for (int i = 0; i < components.Count; i++)
            {
                GameComponent component = components[i] as DrawableGameComponent;
                if (component != null && ((DrawableGameComponent)component).Visible)
                {
                    ((DrawableGameComponent)component).Draw(gameTime);
                }
            }

            // The background is stretched over the fixed 1280×720 screen at depth 0, whatever the
            // texture's size.
            spriteBatch.Draw(background, new Rectangle(0, 0, 1280, 720), new Rectangle(0, 0, background.Width, background.Height), Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0);
            popupMessageWindow.Draw(spriteBatch);
            if (helpWindow != null)
            {
                helpWindow.Draw(spriteBatch);
            }
            foreach (Window window in windows)
            {
                window.Draw(spriteBatch);
            }

            // The tint starts as Color.Transparent, so its colour channels are zero and only the
            // alpha changes for each layer. Because Color is passed by value, each Draw below
            // keeps its own alpha.
            overlayTint.A = (byte)overlayOpacity.Value;
            spriteBatch.Draw(overlay, new Rectangle(0, 0, 1280, 720), new Rectangle(0, 0, overlay.Width, overlay.Height), overlayTint, 0F, Vector2.Zero, SpriteEffects.None, overlayZ);
            overlayTint.A = (byte)helpOverlayOpacity.Value;
            spriteBatch.Draw(helpOverlay, new Rectangle(0, 0, 1280, 720), new Rectangle(0, 0, helpOverlay.Width, helpOverlay.Height), overlayTint, 0F, Vector2.Zero, SpriteEffects.None, helpOverlayZ);
            overlayTint.A = (byte)popupMessageOverlayOpacity.Value;
            spriteBatch.Draw(popupMessageOverlay, new Rectangle(0, 0, 1280, 720), new Rectangle(0, 0, popupMessageOverlay.Width, popupMessageOverlay.Height), overlayTint, 0F, Vector2.Zero, SpriteEffects.None, popupMessageOverlayZ);
            overlayTint.A = (byte)blackOpacity.Value;
            // Drawn last at depth 0.99. At 255 this is the layer that covers the scene during
            // fades.
            spriteBatch.Draw(black, new Rectangle(0, 0, 1280, 720), new Rectangle(0, 0, black.Width, black.Height), overlayTint, 0F, Vector2.Zero, SpriteEffects.None, blackZ);

            DrawTopBand(spriteBatch);
            DrawCommandHelp(spriteBatch);
            DrawMouse(spriteBatch);
        }

        private void DrawTopBand(SpriteBatch spriteBatch)
        {
            // Compares exact runtime types, so the band is hidden only for instances of exactly
            // SceneBattle or SceneTitle and still drawn for classes derived from them.
            if (!((this.GetType() == typeof(SceneBattle)) || (this.GetType() == typeof(SceneTitle))))
            {
                spriteBatch.Draw(pixel, new Rectangle(0, 4, 1280, 80), new Rectangle(0, 0, pixel.Width, pixel.Height), new Color(0, 0, 0, 128), 0F, Vector2.Zero, SpriteEffects.None, 0.90F);

                // Title
                Utils.DrawTextBordered(spriteBatch, new Rectangle(24, 24, 480, 28), title, titleFont, Color.FromNonPremultiplied(255, 220, 145, 255), Color.FromNonPremultiplied(  0,   0,   0, 255), 0.95F);
                Utils.DrawTextBordered(spriteBatch, new Rectangle(26, 54, 478,  20), subtitle, titleFont, Color.FromNonPremultiplied(215, 180, 105, 255), Color.FromNonPremultiplied(105,  30,   0, 255), 0.95F);
                spriteBatch.Draw(logo, new Rectangle(1000, 8, 254, 72), new Rectangle(0, 0, logo.Width, logo.Height), Color.White, 0F, Vector2.Zero, SpriteEffects.None, 1F);
                // The game's version string is drawn over the logo's lower-left area.
                Utils.DrawTextBordered(spriteBatch, new Rectangle(1024, 54, 96, 24), ((Hartacon)Game).version, titleFont, Color.White, Color.Black, 0.95F);
            }
        }

        /// <summary>
        /// While a popup is showing, the bar is replaced by a single OK hint at the slot-0
        /// position, matching the hit box Update checks to dismiss the popup.
        /// </summary>
        private void DrawCommandHelp(SpriteBatch spriteBatch)
        {
            if (showingPopupMessage)
            {
                spriteBatch.Draw(pixel, new Rectangle(0, 684, 1280, 32), new Rectangle(0, 0, pixel.Width, pixel.Height), new Color(0, 0, 0, 128), 0F, Vector2.Zero, SpriteEffects.None, 0.90F);
                // OK Button
                float width = MathHelper.Min(a.Bounds.Width / a.Bounds.Height, 3);
                spriteBatch.Draw(a, new Rectangle(20, 688, (int)(24 * width), 24), new Rectangle(0, 0, a.Width, a.Height), Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.95F);
                Utils.DrawTextBordered(spriteBatch, new Rectangle(72, 688, 216, 24), "OK", systemFont, Color.White, Color.Black, 0.95F);
                if (Utils.IsInside(new Rectangle(20, 688, 240, 24), Input.MousePosition()))
                {
                    // The hover highlight is a 144×48 windowskin region squeezed into the 240×24
                    // slot at depth 0.94, just under the icon and text at 0.95.
                    spriteBatch.Draw(windowskin, new Rectangle(20, 688, 240, 24), new Rectangle(288, 192, 144, 48), Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.94F);
                }
            }
            else
            {
                // Slots fill from 0 upward, so text in slot 5 means the second row is in use. The
                // band then grows from 32 to 56 pixels tall, starting at y 660 instead of 684.
                if (commandHelpList[5].Text != null)
                {
                    spriteBatch.Draw(pixel, new Rectangle(0, 660, 1280, 56), new Rectangle(0, 0, pixel.Width, pixel.Height), new Color(0, 0, 0, 128), 0F, Vector2.Zero, SpriteEffects.None, 0.90F);
                }
                else
                {
                    spriteBatch.Draw(pixel, new Rectangle(0, 684, 1280, 32), new Rectangle(0, 0, pixel.Width, pixel.Height), new Color(0, 0, 0, 128), 0F, Vector2.Zero, SpriteEffects.None, 0.90F);
                }
                for (int i = 0; i < commandHelpList.Length; i++)
                {
                    if (commandHelpList[i].Text != null)
                    {
                        // The cast to float keeps the ratio fractional. For example, a 48×24 icon
                        // gives 2.0 and is drawn 48 pixels wide; a 100×20 icon gives 5 and is
                        // capped at 3, or 72 pixels.
                        float width = MathHelper.Min((float)commandHelpList[i].Image.Bounds.Width / commandHelpList[i].Image.Bounds.Height, 3);
                        spriteBatch.Draw(commandHelpList[i].Image, new Rectangle(20 + 240 * (i % 5), 688 - 24 * (i / 5), (int)(24 * width), 24), new Rectangle(0, 0, commandHelpList[i].Image.Width, commandHelpList[i].Image.Height), Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.95F);
                        // The label starts 52 pixels into the slot, leaving room for an icon up to
                        // 72 pixels wide starting 20 pixels in.
                        Utils.DrawTextBordered(spriteBatch, new Rectangle(72 + 240 * (i % 5), 688 - 24 * (i / 5), 216, 24), commandHelpList[i].Text, systemFont, Color.White, Color.Black, 0.95F);
                        if (Utils.IsInside(new Rectangle(20 + 240 * (i % 5), 688 - 24 * (i / 5), 240, 24), Input.MousePosition()))
                        {
                            spriteBatch.Draw(windowskin, new Rectangle(20 + 240 * (i % 5), 688 - 24 * (i / 5), 240, 24), new Rectangle(288, 192, 144, 48), Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.94F);
                        }
                    }
                }
            }
        }

        private void DrawMouse(SpriteBatch spriteBatch)
        {
            // The pointer is drawn 32×32 at the mouse's top-left at depth 1, and only while the
            // mouse is active and inside the 1280×720 screen.
            if (Input.mouseActive && Utils.IsInside(new Rectangle(0, 0, 1280, 720), Input.MousePosition()))
            {
                spriteBatch.Draw(mousePointer, new Rectangle(Input.MousePosition().X, Input.MousePosition().Y, 32, 32), new Rectangle(0, 0, mousePointer.Bounds.Width, mousePointer.Bounds.Height), Color.White, 0F, Vector2.Zero, SpriteEffects.None, 1F);
            }
        }

        /// <summary>
        /// Leaves to the game's CloseScene how this scene is torn down.
        /// </summary>
        public virtual void Exit()
        {
            ((Hartacon)Game).CloseScene(this);
        }

        /// <summary>
        /// Empty hook; derived scenes override it to react to a finished battle.
        /// </summary>
        public virtual void BattleEnd(bool success, bool quit)
        {
            
        }

        /// <summary>
        /// Asks every window in the scene to refresh its contents; overrides can add to this.
        /// </summary>
        public virtual void Refresh()
        {
            foreach (Window window in windows)
            {
                window.Refresh();
            }
        }

        /// <summary>
        /// Empty hook that receives a list of recruited characters.
        /// </summary>
        public virtual void Recruit(List<Character> recruits)
        {
            
        }

        /// <summary>
        /// Empty hook that receives a login's boolean result.
        /// </summary>
        public virtual void LoginResult(bool result)
        {

        }

        protected void MediaPlayerStop()
        {
            // The cooldown is set before stopping, so the Stopped state that follows waits at
            // least one second before Update starts another song.
            mediaPlayerCount = 1000;
            MediaPlayer.Stop();
        }
    }
}

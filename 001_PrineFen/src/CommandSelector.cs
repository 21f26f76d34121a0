/*
 * Draws and drives a four-way battle command wheel that shows one page of four commands out of
 * eight: the first four, or the last four when secondaryCommands is set. Each Update advances the
 * fade, the slide toward TargetPosition, controller and mouse selection, and the selector's spin
 * toward the chosen icon, in that order. Draw then layers background, icons, selector with command
 * text, and the two page bumpers at depths just above z. Selection state is shared through Index,
 * whose setter plays the cursor sound and starts the spin, so both keyboard and mouse paths go
 * through it. Callers read SelectedCommand, SelectionClick and Click after Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace PrineFen
{
    class CommandSelector : DrawableGameComponent
    {
        private Texture2D background;
        private Texture2D selector;

        /// <summary>
        /// Each array has one slot per entry in commands, filled in LoadContent; a slot is read as
        /// icon slot plus 4 when secondaryCommands is set, so slots 4 to 7 serve the second page.
        /// </summary>
        private Texture2D[] commandIconBGs;
        private Texture2D[] selectedCommandIconBGs;
        private Texture2D[] commandIcons;
        private Texture2D[] selectedCommandIcons;
        private Texture2D[] commandText;

        private Texture2D pageLeft;
        private Texture2D pageRight;

        /// <summary>
        /// Draw returns early only when the value is exactly 1.0; any lower value draws everything
        /// with alpha (1 - value) * backOpacity.
        /// </summary>
        protected Transition visibilityTransition = new Transition(1.0f); /* 0.0 == Visibile, 1.0 == Invisible */

        private List<string> commands;
        private bool secondaryCommands;
        /// <summary>
        /// Top-left corners of the four icons relative to position, ordered top, right, bottom,
        /// left, so Index 0 to 3 maps to that clockwise order.
        /// </summary>
        private Vector2[] iconPositions;

        protected bool[] disabledItems;
        private float selectorRotation;
        private TimeSpan rotationTime = TimeSpan.FromSeconds(0.2);

        float oldRotation;
        float targetRotation;
        float rotationProgress;


        /// <summary>
        /// Page-local slot 0 to 3, not an index into commands.
        /// </summary>
        private int index;

        Point position;
        Point oldPosition;
        Point targetPosition;
        float movementProgress;

        float z;
        /// <summary>
        /// Stored as z = value / 1,000,000 for use as sprite layer depth, clamped from above to
        /// 999990 so the +3e-6 offsets used in drawing stay below 1.0; for example 225100 becomes
        /// 0.2251.
        /// </summary>
        public int Z
        {
            get { return (int)(1000000 * z); }
            set { z = Math.Min(value, 999990) / 1000000f; }
        }

        private byte backOpacity = 255;

        TimeSpan movementTime = TimeSpan.FromSeconds(0.25);

        public bool autoPositioning = true;

        /// <summary>
        /// Write-only; with autoPositioning the widget jumps to its target instantly through
        /// Position, whereas Show and Hide slide it through TargetPosition.
        /// </summary>
        public bool Visible { set { if (value) { visibilityTransition.Set(0.0f); if (autoPositioning) { Position = visiblePosition; } } else { visibilityTransition.Set(1.0f); if (autoPositioning) { Position = hidePosition; } } } }

        public Point visiblePosition;
        public Point hidePosition;

        public bool Activate;
        public bool Active;

        public Point Position
        {
            get { return position; }
            // Setting all three points and progress 1 ends any running slide, so UpdatePosition
            // does nothing until TargetPosition is set again.
            protected set { position = value; targetPosition = value; oldPosition = value; movementProgress = 1; }
        }

        public Point TargetPosition
        {
            get { return targetPosition; }
            // Starts a slide from wherever the widget currently is, so retargeting mid-slide
            // continues smoothly from the current point.
            set { targetPosition = value; oldPosition = Position; movementProgress = 0; }
        }

        public int Index
        {
            get { return index; }
            // Only a changed value plays the cursor sound and restarts the spin, so hovering the
            // same icon every frame stays silent. The target angle is index * pi/2 clockwise from
            // the top, e.g. Index 2 gives pi, pointing at the bottom icon.
            set { if (index != value) { 
                    SoundEffect snd = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor"); 
                    snd.Play();
                    index = value; oldRotation = selectorRotation; targetRotation = (float)(index * Math.PI / 2.0); rotationProgress = 0.0f; 
                } 
            }
        }

        /// <summary>
        /// On the second page the slot is shifted by four, e.g. Index 1 yields "Equip" instead of
        /// "Skill"; a negative Index yields null.
        /// </summary>
        public string SelectedCommand { get { if (Index >= 0) return commands[Index + (secondaryCommands ? 4 : 0)]; else return null; } }

        public bool SelectionClick { get { return click; } }

        public CommandSelector(Microsoft.Xna.Framework.Game game, int x, int y, bool secondaryCommands) : base(game)
        {
            this.Position = new Point(x, y);
            this.Z = 225100;
            // The order of this list fixes the texture file names and the four-per-page split.
            commands = new List<string> { "Attack", "Skill", "Move", "Guard", "Skip", "Equip", "View", "Quit" };

            this.secondaryCommands = secondaryCommands;

            // The second page starts on slot 1 with the selector already at pi/2 and the spin
            // finished; writing the field directly avoids the setter and its sound.
            if (this.secondaryCommands)
            {
                this.index = 1;
                this.selectorRotation = (float)(Math.PI / 2.0);
                this.rotationProgress = 1.0f;
            }

            commandText = new Texture2D[commands.Count];
            commandIconBGs = new Texture2D[commands.Count];
            selectedCommandIconBGs = new Texture2D[commands.Count];
            commandIcons = new Texture2D[commands.Count];
            selectedCommandIcons = new Texture2D[commands.Count];

            this.disabledItems = new bool[commands.Count];

            this.iconPositions = new Vector2[] { 
            new Vector2(104-17,33-17), 
            new Vector2(175-17,103-17), 
            new Vector2(104-17,175-17), 
            new Vector2(32-17,103-17) };
        }

        public override void Initialize()
        {
            base.Initialize();
            // Requires a SpriteBatch registered as a game service before this component
            // initializes; Draw uses it without a null check.
            this.spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));



        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Five textures are loaded for all eight commands regardless of page, so switching
            // pages needs no further loading.
            for (int i = 0; i < commands.Count; i++)
            {
                commandIconBGs[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/battle_command_" + commands[i]);
                selectedCommandIconBGs[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/sel_battle_command_" + commands[i]);
                commandIcons[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/symbol_" + commands[i]);
                selectedCommandIcons[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/sel_symbol_" + commands[i]);
                commandText[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/str_" + commands[i]);
            }

            background = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/battle_cmd_bg");
            selector = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/battle_cmd_selector");
            pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
            pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
        }

        public int ownerIndex;

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Position is advanced before the mouse is read, so hit tests use this frame's
            // on-screen location.
            UpdateTransition(gameTime);
            UpdatePosition(gameTime);
            UpdateInput();
            UpdateMouse();

            UpdateSelector(gameTime);

            // Activation is applied after input is read, so the frame that sets Activate does not
            // process input; the selector responds from the next Update.
            if (Activate) { Activate = false; Active = true; }
        }

        private void UpdatePosition(GameTime gameTime) // Interpolates the position
        {
            if (movementProgress == 1)
                return;

            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Linear progress over 0.25 s; e.g. moving from X 0 to 100, 100 ms of elapsed time
            // gives progress 0.4 and X 40, truncated to an integer.
            movementProgress = (float)Math.Min((movementProgress + elapsed / (float)movementTime.TotalMilliseconds), 1.0f);
            if (movementProgress == 1)
                position = targetPosition;

            position.X = oldPosition.X + (int)((targetPosition.X - oldPosition.X) * Math.Pow(movementProgress, 1));
            position.Y = oldPosition.Y + (int)((targetPosition.Y - oldPosition.Y) * Math.Pow(movementProgress, 1));
        }

        SpriteBatch spriteBatch;
        public void UpdateTransition(GameTime gameTime)
        {
            visibilityTransition.Update(gameTime);
        }


        private void UpdateSelector(GameTime gameTime)
        {
            if (rotationProgress == 1)
                return;

            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Same linear scheme over 0.2 s; once progress reaches 1 the angle is snapped exactly
            // to the target, and later calls return at once.
            rotationProgress = (float)Math.Min((rotationProgress + elapsed / (float)rotationTime.TotalMilliseconds), 1.0f);

            selectorRotation = oldRotation + (float)((targetRotation - oldRotation) * Math.Pow(rotationProgress, 1));

            if (rotationProgress == 1) { selectorRotation = targetRotation; }
        }

        public int prevIndex;

        public bool DisabledInput;

        private void UpdateInput() // Updates the input of the selector
        {
            if (Active && !DisabledInput)
            {
                // Confirming only plays the select sound, and only for an enabled slot; choosing
                // the command is left to callers reading SelectedCommand.
                if (Input.Repeat(Command.A, ownerIndex) && IsItemEnabled(Index))
                {
                    SoundEffect snd1 = Game.Content.Load<SoundEffect>("Resources/Sounds/Select");
                    snd1.Play();
                }

                // Recorded before any change this frame, so callers can compare it with Index to
                // detect a move.
                this.prevIndex = Index;

                // The first stick direction found wins and returns, so the d-pad is ignored that
                // frame; stick direction 3 selects the right icon and 1 the left.
                if (Input.LeftStick4DirTriggerOrRepeat(3, ownerIndex)) { Index = 1; return; }
                else if (Input.LeftStick4DirTriggerOrRepeat(1, ownerIndex)) { Index = 3; return; }
                else if (Input.LeftStick4DirTriggerOrRepeat(2, ownerIndex)) { Index = 2; return; }
                else if (Input.LeftStick4DirTriggerOrRepeat(0, ownerIndex)) { Index = 0; return; }

                // All four d-pad checks run, so when several are held the last matching one wins,
                // with up taking precedence.
                if (Input.Repeat(Command.DRight, ownerIndex)) Index = 1;
                if (Input.Repeat(Command.DLeft, ownerIndex)) Index = 3;
                if (Input.Repeat(Command.DDown, ownerIndex)) Index = 2;
                if (Input.Repeat(Command.DUp, ownerIndex)) Index = 0;
            }
        }

        bool click;
        bool leftSideClick = false;
        bool rightSideClick = false;

        private void UpdateMouse() // Updates the mouse input
        {
            // Cleared every frame, so SelectionClick and Click report only a click made during the
            // current Update.
            leftSideClick = false;
            rightSideClick = false;
            this.click = false;
            if (Active && !DisabledInput)
            {
                // The bumper hit boxes are squares sized by each texture's height, the left at the
                // widget's corner and the right 180 pixels across; DrawSideIndicators builds the
                // same rectangles.
                Rectangle rectLeftB = new Rectangle(position.X, position.Y, pageLeft.Height, pageLeft.Height);
                Rectangle rectRightB = new Rectangle(position.X + 180, position.Y, pageRight.Height, pageRight.Height);

                if (Input.MouseLeftClick())
                {
                    this.leftSideClick = pageLeft != null && Utils.IsInside(rectLeftB, Input.MousePosition());
                    this.rightSideClick = pageRight != null && Utils.IsInside(rectRightB, Input.MousePosition());
                }

                // Hovering over an icon selects it through Index, and a click only counts when it
                // lands on an icon.
                for (int i = 0; i < 4; i++)
                {
                    Rectangle rect2 = new Rectangle((int)(position.X + iconPositions[i].X), (int)(position.Y + iconPositions[i].Y), 40, 40);
                    if (Utils.IsInside(rect2, Input.MousePosition()))
                    {
                        Index = i;
                        
                        if (Input.MouseLeftClick())
                        {
                            this.click = true;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Lets a mouse click on a bumper stand in for the matching shoulder button: LB for the
        /// left bumper, RB for the right; any other command returns false.
        /// </summary>
        public bool Click(Command command)
        {
            if ((command == Command.LB && leftSideClick) || (command == Command.RB && rightSideClick))
                return true;

            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            if (visibilityTransition.Value == 1.0f)
                return;

            DrawBackground(spriteBatch);
            DrawIcons(spriteBatch);
            DrawSelector(spriteBatch);
            DrawSideIndicators(spriteBatch);
        }

        private void DrawBackground(SpriteBatch spriteBatch) // Draws the background
        {
            Color color = Color.White;
            // Alpha scales with visibility, e.g. a transition value of 0.5 gives (1 - 0.5) * 255 =
            // 127.5, truncated to 127.
            color.A = (byte)((1.0f - visibilityTransition.Value) * backOpacity);
            spriteBatch.Draw(background, new Vector2(position.X, position.Y), background.Bounds, color, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, z);
        }

        private void DrawSelector(SpriteBatch spriteBatch) // Draws the selector
        {
            Color color = Color.White;
            color.A = (byte)((1.0f - visibilityTransition.Value) * backOpacity);

            // Drawn at the wheel centre, 110 pixels in, and rotated about the texture point (44,
            // 76.5), so the angle from UpdateSelector swings it between icons.
            spriteBatch.Draw(selector, new Vector2(position.X + 110, position.Y + 110), selector.Bounds, color, selectorRotation, new Vector2(44, 76.5f), new Vector2(1, 1), SpriteEffects.None, z + 3e-6f);

            // The command label is stretched into a fixed 90 by 100 rectangle regardless of its
            // texture size.
            spriteBatch.Draw(commandText[Index +(secondaryCommands ? 4 : 0)], new Rectangle(position.X + 65, position.Y + 90, 90, 100), null, color, 0, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
        }

        private void DrawIcons(SpriteBatch spriteBatch) // Draws the command icons
        {
            Color color = Color.White;
            color.A = (byte)((1.0f - visibilityTransition.Value) * backOpacity);

            for (int i = 0; i < 4; i++)
            {
                // The selected slot uses the highlighted background drawn 18 pixels up and left of
                // the normal spot; other slots draw at their plain position.
                Texture2D currTexture = (this.Index == i ? selectedCommandIconBGs[i + (secondaryCommands==true ? 4 : 0)] : commandIconBGs[i + (secondaryCommands == true ? 4 : 0)]);
                Vector2 relOffset = (this.Index == i ? new Vector2(-18, -18) : new Vector2(0, 0));

                spriteBatch.Draw(currTexture, new Vector2(position.X, position.Y) + iconPositions[i] + relOffset, currTexture.Bounds, color, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, z + 0.000001f);

                currTexture = (this.Index == i ? selectedCommandIcons[i + (secondaryCommands == true ? 4 : 0)] : commandIcons[i + (secondaryCommands == true ? 4 : 0)]);
                relOffset = (this.Index != i ? new Vector2(-18, -18) : new Vector2(0, 0));

                // The symbol offset is fixed at -18 for every slot, overriding the value chosen
                // just above.
                relOffset = new Vector2(-18, -18);

                spriteBatch.Draw(currTexture, new Vector2(position.X, position.Y) + iconPositions[i] + relOffset, currTexture.Bounds, color, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, z + 0.000002f);
            }
        }

        private void DrawSideIndicators(SpriteBatch spriteBatch) // Draws the buttons for switching page
        {
            Rectangle rectLeftB = new Rectangle(position.X, position.Y, pageLeft.Height, pageLeft.Height);
            Rectangle rectRightB = new Rectangle(position.X + 180, position.Y, pageRight.Height, pageRight.Height);

            Color color = Color.White;
            color.A = (byte)((1.0f - visibilityTransition.Value) * backOpacity);

            // Bumpers are tinted red while the mouse is over them, whether or not the selector is
            // active.
            Color selectedColor = new Color(0xFF, 0x00, 0x00);
            selectedColor.A = (byte)((1.0f - visibilityTransition.Value) * backOpacity);


            if (Utils.IsInside(rectLeftB, Input.MousePosition()))
            {
                spriteBatch.Draw(pageLeft, rectLeftB, pageLeft.Bounds, selectedColor, 0, Vector2.Zero, SpriteEffects.None, z + 0.000003f);
            }
            else
            {
                spriteBatch.Draw(pageLeft, rectLeftB, pageLeft.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, z + 0.000003f);
            }

            if (Utils.IsInside(rectRightB, Input.MousePosition()))
            {
                spriteBatch.Draw(pageRight, rectRightB, pageRight.Bounds, selectedColor, 0, Vector2.Zero, SpriteEffects.None, z + 0.000003f);
            }
            else
            {
                spriteBatch.Draw(pageRight, rectRightB, pageRight.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, z + 0.000003f);
            }
        }

        /// <summary>
        /// Takes a page-local slot and shifts it by four on the second page before checking
        /// disabledItems.
        /// </summary>
        public bool IsItemEnabled(int i)
        {
            if (disabledItems[i + (secondaryCommands==true ? 4 : 0)])
                return false;

            return true;
        }


        public void Hide()
        {
            // Unlike the Visible setter, this writes the value directly and slides toward
            // hidePosition rather than jumping.
            visibilityTransition.Value = 1;
            if (autoPositioning) { TargetPosition = hidePosition; }
        }

        public void Show()
        {
            visibilityTransition.Value = 0;
            if (autoPositioning) { TargetPosition = visiblePosition; }
        }
    }
}

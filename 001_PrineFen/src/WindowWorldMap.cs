using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// The campaign's world map: every location that is not hidden at its coordinates, with its
    /// stage icon and state marker, and the links between them. While moving, the directions (or
    /// the mouse) move a pointer over the map, and ClosestLocation is the location nearest to it.
    /// The contents hold the map; the pointer is drawn over them each frame.
    /// </summary>
    class WindowWorldMap : Window
    {
        /// <summary>
        /// Pointer speed in pixels per second while a direction is held.
        /// </summary>
        private const float POINTER_SPEED = 240f;
        private const int ICON_SIZE = 32;
        private const int POINT_SIZE = 12;

        private SceneCampaign scene;
        private Campaign campaign;
        private Texture2D[] locationPointPictures;
        private Texture2D[] stageIcons;
        /// <summary>
        /// In contents coordinates, the same as the locations' coordinates.
        /// </summary>
        private Vector2 pointer;
        private bool mouseLeftClick;
        private Point lastMouse;

        /// <summary>
        /// While false the pointer stays where it was locked.
        /// </summary>
        public bool moving;

        /// <summary>
        /// True for the update in which the mouse clicked on the map while moving.
        /// </summary>
        public bool MouseLeftClick { get { return mouseLeftClick; } }

        public Location ClosestLocation
        {
            get
            {
                Location closest = null;
                float best = float.MaxValue;
                foreach (Location location in campaign.locations)
                {
                    if (location.state == LocationState.Hidden)
                        continue;
                    float distance = Vector2.DistanceSquared(pointer, location.data.coordinates.ToVector2());
                    if (distance < best)
                    {
                        best = distance;
                        closest = location;
                    }
                }
                return closest;
            }
        }

        public WindowWorldMap(Game game, int x, int y, SceneCampaign scene, Campaign campaign)
            : base(game, x, y, 880, 516)
        {
            title = "WORLD MAP";
            this.scene = scene;
            this.campaign = campaign;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // The same pictures as WindowLocationPreview, indexed by the location state and type.
            locationPointPictures = new Texture2D[3];
            locationPointPictures[0] = Game.Content.Load<Texture2D>("Resources/Pictures/stage grey");
            locationPointPictures[1] = Game.Content.Load<Texture2D>("Resources/Pictures/stage red");
            locationPointPictures[2] = Game.Content.Load<Texture2D>("Resources/Pictures/stage white");
            stageIcons = new Texture2D[Utils.numLocationTypes];
            for (int i = 0; i < Utils.numLocationTypes; i++)
                stageIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/Stages/" + Utils.GetNames(typeof(LocationType))[i]);
        }

        /// <summary>
        /// Puts the pointer on the scene's current location.
        /// </summary>
        public void LockCurrentLocation()
        {
            if (scene.CurrentLocation != null)
                pointer = scene.CurrentLocation.data.coordinates.ToVector2();
        }

        /// <summary>
        /// Puts the pointer on the location the party is moving to.
        /// </summary>
        public void LockTargetLocation()
        {
            if (scene.TargetLocation != null)
                pointer = scene.TargetLocation.data.coordinates.ToVector2();
        }

        /// <summary>
        /// The map is drawn anew each time it is shown: a battle or a move changes the locations' states.
        /// </summary>
        public override void Show()
        {
            Refresh();
            base.Show();
        }

        public override void Update(GameTime gameTime)
        {
            mouseLeftClick = false;
            if (moving)
            {
                float step = POINTER_SPEED * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Input.Pressed(Command.Up)) pointer.Y -= step;
                if (Input.Pressed(Command.Down)) pointer.Y += step;
                if (Input.Pressed(Command.Left)) pointer.X -= step;
                if (Input.Pressed(Command.Right)) pointer.X += step;

                Rectangle mapRect = new Rectangle(position.X + TILE, position.Y + TILE, innerWidth, innerHeight);
                Point mouse = Input.MousePosition();
                // Only a moving mouse takes the pointer, so a resting one leaves it to the keys.
                if (Utils.IsInside(mapRect, mouse))
                {
                    if (mouse != lastMouse)
                        pointer = new Vector2(mouse.X - mapRect.X, mouse.Y - mapRect.Y);
                    mouseLeftClick = Input.MouseLeftClick();
                }
                lastMouse = mouse;
                pointer.X = MathHelper.Clamp(pointer.X, 0, innerWidth);
                pointer.Y = MathHelper.Clamp(pointer.Y, 0, innerHeight);
            }
            base.Update(gameTime);
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            foreach (int[] link in campaign.links)
            {
                Location a = campaign.GetLocationById(link[0]);
                Location b = campaign.GetLocationById(link[1]);
                if (a.state == LocationState.Hidden || b.state == LocationState.Hidden)
                    continue;
                Vector2 from = a.data.coordinates.ToVector2();
                Vector2 to = b.data.coordinates.ToVector2();
                Vector2 d = to - from;
                // A 1x1 pixel stretched to the link's length and turned along it.
                spriteBatch.Draw(pixel, from, new Rectangle(0, 0, 1, 1), systemColor, (float)Math.Atan2(d.Y, d.X), new Vector2(0, 0.5f), new Vector2(d.Length(), 3), SpriteEffects.None, 0.05f);
            }
            foreach (Location location in campaign.locations)
            {
                if (location.state == LocationState.Hidden)
                    continue;
                Point c = location.data.coordinates;
                Texture2D icon = stageIcons[(int)location.data.locationType];
                spriteBatch.Draw(icon, new Rectangle(c.X - ICON_SIZE / 2, c.Y - ICON_SIZE, ICON_SIZE, ICON_SIZE), icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                Texture2D point = locationPointPictures[(int)location.state];
                spriteBatch.Draw(point, new Rectangle(c.X - POINT_SIZE / 2, c.Y - POINT_SIZE / 2, POINT_SIZE, POINT_SIZE), point.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            if (visibilityTransition.Value == 1f)
                return;
            // The pointer blinks with the oscillator, over the contents.
            Color color = Color.White;
            color.A = (byte)((1f - visibilityTransition.Value) * indicatorsOpacity * (0.75 + 0.25 * oscillator));
            Rectangle rect = new Rectangle(position.X + TILE + (int)pointer.X - 8, position.Y + TILE + (int)pointer.Y - 8, 16, 16);
            spriteBatch.Draw(windowskin, rect, new Rectangle(5 * tsize, tsize * 5, tsize, tsize), color, 0f, Vector2.Zero, SpriteEffects.None, z + 3e-6f);
        }
    }
}

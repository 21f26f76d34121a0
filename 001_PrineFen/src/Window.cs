/*
 * Draws a skinned, animated window frame around a cached contents image, and turns mouse clicks on
 * its tabs into commands. Each Update advances a pulsing oscillator, the fade and slide
 * transitions and the contents scroll, tests the tab rectangles, and then, only when a refresh was
 * requested, re-renders the contents into an offscreen target through the abstract DrawOnContents.
 * Draw paints background, borders, title, scroll arrows, tabs and the cached contents into a batch
 * the caller has begun, all at layer depths just above the window's z. A caller picks tabs with
 * the LoadSideButtons methods or LoadMidButton and then polls Click after Update.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// Derived windows supply DrawOnContents and call Refresh whenever what it draws changes; every
	/// screen rectangle here is derived from position, width and height, so moving the window needs
	/// no redraw of the contents.
	/// </summary>
	public abstract class Window : DrawableGameComponent
	{
		/// <summary>
		/// Maps an integer depth to the float layer depth z = value / 1,000,000, so Z = 10000 gives
		/// z = 0.01. Only the upper end is clamped: 999990 gives z = 0.99999, which leaves room for
		/// the largest offset used below (z + 7e-6) to stay under 1. Each window uses depths z to z
		/// + 7e-6, so under a depth-sorted batch windows whose Z differs by 10 or more (1e-5) never
		/// interleave.
		/// </summary>
		public int Z
		{
			set {
				z = Math.Min(value, 999990) / 1000000f;
			}
			get {
				return (int)(1000000 * z);
			}
		}
		public const int hBorderSize = 24;
		public const int vBorderSize = 24;
		/// <summary>
		/// Two border tiles together: the full width and height are the inner size plus 48, and 48
		/// is also the cell size used to cut arrows out of the windowskin texture.
		/// </summary>
		protected const int tsize = 48;
		protected SpriteBatch spriteBatch;

		/// <summary>
		/// The position actually drawn and hit-tested this frame; during a slide it is recomputed
		/// every Update from oldPosition and targetPosition.
		/// </summary>
		protected Point position;
		Point oldPosition; 
		Point targetPosition; 
		
		/// <summary>
		/// Value 0 means fully shown and 1 fully hidden: every alpha below is scaled by (1 -
		/// Value), and Draw skips everything at exactly 1.
		/// </summary>
		protected Transition visibilityTransition = new Transition(1.0F);
		/// <summary>
		/// Its Value is the fraction of the slide from oldPosition to targetPosition that
		/// UpdatePosition applies.
		/// </summary>
		protected Transition movementTransition = new Transition(1.0F);
		
		/// <summary>
		/// When true, Show and Hide slide the window to showPosition or hidePosition, and the
		/// Visible setter jumps there without a slide.
		/// </summary>
		public bool autoPositioning;
		public Point showPosition;
		public Point hidePosition;
		/// <summary>
		/// Set only through Z; the base depth that every draw call in this class offsets from.
		/// </summary>
		protected float z;
		protected int width;
		protected int height;
		protected int innerWidth;
		protected int innerHeight;
		protected SpriteFont font;
		protected SpriteFont largeFont;
		protected SpriteFont numbersFont;
		protected SpriteFont systemFont;
		protected SpriteFont systemFontLarge;
		protected SpriteFont symbolsFont;
		protected SpriteFont titleFont;
		protected StringBuilder sb;
		protected Texture2D windowskin;
		protected Texture2D skinCornerUpperLeft;
		protected Texture2D skinCornerUpperRight;
		protected Texture2D skinCornerLowerLeft;
		protected Texture2D skinCornerLowerRight;
		protected Texture2D skinLinkLeftH;
		protected Texture2D skinLinkUpperV;
		protected Texture2D skinLinkRightH;
		protected Texture2D skinLinkLowerV;
		protected Texture2D skinBackground;
		protected Texture2D skinBorderH;
		protected Texture2D skinBorderV;
		protected Texture2D skinTitle;
		/// <summary>
		/// The icon sets up to stateDmgIcons are loaded only for the concrete window types tested
		/// in LoadContent and stay null in every other window.
		/// </summary>
		protected Texture2D[] equipHealthIcons;
		protected Texture2D[] stateDefIcons;
		protected Texture2D[] allianceFlags;
		protected List<List<Texture2D>> equipDmgIcons;
		protected List<List<Texture2D>> stateDmgIcons;
		protected List<Texture2D> weaponCategoryIcons;
		protected Texture2D remote;
		protected Texture2D AI;
		protected Texture2D[] local;
		protected Texture2D skinBrownPanel;
		protected Texture2D skinBluePanel;
		protected Texture2D skinTransparentBrownPanel;
		protected Texture2D skinTransparentBluePanel;
		protected Texture2D pageLeft;
		protected Texture2D pageRight;
		protected Texture2D midButton;
		readonly public static Color textColor = Color.White;
		readonly public static Color textBorderColor = Color.Black;
		protected readonly Color systemColor = new Color(240, 220, 200);
		protected readonly Color systemBorderColor = Color.Black;
		protected readonly Color selectedTextColor = Color.Gold;
		protected readonly Color selectedNotActiveTextColor = Color.DarkGoldenrod;
		protected readonly Color disabledColor = new Color(128, 128, 128, 255);
		protected readonly Color disabledColor192 = new Color(128, 128, 128, 192);
		protected readonly Color disabledColor128 = new Color(96, 96, 96, 128);
		protected readonly Color disabledColor64 = new Color(64, 64, 64, 64);
		protected readonly Color disabledGold64 = new Color(255, 215, 0, 64);
		/// <summary>
		/// Rewritten on every UpdateMouse, so Click reports only a press seen in the latest Update.
		/// </summary>
		bool leftSideClick;
		bool rightSideClick;
		bool midButtonClick;
		/// <summary>
		/// The command each tab answers to, paired with the click flags in Click.
		/// </summary>
		Command leftCommand;
		Command rightCommand;
		Command midButtonCommand;
		/// <summary>
		/// One border tile; the contents are drawn this far inside the window origin.
		/// </summary>
		protected static int TILE = 24;
		/// <summary>
		/// The contents' inset from the window origin on screen: one TILE of border.
		/// </summary>
		protected const int SIDE_MARGIN = 24;
		/// <summary>
		/// Layer depths inside the contents: cursors under icons, icons under text.
		/// </summary>
		public const float CURSOR_LAYER = 0.05f;
		public const float ICON_LAYER = 0.08f;
		public const float TEXT_LAYER = 0.1f;
		/// <summary>
		/// Inner height shared by the tall shop lists.
		/// </summary>
		protected static int StandarWindowHeight = 408;
		/// <summary>
		/// Bordered draws four dark copies around the text, Shadowed one copy offset down-right;
		/// see DrawText.
		/// </summary>
		protected TextEffect textEffect = TextEffect.Bordered;
		
		/// <summary>
		/// Full opacity is 255; each value is multiplied by (1 - visibilityTransition.Value) when
		/// drawn.
		/// </summary>
		public byte skinOpacity = 255;
		public byte backOpacity = 255;
		public byte indicatorsOpacity = 255;
		protected byte contentsOpacity = 255;
		
		/// <summary>
		/// Offscreen image of innerWidth by innerHeight that DrawOnContents paints into; Draw only
		/// copies it, so it costs nothing to redraw each frame.
		/// </summary>
		protected RenderTarget2D contents;
		/// <summary>
		/// Top-left of the part of contents that is shown; UpdateContentsMovement eases it from
		/// oldContentsOffset to newContentsOffset.
		/// </summary>
		protected Point contentsOffset;
		protected Point oldContentsOffset;
		protected Point newContentsOffset;
		public TimeSpan contentsMovementTime;
		protected float contentsMovementProgress = 0;
		/// <summary>
		/// sin of game time, in -1..1; drives the arrow flicker and the tab pulse.
		/// </summary>
		protected double oscillator;
		protected Texture2D pixel;
		/// <summary>
		/// Starts true so the first Update renders the contents once.
		/// </summary>
		protected bool refreshContentsFlag = true;
		/// <summary>
		/// An empty title draws no title bar.
		/// </summary>
		public string title = "";

		public int playerIndex = -1;
		
        public Window(Game game, int x, int y, int inner_width, int inner_height) : base(game)
        {
			// The 48 pixels add one 24-pixel border on each side; for example inner 400 by 200
			// gives 448 by 248.
			width = inner_width + tsize;
			height = inner_height + tsize;
			innerWidth = inner_width;
			innerHeight = inner_height;
			// Goes through the Position setter so oldPosition and targetPosition equal the start
			// point and no slide runs.
			Position = new Point(x, y);
			showPosition = Position;
			hidePosition = Position;
			contentsMovementTime = TimeSpan.FromSeconds(0.125);
			// The static graphics device must already exist when any window is constructed.
			contents = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, innerWidth, innerHeight);
			spriteBatch = new SpriteBatch(Hartacon.graphicsDeviceManager.GraphicsDevice);
			sb = new StringBuilder();
			// Gives z = 0.01.
			Z = 10000;
			// Visible = false runs first, then Show sets the visibility Value to 0. Show is
			// virtual, so an override runs here before the derived constructor body;
			// autoPositioning is still false at this point, so no slide starts.
			Visible = false;
			Show();
        }

		/// <summary>
		/// Called between Begin and End of a FrontToBack, AlphaBlend batch whose target is
		/// contents, so coordinates start at the inner area's top-left and larger layer depths land
		/// on top (CURSOR_LAYER, then ICON_LAYER, then TEXT_LAYER).
		/// </summary>
		protected abstract void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime);

		protected override void LoadContent()
		{
			base.LoadContent();
			windowskin = Game.Content.Load<Texture2D>("Resources/HUD/Windows/windowskin");
			pixel = Game.Content.Load<Texture2D>("Resources/Pictures/pixel");
			font = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFont");
			// A character missing from a font is drawn as a space; without a DefaultCharacter,
			// SpriteFont throws on such text.
			font.DefaultCharacter = ' ';
			largeFont = Game.Content.Load<SpriteFont>("Resources/Fonts/MinimImageFontLarge");
			largeFont.DefaultCharacter = ' ';
			numbersFont = Game.Content.Load<SpriteFont>("Resources/Fonts/MinimImageFont");
			numbersFont.DefaultCharacter = ' ';
			titleFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
			titleFont.DefaultCharacter = ' ';
			systemFont = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFont");
			systemFont.DefaultCharacter = ' ';
			systemFontLarge = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFontLarge");
			systemFontLarge.DefaultCharacter = ' ';
			symbolsFont = Game.Content.Load<SpriteFont>("Resources/Fonts/SymbolsFont");
			symbolsFont.DefaultCharacter = ' ';
			
			skinCornerUpperLeft = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_upper_left");
			skinCornerUpperRight = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_upper_right");
			skinCornerLowerLeft = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_lower_left");
			skinCornerLowerRight = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_lower_right");
			skinLinkLeftH = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_link_left_horizontal");
			skinLinkUpperV = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_link_upper_vertical");
			skinLinkRightH = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_link_right_horizontal");
			skinLinkLowerV = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_link_lower_vertical");
			skinBackground = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_half_bg_vertical_light");
			skinBorderH = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_horizontal_border");
			skinBorderV = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_vertical_border");
			skinTitle = Game.Content.Load<Texture2D>("Resources/HUD/Windows/titlebar");
			
			skinBluePanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0012_2_3_panel_blue_1");
			skinBrownPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0013_2_3_panel_brown");

			skinTransparentBluePanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0012_2_3_panel_blue_2");
			skinTransparentBrownPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0013_2_3_panel_brown_1");

			// Picks icon sets by concrete type, so a new window type that needs one of these
			// arrays must be added to the matching test.
			if (this is WindowCharacterStatusBattle || this is WindowCharacterStatusBattleView)
			{
				equipHealthIcons = new Texture2D[5];
				for (int i = 0; i < equipHealthIcons.Length; i++)
					equipHealthIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/EquipHealth/" + i);
			}

			if (this is WindowCharacterStatus || this is WindowEquipmentInfo || this is WindowRecruitInfo)
			{
				stateDefIcons = new Texture2D[5];
				for (int i = 0; i < stateDefIcons.Length; i++)
					stateDefIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateDefense/sd" + i);
			}
		
			if (this is WindowDamage || this is WindowEquipmentInfo || this is WindowSkillInfo)
			{
				// Five lists holding 1, 1, 2, 3 and 4 textures; list i is read by index, so its
				// length fixes the valid second index.
				equipDmgIcons = new List<List<Texture2D>>();
				equipDmgIcons.Add(new List<Texture2D>());
				equipDmgIcons.Add(new List<Texture2D>());
				equipDmgIcons.Add(new List<Texture2D>());
				equipDmgIcons.Add(new List<Texture2D>());
				equipDmgIcons.Add(new List<Texture2D>());
				equipDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/0"));
				equipDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/1-0"));
				equipDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/2-0"));
				equipDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/2-1"));
				equipDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/3-0"));
				equipDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/3-1"));
				equipDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/3-2"));
				equipDmgIcons[4].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/4-0"));
				equipDmgIcons[4].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/4-1"));
				equipDmgIcons[4].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/4-2"));
				equipDmgIcons[4].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/4-3"));
			}
			
			if (this is WindowDamage || this is WindowSkillInfo)
			{
				// Four lists holding 4, 3, 2 and 1 textures.
				stateDmgIcons = new List<List<Texture2D>>();
				stateDmgIcons.Add(new List<Texture2D>());
				stateDmgIcons.Add(new List<Texture2D>());
				stateDmgIcons.Add(new List<Texture2D>());
				stateDmgIcons.Add(new List<Texture2D>());
				stateDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/0-1"));
				stateDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/0-2"));
				stateDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/0-3"));
				stateDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/0-4"));
				stateDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/1-2"));
				stateDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/1-3"));
				stateDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/1-4"));
				stateDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/2-3"));
				stateDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/2-4"));
				stateDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/3-4"));
			}

			allianceFlags = new Texture2D[4];
			allianceFlags[0] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1-smallest");
			allianceFlags[1] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2-smallest");
			allianceFlags[2] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3-smallest");
			allianceFlags[3] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4-smallest");

			weaponCategoryIcons = new List<Texture2D>();
			// Icons are indexed by their place in this list, not by the enum value; each asset
			// name is the enum member's name.
			foreach (WeaponCategory weaponCategory in new List<WeaponCategory>() { WeaponCategory.weapon_sword, WeaponCategory.weapon_polearm, WeaponCategory.weapon_bow, WeaponCategory.weapon_gun, WeaponCategory.weapon_knuckles, WeaponCategory.weapon_lance, WeaponCategory.weapon_axe, WeaponCategory.weapon_katana })
				weaponCategoryIcons.Add(Game.Content.Load<Texture2D>("Resources/Icons/Weapons/" + weaponCategory.ToString()));

			local = new Texture2D[4];
			local[0] = Game.Content.Load<Texture2D>("Resources/Pictures/local-1");
			local[1] = Game.Content.Load<Texture2D>("Resources/Pictures/local-2");
			local[2] = Game.Content.Load<Texture2D>("Resources/Pictures/local-3");
			local[3] = Game.Content.Load<Texture2D>("Resources/Pictures/local-4");
			remote = Game.Content.Load<Texture2D>("Resources/Pictures/remote");
			AI = Game.Content.Load<Texture2D>("Resources/Pictures/AI");
		}
		/// <summary>
		/// The three LoadSideButtons variants each set both tab textures and the commands Click
		/// matches them to; the last one called wins. Until one runs, the tabs are neither drawn
		/// nor clickable.
		/// </summary>
		public void LoadSideButtons()
		{
			pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/DLeft");
			pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/DRight");
			leftCommand = Command.Left;
			rightCommand = Command.Right;
		}
		public void LoadSideButtonsBumpers()
		{
			pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
			pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
			leftCommand = Command.LB;
			rightCommand = Command.RB;
		}
		public void LoadSideButtonsTriggers()
		{
			pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Trigger_left");
			pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Trigger_right");
			leftCommand = Command.LT;
			rightCommand = Command.RT;
		}
		/// <summary>
		/// The caller supplies the texture; passing null turns the bottom tab off again.
		/// </summary>
		public void LoadMidButton(Command command, Texture2D button)
		{
			midButton = button;
			midButtonCommand = command;
		}

		/// <summary>
		/// Declared virtual rather than override, so it hides the component's own Update: a call
		/// through a GameComponent reference does not reach it, and the owner has to call it on a
		/// Window reference.
		/// </summary>
		public virtual void Update(GameTime gameTime)
		{
			// Period is 2π × 120 ≈ 754 ms, so the sign flips about every 377 ms.
			oscillator = Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 120d);
			UpdateTransition(gameTime);
			UpdatePosition(gameTime);
			UpdateContentsMovement(gameTime);
			// Runs after UpdatePosition so the hit rectangles use this frame's position.
			UpdateMouse();
			// Runs last so DrawOnContents sees the state updated this frame.
			CheckRefreshContents(gameTime);
		}
		
		private void UpdateTransition(GameTime gameTime)
		{
			visibilityTransition.Update(gameTime);
		}
		
		private void UpdatePosition(GameTime gameTime)
		{
			movementTransition.Update(gameTime);

			// Linear interpolation (the power of 1 leaves Value unchanged): from X 100 to 300 at
			// Value 0.5 gives 100 + 200 × 0.5 = 200. Once Position sets old and target to the same
			// point, the result is that point whatever Value is.
			position.X = oldPosition.X + (int)((targetPosition.X - oldPosition.X) * Math.Pow(movementTransition.Value, 1));
			position.Y = oldPosition.Y + (int)((targetPosition.Y - oldPosition.Y) * Math.Pow(movementTransition.Value, 1));
		}
		
		private void UpdateContentsMovement(GameTime gameTime)
		{
			// Once done, the offset snaps to the exact target, removing any truncation left from
			// the eased steps.
			if (contentsMovementProgress == 1f)
			{
				contentsOffset = newContentsOffset;
				return;
			}
			float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			// With the default 125 ms, a 16.7 ms frame adds about 0.133 of progress, so a scroll
			// takes about eight frames.
			contentsMovementProgress = Math.Min(contentsMovementProgress + elapsed / (float)contentsMovementTime.TotalMilliseconds, 1f);
			// Squared progress eases in: at progress 0.5 the offset has covered 25% of the
			// distance.
			contentsOffset.X = oldContentsOffset.X + (int)((newContentsOffset.X - oldContentsOffset.X) * Math.Pow(contentsMovementProgress, 2));
			contentsOffset.Y = oldContentsOffset.Y + (int)((newContentsOffset.Y - oldContentsOffset.Y) * Math.Pow(contentsMovementProgress, 2));
		}
		
		protected virtual void UpdateMouse()
		{
			// These rectangles must match DrawButtons exactly. For position (100, 50) and
			// innerWidth 400: width 448, centre 324, title (204, 44, 240, 28), left tab (168, 38),
			// right tab (444, 38), bottom tab x 312.
			int titleCenterX = position.X + width / 2;
			int titleX = titleCenterX - Math.Min(120, innerWidth / 2);
			Rectangle titleRect = new Rectangle(titleX, position.Y - 6, Math.Min(240, innerWidth), 28);
			Rectangle leftTabRect = new Rectangle(titleRect.X - 36, titleRect.Y - 6, 36, 36);
			Rectangle rightTabRect = new Rectangle(titleRect.X + titleRect.Width, titleRect.Y - 6, 36, 36);
			Rectangle bottomTabRect = new Rectangle(titleCenterX - TILE / 2, position.Y + height - TILE, TILE, TILE);

			// Reset first, so a press outside the tabs, or no press, leaves every flag false.
			leftSideClick = false;
			rightSideClick = false;
			midButtonClick = false;

			if (Input.MouseLeftClick())
			{
				// A tab without a texture never registers a click.
				leftSideClick = pageLeft != null && Utils.IsInside(leftTabRect, Input.MousePosition());
				rightSideClick = pageRight != null && Utils.IsInside(rightTabRect, Input.MousePosition());
				midButtonClick = midButton != null && Utils.IsInside(bottomTabRect, Input.MousePosition());
			}
		}
		
		protected virtual void CheckRefreshContents(GameTime gameTime)
		{
			// Runs during Update, not Draw, so render-target switching never happens inside the
			// caller's open batch.
			if (refreshContentsFlag)
			{
				Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(contents);
				// Transparent clear, so parts DrawOnContents leaves empty show the window
				// background through.
				Hartacon.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
				spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
				DrawOnContents(spriteBatch, gameTime);
				spriteBatch.End();
				// Restores the back buffer; anything drawn afterwards would otherwise land in
				// contents.
				Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
				refreshContentsFlag = false;
			}
		}

		/// <summary>
		/// Refresh and ReDraw both only raise the flag; the contents are re-rendered on the next
		/// Update.
		/// </summary>
		public virtual void Refresh()
		{
			refreshContentsFlag = true;
		}
		
		public virtual void ReDraw()
		{
			refreshContentsFlag = true;
		}
		/// <summary>
		/// The caller must have begun spriteBatch; stacking follows the depth arguments when that
		/// batch sorts by depth, otherwise the call order here.
		/// </summary>
		public virtual void Draw(SpriteBatch spriteBatch)
		{
			// Fully hidden windows draw nothing; a partly faded window still draws, at reduced
			// alpha.
			if (visibilityTransition.Value == 1f)
				return;
			DrawBackground(spriteBatch);
			DrawBorders(spriteBatch);
			DrawTitle(spriteBatch);
			DrawMoreIndicators(spriteBatch);
			DrawButtons(spriteBatch);
			DrawContents(spriteBatch);
		}
		
		protected void DrawBackground(SpriteBatch spriteBatch)
		{
			Color color = Color.White;
			// Example: Value 0.25 and backOpacity 255 give (byte)191.25 = 191.
			color.A = (byte)((1f - visibilityTransition.Value) * backOpacity);
			// The background sits 12 pixels inside each edge, under the borders' inner halves.
			spriteBatch.Draw(skinBackground, new Rectangle((int)(position.X + 12f), (int)(position.Y + 12d), (int)(width - 24d), (int)(height - 24d)), new Rectangle(0, 0, skinBackground.Width, skinBackground.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z);
		}

		protected void DrawBorders(SpriteBatch spriteBatch)
		{
			// Each straight edge is the full size minus 96 (a corner and a link piece at both
			// ends), split into nh pieces of wh pixels, with the remainder rh added to the last
			// piece. Say width 448 and a 100-pixel-wide border texture: ih 352, nh 4, wh 88, rh 0;
			// for ih 350, three pieces of 87 and a last one of 89. The layout assumes width and
			// height of at least 96.
			int ih = width - TILE * 4;
			int nh = 1 + ih / skinBorderH.Width;
			int wh = ih / nh;
			int rh = ih - nh * wh;

			int iv = height - TILE * 4;
			int nv = 1 + iv / skinBorderV.Height;
			int wv = iv / nv;
			int rv = iv - nv * wv;
			
			Color color = Color.White;
			color.A = (byte)((1f - visibilityTransition.Value) * skinOpacity);
			
			// Depths order the overlapping pieces: straight edges at z + 1e-6, then lower-right,
			// lower-left, upper-right and upper-left groups (1.1e-6 to 1.5e-6), so corners cover
			// edge ends.
			spriteBatch.Draw(skinCornerUpperLeft, new Rectangle(position.X, position.Y, TILE, TILE), new Rectangle(0, 0, skinCornerUpperLeft.Width, skinCornerUpperLeft.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.5e-6f);
			spriteBatch.Draw(skinLinkLeftH, new Rectangle(position.X + TILE, position.Y + 2, TILE, TILE), new Rectangle(0, 0, skinLinkLeftH.Width, skinLinkLeftH.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.5e-6f);
			spriteBatch.Draw(skinLinkUpperV, new Rectangle(position.X + 2, position.Y + TILE, TILE, TILE), new Rectangle(0, 0, skinLinkUpperV.Width, skinLinkUpperV.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.5e-6f);

			// Pieces start 48 pixels in and end 48 pixels before the far edge, where the right or
			// lower link piece begins.
			for (int i = 0; i < nh - 1; i++)
				spriteBatch.Draw(skinBorderH, new Rectangle(position.X + tsize + i * wh, position.Y + 2, wh, TILE), new Rectangle(0, 0, skinBorderH.Width, skinBorderH.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1e-6f);
			spriteBatch.Draw(skinBorderH, new Rectangle(position.X + tsize + (nh - 1) * wh, position.Y + 2, wh + rh, TILE), new Rectangle(0, 0, skinBorderH.Width, skinBorderH.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1e-6f);
			for (int i = 0; i < nv - 1; i++)
				spriteBatch.Draw(skinBorderV, new Rectangle(position.X + 2, position.Y + tsize + i * wv, TILE, wv), new Rectangle(0, 0, skinBorderV.Width, skinBorderV.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1e-6f);
			spriteBatch.Draw(skinBorderV, new Rectangle(position.X + 2, position.Y + tsize + (nv - 1) * wv, TILE, wv + rv), new Rectangle(0, 0, skinBorderV.Width, skinBorderV.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1e-6f);

			spriteBatch.Draw(skinCornerLowerLeft, new Rectangle(position.X, position.Y + height - TILE, TILE, TILE), new Rectangle(0, 0, skinCornerLowerLeft.Width, skinCornerLowerLeft.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.2e-6f);
			spriteBatch.Draw(skinLinkLeftH, new Rectangle(position.X + TILE, position.Y + height - TILE - 2, TILE, TILE), new Rectangle(0, 0, skinLinkLeftH.Width, skinLinkLeftH.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.2e-6f);
			spriteBatch.Draw(skinLinkLowerV, new Rectangle(position.X + 2, position.Y + height - TILE * 2, TILE, TILE), new Rectangle(0, 0, skinLinkLowerV.Width, skinLinkLowerV.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.2e-6f);
			for (int i = 0; i < nh - 1; i++)
				spriteBatch.Draw(skinBorderH, new Rectangle(position.X + tsize + i * wh, position.Y + height - TILE - 2, wh, TILE), new Rectangle(0, 0, skinBorderH.Width, skinBorderH.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1e-6f);
			spriteBatch.Draw(skinBorderH, new Rectangle(position.X + tsize + (nh - 1) * wh, position.Y + height - TILE - 2, wh + rh, TILE), new Rectangle(0, 0, skinBorderH.Width, skinBorderH.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1e-6f);

			spriteBatch.Draw(skinCornerUpperRight, new Rectangle(position.X + width - TILE, position.Y, TILE, TILE), new Rectangle(0, 0, skinCornerUpperRight.Width, skinCornerUpperRight.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.3e-6f);
			spriteBatch.Draw(skinLinkRightH, new Rectangle(position.X + width - TILE * 2, position.Y + 2, TILE, TILE), new Rectangle(0, 0, skinLinkRightH.Width, skinLinkRightH.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.3e-6f);
			spriteBatch.Draw(skinLinkUpperV, new Rectangle(position.X + width - TILE - 2, position.Y + TILE, TILE, TILE), new Rectangle(0, 0, skinLinkUpperV.Width, skinLinkUpperV.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.3e-6f);
			for (int i = 0; i < nv - 1; i++)
				spriteBatch.Draw(skinBorderV, new Rectangle(position.X + width - TILE - 2, position.Y + tsize + i * wv, TILE, wv), new Rectangle(0, 0, skinBorderV.Width, skinBorderV.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1e-6f);
			spriteBatch.Draw(skinBorderV, new Rectangle(position.X + width - TILE - 2, position.Y + tsize + (nv - 1) * wv, TILE, wv + rv), new Rectangle(0, 0, skinBorderV.Width, skinBorderV.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1e-6f);

			spriteBatch.Draw(skinCornerLowerRight, new Rectangle(position.X + width - TILE, position.Y + height - TILE, TILE, TILE), new Rectangle(0, 0, skinCornerLowerRight.Width, skinCornerLowerRight.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.1e-6f);
			spriteBatch.Draw(skinLinkRightH, new Rectangle(position.X + width - TILE * 2, position.Y + height - TILE - 2, TILE, TILE), new Rectangle(0, 0, skinLinkRightH.Width, skinLinkRightH.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.1e-6f);
			spriteBatch.Draw(skinLinkLowerV, new Rectangle(position.X + width - TILE - 2, position.Y + height - TILE * 2, TILE, TILE), new Rectangle(0, 0, skinLinkLowerV.Width, skinLinkLowerV.Height), color, 0f, Vector2.Zero, SpriteEffects.None, z + 1.1e-6f);
		}
		
		protected virtual void DrawMoreIndicators(SpriteBatch spriteBatch)
		{
			if (contents == null)
				return;
			// Alternates between two source columns of the windowskin as the oscillator changes
			// sign, making the vertical arrows flicker.
			int iH = oscillator > 0 ? 4 : 5;
			Color color = Color.White;
			color.A = (byte)((1f - visibilityTransition.Value) * indicatorsOpacity);
			// An arrow appears on a side only when the shown area is not at that edge of contents:
			// offset above 0, or contents extending past the shown width or height.
			if (contentsOffset.X > 0)
			{
				Rectangle rect = new Rectangle(position.X, position.Y + height / 2 - 8, 8, 16);
				// Cuts a 48-pixel cell from the windowskin and squeezes it into an 8 by 16 or 16
				// by 8 marker centred on the edge.
				Rectangle srcRect = new Rectangle(5 * tsize, tsize * 4, tsize, tsize);
				spriteBatch.Draw(windowskin, rect, srcRect, color, 0f, Vector2.Zero, SpriteEffects.None, z + 2e-6f);
			}
			if (contents.Width - contentsOffset.X > innerWidth)
			{
				Rectangle rect = new Rectangle(position.X + width - 8, position.Y + height / 2 - 8, 8, 16);
				Rectangle srcRect = new Rectangle(5 * tsize, tsize * 5, tsize, tsize);
				spriteBatch.Draw(windowskin, rect, srcRect, color, 0f, Vector2.Zero, SpriteEffects.None, z + 2e-6f);
			}
			if (contentsOffset.Y > 0)
			{
				Rectangle rect = new Rectangle(position.X + width / 2 - 8, position.Y, 16, 8);
				Rectangle srcRect = new Rectangle(iH * tsize, tsize * 3, tsize, tsize);
				spriteBatch.Draw(windowskin, rect, srcRect, color, 0f, Vector2.Zero, SpriteEffects.None, z + 2e-6f);
			}
			if (contents.Height - contentsOffset.Y > innerHeight)
			{
				Rectangle rect = new Rectangle(position.X + width / 2 - 8, position.Y + height - 8, 16, 8);
				Rectangle srcRect = new Rectangle(iH * tsize, tsize * 5, tsize, tsize);
				spriteBatch.Draw(windowskin, rect, srcRect, color, 0f, Vector2.Zero, SpriteEffects.None, z + 2e-6f);
			}
		}
		
		protected virtual void DrawButtons(SpriteBatch spriteBatch)
		{
			int titleCenterX = position.X + width / 2;
			int titleX = titleCenterX - Math.Min(120, innerWidth / 2);
			Rectangle titleRect = new Rectangle(titleX, position.Y - 6, Math.Min(240, innerWidth), 28);
			Rectangle leftTabRect = new Rectangle(titleRect.X - 36, titleRect.Y - 6, 36, 36);
			Rectangle rightTabRect = new Rectangle(titleRect.X + titleRect.Width, titleRect.Y - 6, 36, 36);
			Rectangle bottomTabRect = new Rectangle(titleCenterX - TILE / 2, position.Y + height - TILE, TILE, TILE);
			Color color = Color.White;
			// Pulses between 50% and 100% of indicatorsOpacity: when fully shown at 255,
			// oscillator -1 gives (byte)127.5 = 127 and +1 gives 255.
			color.A = (byte)((1f - visibilityTransition.Value) * indicatorsOpacity * (0.75 + 0.25 * oscillator));
			Color color2 = Color.DodgerBlue;
			// A hovered tab is drawn in DodgerBlue at steady alpha instead of pulsing.
			color2.A = (byte)((1f - visibilityTransition.Value) * indicatorsOpacity);
			if (pageLeft != null)
			{
				if (Utils.IsInside(leftTabRect, Input.MousePosition()))
					spriteBatch.Draw(pageLeft, leftTabRect, new Rectangle(0, 0, pageLeft.Width, pageLeft.Height), color2, 0f, new Vector2(0, 0), SpriteEffects.None, z + 3e-6f);
				else
					spriteBatch.Draw(pageLeft, leftTabRect, new Rectangle(0, 0, pageLeft.Width, pageLeft.Height), color, 0f, new Vector2(0, 0), SpriteEffects.None, z + 3e-6f);
			}
			if (pageRight != null)
			{
				if (Utils.IsInside(rightTabRect, Input.MousePosition()))
					spriteBatch.Draw(pageRight, rightTabRect, new Rectangle(0, 0, pageRight.Width, pageRight.Height), color2, 0f, new Vector2(0, 0), SpriteEffects.None, z + 3e-6f);
				else
					spriteBatch.Draw(pageRight, rightTabRect, new Rectangle(0, 0, pageRight.Width, pageRight.Height), color, 0f, new Vector2(0, 0), SpriteEffects.None, z + 3e-6f);
			}
			if (midButton != null)
			{
				if (Utils.IsInside(bottomTabRect, Input.MousePosition()))
					spriteBatch.Draw(midButton, bottomTabRect, new Rectangle(0, 0, midButton.Width, midButton.Height), color2, 0f, new Vector2(0, 0), SpriteEffects.None, z + 3e-6f);
				else
					spriteBatch.Draw(midButton, bottomTabRect, new Rectangle(0, 0, midButton.Width, midButton.Height), color, 0f, new Vector2(0, 0), SpriteEffects.None, z + 3e-6f);
			}
		}
		
		protected void DrawTitle(SpriteBatch spriteBatch)
		{
			// The visibility test repeats Draw's, because DrawTitle can also be called on its own.
			if (title != "" && visibilityTransition.Value < 1f)
			{
				int titleCenterX = position.X + width / 2;
				int titleX = titleCenterX - Math.Min(120, innerWidth / 2);
				// The bar straddles the top border, 6 pixels above the window, at most 240 pixels
				// wide and centred; the text box is 4 pixels lower and 18 high.
				Rectangle rect = new Rectangle(titleX, position.Y - 6, Math.Min(240, innerWidth), 24);
				Rectangle rect2 = new Rectangle(titleX, position.Y - 6 + 4, Math.Min(240, innerWidth), 18);
				Color color = Color.White;
				color.A = (byte)((1f - visibilityTransition.Value) * skinOpacity);
				// The frame and text sit above everything else in the window (z + 5e-6 and z +
				// 7e-6).
				DrawFrame(spriteBatch, rect, skinTitle, color, z + 5e-6f);
				Color tColor = systemColor;
				tColor.A = (byte)((1f - visibilityTransition.Value) * skinOpacity);
				DrawText(spriteBatch, titleFont, title, rect2, tColor, systemBorderColor, z + 7e-6f, TextAlign.Center);
			}
		}
		
		protected virtual void DrawContents(SpriteBatch spriteBatch)
		{
			// A render target loses its pixels when the device is lost; this requests a re-render
			// on the next Update and skips the stale image for this frame.
			if (contents.IsContentLost)
			{
				Refresh();
				return;
			}
			// The visible inner area is copied from contents starting at the scroll offset and
			// placed one TILE inside the window origin.
			Rectangle srcRect = new Rectangle(contentsOffset.X, contentsOffset.Y, innerWidth, innerHeight);
			Rectangle rect = new Rectangle(position.X + TILE, position.Y + TILE, innerWidth, innerHeight);
			if (contents == null)
				return;
			Color color = Color.White;
			color.A = (byte)((1f - visibilityTransition.Value) * contentsOpacity);
			spriteBatch.Draw(contents, rect, srcRect, color, 0f, Vector2.Zero, SpriteEffects.None, z + 2e-6f);
		}
		
		protected void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text, Rectangle destRect, Color color, Color borderColor, float z, TextAlign textAlign)
		{
			// Height sets the scale, never above 1, so text only shrinks. Example: box 240 by 18,
			// text measuring 300 by 24: scale 0.75, no vertical shift (18 - 18), horizontal scale
			// min(0.75, 0.8) = 0.75, centred offset (int)(0.5 × (240 - 225)) = 7.
			Vector2 fullSize = font.MeasureString(text);
			float scale = Math.Min(1f, destRect.Height / fullSize.Y);
			destRect.Y += (int)(0.5 * (destRect.Height - fullSize.Y * scale));
			if (textAlign == TextAlign.Center)
				destRect.X += (int)(0.5 * (destRect.Width - fullSize.X * scale));
			if (textAlign == TextAlign.Right)
				destRect.X += (int)(destRect.Width - fullSize.X * scale);
			if (textEffect == TextEffect.Shadowed && borderColor.A > 0)
				spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y + 1), borderColor, 0f, Vector2.Zero, new Vector2(Math.Min(scale, destRect.Width / fullSize.X), scale), SpriteEffects.None, z + 0f);
			// Border copies are drawn only at full alpha, so fading text loses its outline instead
			// of showing dark copies through it.
			if (textEffect == TextEffect.Bordered && color.A == 255)
			{
				spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y + 1), borderColor, 0f, Vector2.Zero, new Vector2(Math.Min(scale, destRect.Width / fullSize.X), scale), SpriteEffects.None, z + 0f);
				spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y - 1), borderColor, 0f, Vector2.Zero, new Vector2(Math.Min(scale, destRect.Width / fullSize.X), scale), SpriteEffects.None, z + 0f);
				spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y + 1), borderColor, 0f, Vector2.Zero, new Vector2(Math.Min(scale, destRect.Width / fullSize.X), scale), SpriteEffects.None, z + 0f);
				spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y - 1), borderColor, 0f, Vector2.Zero, new Vector2(Math.Min(scale, destRect.Width / fullSize.X), scale), SpriteEffects.None, z + 0f);
			}
			// The main text is 1e-7 above its copies, so a depth-sorted batch puts it on top.
			spriteBatch.DrawString(font, text, new Vector2(destRect.X, destRect.Y), color, 0f, Vector2.Zero, new Vector2(Math.Min(scale, destRect.Width / fullSize.X), scale), SpriteEffects.None, z + 1e-7f);
		}
		
		protected void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text, Rectangle destRect, Color color, Color borderColor, float z)
		{
			DrawText(spriteBatch, font, text, destRect, color, borderColor, z, TextAlign.Left);
		}
		
		protected void DrawFrame(SpriteBatch spriteBatch, Rectangle destRect, Texture2D skin, Color tint, float z)
		{
			// Nine-slice drawing: the skin's outer 30 pixels are drawn as caps and its middle is
			// stretched. Destination margins shrink to a third of the box when it is small; the
			// 240 by 24 title box gives side margins 30, top and bottom 8 and a middle band 8
			// high. The skin must be at least 60 pixels each way.
			int skinMarginY = 30;
			int skinHeight = skin.Height - skinMarginY * 2;
			int skinMarginX = 30;
			int skinWidth = skin.Width - skinMarginX * 2;
			int destMarginY = Math.Min(destRect.Height / 3, skinMarginY);
			int destHeight = destRect.Height - destMarginY * 2;
			int destMarginX = Math.Min(destRect.Width / 3, skinMarginX);

			Rectangle srcRect = new Rectangle(0, 0, skinMarginX, skinMarginY);
			Rectangle srcRect2 = new Rectangle(skin.Width - skinMarginX, 0, skinMarginX, skinMarginY);
			Rectangle srcRect3 = new Rectangle(skinMarginX, 0, skinWidth, skinMarginY);
			Rectangle destRect1 = new Rectangle(destRect.X, destRect.Y, destMarginX, destMarginY);
			Rectangle destRect2 = new Rectangle(destRect.X + destRect.Width - destMarginX, destRect.Y, destMarginX, destMarginY);
			Rectangle destRect3 = new Rectangle(destRect.X + destRect1.Width, destRect.Y, destRect.Width - destRect1.Width - destRect2.Width, destMarginY);
			spriteBatch.Draw(skin, destRect1, srcRect, tint, 0, Vector2.Zero, SpriteEffects.None, z);
			spriteBatch.Draw(skin, destRect2, srcRect2, tint, 0, Vector2.Zero, SpriteEffects.None, z);
			spriteBatch.Draw(skin, destRect3, srcRect3, tint, 0, Vector2.Zero, SpriteEffects.None, z);

			srcRect = new Rectangle(0, skinMarginY, skinMarginX, skinHeight);
			srcRect2 = new Rectangle(skin.Width - skinMarginX, skinMarginY, skinMarginX, skinHeight);
			srcRect3 = new Rectangle(skinMarginX, skinMarginY, skinWidth, skinHeight);
			destRect1 = new Rectangle(destRect.X, destRect.Y + destMarginY, destMarginX, destHeight);
			destRect2 = new Rectangle(destRect.X + destRect.Width - destMarginX, destRect.Y + destMarginY, destMarginX, destHeight);
			destRect3 = new Rectangle(destRect.X + destRect1.Width, destRect.Y + destMarginY, destRect.Width - destRect1.Width - destRect2.Width, destHeight);
			spriteBatch.Draw(skin, destRect1, srcRect, tint, 0, Vector2.Zero, SpriteEffects.None, z);
			spriteBatch.Draw(skin, destRect2, srcRect2, tint, 0, Vector2.Zero, SpriteEffects.None, z);
			spriteBatch.Draw(skin, destRect3, srcRect3, tint, 0, Vector2.Zero, SpriteEffects.None, z);

			srcRect = new Rectangle(0, skin.Height - skinMarginY, skinMarginX, skinMarginY);
			srcRect2 = new Rectangle(skin.Width - skinMarginX, skin.Height - skinMarginY, skinMarginX, skinMarginY);
			srcRect3 = new Rectangle(skinMarginX, skin.Height - skinMarginY, skinWidth, skinMarginY);
			destRect1 = new Rectangle(destRect.X, destRect.Y + destMarginY + destHeight, destMarginX, destMarginY);
			destRect2 = new Rectangle(destRect.X + destRect.Width - destMarginX, destRect.Y + destMarginY + destHeight, destMarginX, destMarginY);
			destRect3 = new Rectangle(destRect.X + destRect1.Width, destRect.Y + destMarginY + destHeight, destRect.Width - destRect1.Width - destRect2.Width, destMarginY);
			spriteBatch.Draw(skin, destRect1, srcRect, tint, 0, Vector2.Zero, SpriteEffects.None, z);
			spriteBatch.Draw(skin, destRect2, srcRect2, tint, 0, Vector2.Zero, SpriteEffects.None, z);
			spriteBatch.Draw(skin, destRect3, srcRect3, tint, 0, Vector2.Zero, SpriteEffects.None, z);
		}
		
		/// <summary>
		/// Untinted frame at the given depth.
		/// </summary>
		protected void DrawFrame(SpriteBatch spriteBatch, Rectangle destRect, Texture2D skin, float z)
		{
			DrawFrame(spriteBatch, destRect, skin, Color.White, z);
		}
		
		/// <summary>
		/// Untinted frame at depth 1e-6.
		/// </summary>
		protected void DrawFrame(SpriteBatch spriteBatch, Rectangle destRect, Texture2D skin)
		{
			DrawFrame(spriteBatch, destRect, skin, 1e-6f);
		}

		/// <summary>
		/// Draws a 3-pixel dark line with a 1-pixel systemColor line inside it, spanning the inner
		/// width. Coordinates are relative to contents, so it belongs in DrawOnContents, and depths
		/// 0.15 and 0.155 put it above TEXT_LAYER.
		/// </summary>
		protected void DrawHLine(SpriteBatch spriteBatch, int y)
		{
			spriteBatch.Draw(pixel, new Rectangle(0, y, innerWidth, 3), new Rectangle(0,0,1,1), systemBorderColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			spriteBatch.Draw(pixel, new Rectangle(1, y + 1, innerWidth - 2, 1), new Rectangle(0,0,1,1), systemColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.155f);
		}
		
		/// <summary>
		/// Centres the window on (640, 360): a 448 by 248 window goes to (416, 236). It uses
		/// Position, so any slide in progress stops.
		/// </summary>
		public void Center()
		{
			Position = new Point
			{
				X = 640 - width / 2,
				Y = 360 - height / 2,
			};
		}

		/// <summary>
		/// Keeps the current Y and centres only horizontally, on x 640.
		/// </summary>
		public void CenterH()
		{
			Position = new Point
			{
				X = 640 - width / 2,
				Y = position.Y,
			};
		}

		public virtual void Hide()
		{
			// Setting Value to 1 fades the window out; with autoPositioning it also slides toward
			// hidePosition from the current position.
			visibilityTransition.Value = 1;
			if (autoPositioning)
				TargetPosition = hidePosition;
		}

		public virtual void Show()
		{
			visibilityTransition.Value = 0;
			if (autoPositioning)
				TargetPosition = showPosition;
		}

		/// <summary>
		/// Write-only; unlike Show and Hide it calls Set on the transition and jumps straight to
		/// the show or hide position instead of sliding.
		/// </summary>
		public bool Visible
		{
			set {
				if (value)
				{
					visibilityTransition.Set(0);
					if (autoPositioning)
						Position = showPosition;
				}
				else
				{
					visibilityTransition.Set(1);
					if (autoPositioning)
						Position = hidePosition;
				}
			}
		}
		
		public Point Position
		{
			get {
				return position;
			}
			// Sets all three points alike, so UpdatePosition keeps the window still here whatever
			// the movement transition holds.
			set {
				position = value;
				targetPosition = value;
				oldPosition = value;
				movementTransition.Set(1f);
			}
		}
		
		public Point TargetPosition
		{
			get {
				return targetPosition;
			}
			// The slide starts from where the window is drawn now, so retargeting mid-slide
			// continues smoothly from the current point.
			set {
				targetPosition = value;
				oldPosition = Position;
				movementTransition.Set(0);
				movementTransition.Value = 1;
			}
		}
		
		/// <summary>
		/// Changes the skin and background only; the indicators and the contents keep their own
		/// opacity.
		/// </summary>
		public byte Opacity
		{
			set {
				skinOpacity = value;
				backOpacity = value;
			}
		}

		/// <summary>
		/// True when the command matches the command of a tab clicked in the latest Update. Unset
		/// commands keep their default value, which is harmless because the matching click flag
		/// stays false while that tab's texture is null.
		/// </summary>
		public virtual bool Click(Command command)
		{
			return (leftCommand == command && leftSideClick) || (rightCommand == command && rightSideClick) || (midButtonCommand == command && midButtonClick);
		}
	}

}

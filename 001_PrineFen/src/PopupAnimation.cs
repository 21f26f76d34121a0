using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// A short note over a character (damage, states, wear, experience...) that waits for its
	/// delay, rises and fades out, then ends. It has no sprite sheet of its own, so it replaces the
	/// loading, update and drawing of Animation.
	/// </summary>
	public class PopupAnimation : Animation
	{
		// Time shown, and how far it rises in that time, in milliseconds and pixels at zoom 1.
		const float DURATION = 1200;
		const float RISE = 30;
		// Popups draw above the map, characters and their state icons.
		const float LAYER = 0.9f;

		public PopupAnimationType type;
		public int value;
		Character character;
		State state;
		float delay;

		SpriteFont font;
		protected Texture2D picture;

		public PopupAnimation(Game game, PopupAnimationType type, int value, string text, Character character, State state, int delay)
			: base(game)
		{
			this.type = type;
			this.value = value;
			this.text = text;
			this.character = character;
			this.state = state;
			this.delay = delay;
			isLooping = false;
		}

		public override void Initialize()
		{
			font = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
			font.DefaultCharacter = ' ';
			switch (type)
			{
				case PopupAnimationType.Miss: picture = Game.Content.Load<Texture2D>("Resources/Pictures/miss"); break;
				case PopupAnimationType.Dodged: picture = Game.Content.Load<Texture2D>("Resources/Pictures/dodged"); break;
				case PopupAnimationType.Counterattack: picture = Game.Content.Load<Texture2D>("Resources/Pictures/counter"); break;
				case PopupAnimationType.Support: picture = Game.Content.Load<Texture2D>("Resources/Pictures/support"); break;
				case PopupAnimationType.StateAdd:
				case PopupAnimationType.StateRemove: picture = state.icon; break;
				case PopupAnimationType.WeaponDamage:
				case PopupAnimationType.Equip: picture = character.Weapon.Icon; break;
				case PopupAnimationType.ArmorDamage: picture = character.Armor.Icon; break;
				case PopupAnimationType.ShieldDamage: picture = character.Shield.Icon; break;
				case PopupAnimationType.HelmetDamage: picture = character.Helmet.Icon; break;
			}
		}

		/// <summary>
		/// Holds the popup back for ms more milliseconds before it shows.
		/// </summary>
		public void Delay(int ms)
		{
			delay += ms;
		}

		public void UpdateScreenProperties(int x, int y, float zoom)
		{
			this.x = x;
			this.y = y;
			Zoom = zoom;
		}

		public override void Update(GameTime gameTime)
		{
			float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			if (delay > 0)
			{
				delay = Math.Max(0, delay - delta);
				return;
			}
			time += delta;
			if (time > DURATION)
				ended = true;
		}

		string Caption()
		{
			switch (type)
			{
				// Negative damage is healing.
				case PopupAnimationType.HPDamage: return value < 0 ? "+" + (-value) : value.ToString();
				case PopupAnimationType.MPDamage: return (value < 0 ? "+" + (-value) : value.ToString()) + " MP";
				case PopupAnimationType.Exp: return "+" + value + " EXP";
				case PopupAnimationType.LevelUp: return "LEVEL " + value;
				case PopupAnimationType.StateAdd: return "+" + ((Hartacon)Game).db.StateData(state.id).name;
				case PopupAnimationType.StateRemove: return "-" + ((Hartacon)Game).db.StateData(state.id).name;
				case PopupAnimationType.WeaponDamage:
				case PopupAnimationType.ArmorDamage:
				case PopupAnimationType.ShieldDamage:
				case PopupAnimationType.HelmetDamage: return "-" + value;
			}
			return text;
		}

		Color CaptionColor()
		{
			switch (type)
			{
				case PopupAnimationType.HPDamage: return value < 0 ? Color.LightGreen : Color.White;
				case PopupAnimationType.MPDamage: return Color.LightSkyBlue;
				case PopupAnimationType.Exp:
				case PopupAnimationType.LevelUp:
				case PopupAnimationType.LevelUpEffect: return Color.Gold;
			}
			return new Color(240, 220, 200);
		}

		public new void Draw(SpriteBatch spriteBatch)
		{
			if (delay > 0 || ended)
				return;

			// Fades out over the last third of its time.
			float progress = time / DURATION;
			byte alpha = (byte)(255 * Math.Min(1f, 3 * (1 - progress)));
			float zoom = Zoom;
			int top = (int)(y - (50 + RISE * progress) / zoom);
			int centerX = (int)(x + 25 / zoom);

			string caption = Caption();
			int textWidth = caption == null || caption == "" ? 0 : (int)font.MeasureString(caption).X;
			int iconSize = picture == null ? 0 : (int)(24 / zoom);
			int left = centerX - (iconSize + textWidth) / 2;

			if (picture != null)
			{
				Color tint = Color.White;
				tint.A = alpha;
				// Word pictures keep their proportions; icons are drawn square.
				int width = textWidth == 0 ? (int)(picture.Width / zoom) : iconSize;
				int height = textWidth == 0 ? (int)(picture.Height / zoom) : iconSize;
				Rectangle dest = new Rectangle(textWidth == 0 ? centerX - width / 2 : left, top - height / 2, width, height);
				spriteBatch.Draw(picture, dest, picture.Bounds, tint, 0, Vector2.Zero, SpriteEffects.None, LAYER);
			}
			if (textWidth > 0)
			{
				Color color = CaptionColor();
				color.A = alpha;
				Color border = Color.Black;
				border.A = alpha;
				Rectangle dest = new Rectangle(left + iconSize, top - 9, textWidth + 2, 18);
				Utils.DrawTextBordered(spriteBatch, dest, caption, font, color, border, LAYER, TextAlign.Left);
			}
		}
	}
}

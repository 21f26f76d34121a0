/*
 * Shows the current sort criterion as centered text, with an X icon button at the right end of the
 * content area. The window starts hidden and its Z is raised by 10000. Each UpdateMouse rebuilds
 * the button's screen rectangle and records whether a left click landed inside it. Click uses that
 * flag to report Command.X. CheckRefreshContents refreshes on every pass, so the hover tint and
 * the pulsing alpha redraw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace PrineFen
{
	/// <summary>
	/// Ventana que despliega el modo actual de cambiar el orden y permite
	/// cambiarlo al hacer click.</summary>
	public class WindowOrder : Window
	{
		// Criterio de sort
		private SortCriterium sc;

		// Row height para cuadrado en donde cambias el orden.
		private int rowHeight;

		// Texturas
		private Texture2D x;

		// Rectangulos que indican donde esta el boton grafico.
		private Rectangle screenButtonRect;
		private Rectangle buttonRect;

		// Rectangulo de texto que indica el boton.
		private Rectangle textRect;

		// Boton is presionado
		private bool buttonClick;

		private Command command;

		public SortCriterium SortCriterium { set { sc = value; } }

		public WindowOrder(Game game, int x, int y, int width, int rowHeight, SortCriterium sc)
			: base(game, x, y, width, rowHeight)
		{
			title = "SORT";
			this.sc = sc;
			this.rowHeight = rowHeight;
			Visible = false;
			Z += 10000;
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			x = Game.Content.Load<Texture2D>(Paths.PICTURE + "Letter-X-icon");
			command = Command.X;
		}

		protected override void CheckRefreshContents(GameTime gameTime)
		{
			base.CheckRefreshContents(gameTime);
			Refresh();
		}

		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			textRect = new Rectangle(0, 0, innerWidth-rowHeight, rowHeight);
			DrawText(spriteBatch, font, sc.ToString(), textRect, textColor, textBorderColor, TEXT_LAYER, TextAlign.Center);

			// screenButtonRect is buttonRect moved by the window position plus SIDE_MARGIN. It is
			// compared with the mouse, while buttonRect is where the icon is drawn inside the
			// contents.
			screenButtonRect = new Rectangle(position.X + SIDE_MARGIN + innerWidth - rowHeight,
											position.Y + SIDE_MARGIN, rowHeight, rowHeight);
			buttonRect = new Rectangle(innerWidth - rowHeight, 0, rowHeight, rowHeight);

			if(Utils.IsInside(screenButtonRect, Input.MousePosition()))
			{
				spriteBatch.Draw(x, buttonRect, x.Bounds, Color.DodgerBlue, 0.0f,
								 Vector2.Zero, SpriteEffects.None, CURSOR_LAYER);
			}
			else
			{
				Color color = Color.White;
				// Alpha is 191 plus 64 times oscillator; an oscillator of 0.5 gives 223.
				color.A = (byte)(191d + 64d * oscillator);
				spriteBatch.Draw(x, buttonRect, x.Bounds, color, 0.0f,
								 Vector2.Zero, SpriteEffects.None, CURSOR_LAYER);
			}
		}

		protected override void UpdateMouse()
		{
			base.UpdateMouse();

			screenButtonRect = new Rectangle(position.X+SIDE_MARGIN + innerWidth - rowHeight,
											position.Y+SIDE_MARGIN, rowHeight, rowHeight);

			// The flag is reset every update, so a click counts only in the frame where it
			// happens.
			buttonClick = false;
			if (Input.MouseLeftClick())
			{
				buttonClick = Utils.IsInside(screenButtonRect, Input.MousePosition());
			}
		}

		public override bool Click(Command command)
		{
			// this.command is set to Command.X in LoadContent. A matching command with no click
			// inside the button falls through to the base handling.
			if(command == this.command && buttonClick)
				return true;

			return base.Click(command);
		}
	}
}

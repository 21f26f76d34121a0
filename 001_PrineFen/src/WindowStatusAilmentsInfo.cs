using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// Ventana dentro de la ventana de pausa, en la que se muestra todos
	/// los estados del juego y su descripción.</summary>
	class WindowStatusAilmentsInfo : WindowSelectable
	{
		/// <summary>
		/// The window height of 315 is sized to fit exactly this many 48-pixel rows.
		/// </summary>
		private const int maxRows = 6;

		// Aquí guardamos todos los ids de los estados que podemos seleccionar.
		private List<int> allStatesIds;

		// Páginación.
		private int page;
		private int numPages;

		// Contiene los estados de la página en la que estamos
		private List<int> statesIds;

		public StateData State
		{
			get {
				if (Index < 0)
					return null;

				return ((Hartacon)Game).db.StateData(statesIds[Index]);
			}
		}

		public WindowStatusAilmentsInfo(Game game, int x, int y)
			: base(game, x, y, 864, 315, 864, 48, 1, maxRows, 27)
		{
			hideCursor = true;

			// Si cambiamos maxRows por otro numero,
			// hay que actualizar el alto de esta ventana
			// para que siga teniendo exactamente maxRows filas.

			allStatesIds = new List<int>();
			statesIds = new List<int>();

			for (int i = 0; i < ((Hartacon)Game).db.states.Count; ++i)
			{
				// The ids are collected through StateData(i) for i from 0 to states.Count - 1, so
				// the order follows that index.
				allStatesIds.Add(((Hartacon)Game).db.StateData(i).id);
			}

			// This is ceiling division: 13 states make 1 + 12/6 = 3 pages. With zero states it
			// gives 1 + (-1)/6 = 1, because integer division truncates toward zero.
			numPages = 1 + (allStatesIds.Count-1)/maxRows;
			page = 0;

			Refresh();
		}

		protected override void UpdateInput()
		{
			if (Active && !DisabledInput)
			{
				if (Input.Repeat(Command.Left, playerIndex))
					PrevPage();
				else if (Input.Repeat(Command.Right, playerIndex))
					NextPage();
				else
					base.UpdateInput();
			}
		}

		public void PrevPage()
		{
			// Adding numPages before subtracting keeps the result non-negative, so page 0 wraps to
			// the last page.
			page = (page+numPages-1) % numPages;
			Refresh();
		}

		public void NextPage()
		{
			page = (page+1) % numPages;
			Refresh();
		}

		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
			Rectangle nameRect = new Rectangle(74, 0, 400, headerHeight);

			DrawText(spriteBatch, systemFont, "Name/Description", nameRect, systemColor, systemBorderColor, TEXT_LAYER);
			DrawHLine(spriteBatch, headerHeight - 3);
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int itemIndex)
		{
			StateData state = ((Hartacon)Game).db.StateData(statesIds[itemIndex]);

			int col = itemIndex % columns;
			int colx = col * columnWidth;

			int row = itemIndex / columns;
			int coly = row * rowHeight;

			Rectangle iconRect = new Rectangle(colx+24, coly+2, 42, 42);
			Rectangle nameRect = new Rectangle(colx+74, coly, 110, 24);
			Rectangle descriptRect = new Rectangle(colx+74, coly + 24, 600, 20);

			// A separator line sits above every row; for row 0 it is at y = -3.
			DrawHLine(spriteBatch, coly - 3);
			Rectangle a = new Rectangle(0,0,state.icon.Width,state.icon.Height);
			spriteBatch.Draw(state.icon, iconRect, a, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, ICON_LAYER);
			DrawText(spriteBatch, font, state.name, nameRect, textColor, textBorderColor, TEXT_LAYER);
			DrawText(spriteBatch, font, state.description, descriptRect, Color.LightGray, textBorderColor, TEXT_LAYER);
		}

		protected override int ItemCount()
		{
			return statesIds.Count;
		}

		protected override void DrawButtons(SpriteBatch spriteBatch)
		{
			if (Active)
				base.DrawButtons(spriteBatch);
		}

		public override void Refresh()
		{
			statesIds.Clear();

			// Takes the slice for the current page; for example, page 2 covers indices 12 up to
			// the smaller of 18 and Count.
			for (int i = page*maxRows; i < Math.Min((page+1)*maxRows, allStatesIds.Count); ++i)
			{
				statesIds.Add(allStatesIds[i]);
			}

			// Pages are shown starting at 1.
			title = "STATUS AILMENTS " + (1 + page) + "/" + numPages;
			base.Refresh();
		}
	}
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	/// <summary>
	/// Base for every list or grid the player picks from. Item i sits in column i mod columns and
	/// row i div columns of cells columnWidth x rowHeight. The items are drawn into contents, which
	/// is as large as all the rows; the window shows the part below the optional header and scrolls
	/// it to keep the cursor in view. The header has its own render target, drawn above the items.
	/// </summary>
	public abstract class WindowSelectable : Window
	{
		protected int columnWidth;
		protected int rowHeight;
		protected int columns;
		/// <summary>
		/// The rows the contents target is made for. Subclasses whose item count changes set it
		/// and call NewRenderTarget.
		/// </summary>
		protected int rows;
		protected int headerHeight;
		protected RenderTarget2D headerContents;
		protected bool refreshHeaderFlag = true;

		/// <summary>
		/// Width of the indicator drawn left of the cursor; the cursor starts after it.
		/// </summary>
		protected int indicatorSize = 16;
		protected int cursorLeftMargin = 0;
		protected int cursorBottomMargin = 4;
		/// <summary>
		/// In contents coordinates. Set from Index by SetCursorPosition.
		/// </summary>
		protected Rectangle cursor;
		protected bool hideCursor;
		protected bool hideIndicatorWhenNotActive;
		protected bool hideSelectionWhenNotActive;
		protected bool[] disabledItems;

		private int index;
		private bool active;
		private int topRow;
		private int leftColumn;
		private bool selectionClick;
		private Point lastMouse;

		/// <summary>
		/// While set, neither keys nor the mouse move the cursor, even when Active.
		/// </summary>
		public bool DisabledInput;

		public int Index
		{
			get { return index; }
			set { SetCursorPosition(value); }
		}

		/// <summary>
		/// Only an active window takes input and shows its selection as selected.
		/// </summary>
		public bool Active
		{
			get { return active; }
			set
			{
				if (active != value)
				{
					active = value;
					ReDraw();
				}
			}
		}

		/// <summary>
		/// True only for the update in which the mouse clicked an item; the clicked item is then
		/// the current one.
		/// </summary>
		public bool SelectionClick { get { return selectionClick; } }

		public bool CurrentItemEnabled { get { return IsItemEnabled(index); } }

		public int ColumnCount { get { return columns; } }
		/// <summary>
		/// Rows needed for the current items, a partly filled last row included.
		/// </summary>
		public int RowCount { get { return (ItemCount() + columns - 1) / columns; } }
		/// <summary>
		/// Columns and rows visible at once: the inner area below the header divided by the cell
		/// size, and at least one.
		/// </summary>
		public int PageColumnMax { get { return Math.Max(1, innerWidth / columnWidth); } }
		public int PageRowMax { get { return Math.Max(1, (innerHeight - headerHeight) / rowHeight); } }

		public WindowSelectable(Game game, int x, int y, int innerWidth, int innerHeight, int columnWidth, int rowHeight, int columns, int rows, int headerHeight = 0)
			: base(game, x, y, innerWidth, innerHeight)
		{
			this.columnWidth = columnWidth;
			this.rowHeight = rowHeight;
			this.columns = Math.Max(1, columns);
			this.rows = rows;
			this.headerHeight = headerHeight;
			// Sized for the grid given here. DisableItem grows it when a subclass has more items.
			disabledItems = new bool[this.columns * Math.Max(rows, 1)];
			if (headerHeight > 0)
				headerContents = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, innerWidth, headerHeight);
			NewRenderTarget();
			// Item subclasses fill their lists after this constructor, so the cursor rectangle is
			// placed from Index without asking for ItemCount.
			UpdateCursorRect();
		}

		protected abstract int ItemCount();

		/// <summary>
		/// Draws item i at its own cell; called for every item between Begin and End of the
		/// contents batch.
		/// </summary>
		protected abstract void DrawItemOnContents(SpriteBatch spriteBatch, int i);

		/// <summary>
		/// Called with the header target bound; coordinates are relative to the header.
		/// </summary>
		protected virtual void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
		}

		/// <summary>
		/// Replaces the contents with a target large enough for every row and column and never
		/// smaller than the visible item area, then keeps the scroll position within it.
		/// </summary>
		protected virtual void NewRenderTarget()
		{
			int w = Math.Max(innerWidth, columns * columnWidth);
			int h = Math.Max(innerHeight - headerHeight, rows * rowHeight);
			contents = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, Math.Max(1, w), Math.Max(1, h));
			SetContentsTopRowNow(Math.Min(topRow, Math.Max(0, rows - PageRowMax)));
		}

		/// <summary>
		/// Scrolls at once, with no movement, so that row is the first one shown.
		/// </summary>
		public void SetContentsTopRowNow(int row)
		{
			topRow = Math.Max(0, row);
			newContentsOffset = new Point(leftColumn * columnWidth, topRow * rowHeight);
			oldContentsOffset = newContentsOffset;
			contentsOffset = newContentsOffset;
			contentsMovementProgress = 1f;
		}

		/// <summary>
		/// Starts the scroll that brings the given first row and column into view.
		/// </summary>
		private void ScrollContentsTo(int row, int column)
		{
			if (row == topRow && column == leftColumn)
				return;
			topRow = row;
			leftColumn = column;
			oldContentsOffset = contentsOffset;
			newContentsOffset = new Point(leftColumn * columnWidth, topRow * rowHeight);
			contentsMovementProgress = 0f;
		}

		/// <summary>
		/// Moves the cursor to item index (-1 for none), scrolls it into view and redraws.
		/// </summary>
		public virtual void SetCursorPosition(int index)
		{
			this.index = index;
			if (index >= 0)
			{
				int row = index / columns;
				int column = index % columns;
				int newTopRow = Math.Min(topRow, row);
				if (row > newTopRow + PageRowMax - 1)
					newTopRow = row - PageRowMax + 1;
				int newLeftColumn = Math.Min(leftColumn, column);
				if (column > newLeftColumn + PageColumnMax - 1)
					newLeftColumn = column - PageColumnMax + 1;
				ScrollContentsTo(newTopRow, newLeftColumn);
			}
			UpdateCursorRect();
			ReDraw();
		}

		private void UpdateCursorRect()
		{
			// No cursor without an item, nor in a grid laid out with no column (an empty list).
			if (index < 0 || columns == 0)
			{
				cursor = Rectangle.Empty;
				return;
			}
			int x = columnWidth * (index % columns);
			int y = rowHeight * (index / columns);
			cursor = new Rectangle(x + indicatorSize + cursorLeftMargin, y, columnWidth - indicatorSize - cursorLeftMargin, rowHeight - cursorBottomMargin);
		}

		/// <summary>
		/// Redraws the items and the header, with every item enabled again: callers disable theirs
		/// after it. A cursor move or a change of Active only redraws the items (ReDraw), and
		/// RefreshHeader only the header.
		/// </summary>
		public override void Refresh()
		{
			// The items may be fewer than when the cursor was placed: it stays on the last one.
			index = Math.Min(index, Math.Max(ItemCount() - 1, 0));
			// indicatorSize and the margins may have changed since the cursor was placed.
			UpdateCursorRect();
			Array.Clear(disabledItems, 0, disabledItems.Length);
			refreshHeaderFlag = true;
			base.Refresh();
		}

		public void RefreshHeader()
		{
			refreshHeaderFlag = true;
		}

		public bool IsItemEnabled(int i)
		{
			return i >= 0 && (i >= disabledItems.Length || !disabledItems[i]);
		}

		public void DisableItem(int i)
		{
			if (i >= disabledItems.Length)
				Array.Resize(ref disabledItems, i + 1);
			// Scenes disable their items again every frame, so only a change redraws.
			if (!disabledItems[i])
			{
				disabledItems[i] = true;
				ReDraw();
			}
		}

		public void EnableItem(int i)
		{
			if (i < disabledItems.Length && disabledItems[i])
			{
				disabledItems[i] = false;
				ReDraw();
			}
		}

		public void HideCursor()
		{
			hideCursor = true;
			ReDraw();
		}

		public void HideIndicatorWhenNotActive()
		{
			hideIndicatorWhenNotActive = true;
			ReDraw();
		}

		public void HideSelectionWhenNotActive()
		{
			hideSelectionWhenNotActive = true;
			ReDraw();
		}

		public void ShowSelectionWhenNotActive()
		{
			hideSelectionWhenNotActive = false;
			ReDraw();
		}

		public override void Update(GameTime gameTime)
		{
			// Input first, so the contents redrawn at the end of base.Update already show the move.
			UpdateInput();
			base.Update(gameTime);
		}

		/// <summary>
		/// Up and down move a row, left and right a column. Down on the last row and up on the
		/// first wrap around in a single-column list; elsewhere the cursor stops at the edges.
		/// Disabled items can be pointed at; callers refuse them through CurrentItemEnabled.
		/// </summary>
		protected virtual void UpdateInput()
		{
			if (!Active || DisabledInput)
				return;
			int count = ItemCount();
			if (count == 0)
				return;
			int i = Math.Max(index, 0);
			if (Input.Repeat(Command.Down, playerIndex))
			{
				if (i + columns < count)
					i += columns;
				else if (columns == 1 && Input.Trigger(Command.Down, playerIndex))
					i = 0;
			}
			else if (Input.Repeat(Command.Up, playerIndex))
			{
				if (i - columns >= 0)
					i -= columns;
				else if (columns == 1 && Input.Trigger(Command.Up, playerIndex))
					i = count - 1;
			}
			else if (Input.Repeat(Command.Right, playerIndex))
			{
				if (columns > 1 && i % columns < columns - 1 && i + 1 < count)
					i++;
			}
			else if (Input.Repeat(Command.Left, playerIndex))
			{
				if (columns > 1 && i % columns > 0)
					i--;
			}
			if (i != index)
				SetCursorPosition(i);
		}

		/// <summary>
		/// Moving the mouse onto a visible item selects it; a left click on it sets SelectionClick.
		/// A mouse left resting on an item does not take the cursor back from the keys.
		/// </summary>
		protected override void UpdateMouse()
		{
			base.UpdateMouse();
			selectionClick = false;
			Point mouse = Input.MousePosition();
			bool mouseMoved = mouse != lastMouse;
			lastMouse = mouse;
			if (!Active || DisabledInput)
				return;
			Rectangle itemArea = new Rectangle(position.X + TILE, position.Y + TILE + headerHeight, innerWidth, innerHeight - headerHeight);
			if (!Utils.IsInside(itemArea, mouse))
				return;
			int column = (mouse.X - itemArea.X + contentsOffset.X) / columnWidth;
			int row = (mouse.Y - itemArea.Y + contentsOffset.Y) / rowHeight;
			if (column >= columns)
				return;
			int i = row * columns + column;
			if (i >= ItemCount())
				return;
			bool click = Input.MouseLeftClick();
			if (i != index && (mouseMoved || click))
				SetCursorPosition(i);
			selectionClick = click;
		}

		protected override void CheckRefreshContents(GameTime gameTime)
		{
			if (refreshHeaderFlag && headerContents != null)
			{
				// Cleared before drawing, so a header that asks for another redraw while it draws
				// (an animated preview) gets it on the next update.
				refreshHeaderFlag = false;
				Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(headerContents);
				Hartacon.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
				spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
				DrawOnHeaderContents(spriteBatch);
				spriteBatch.End();
				Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
			}
			base.CheckRefreshContents(gameTime);
		}

		/// <summary>
		/// Draws the cursor and the indicator under every item, then each item.
		/// </summary>
		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			int count = ItemCount();
			// Subclasses read disabledItems[i] for every item they draw.
			if (disabledItems.Length < count)
				Array.Resize(ref disabledItems, count);
			bool showSelection = Active || !hideSelectionWhenNotActive;
			if (index >= 0 && index < count && showSelection)
			{
				if (!hideCursor)
					DrawCursorOnContents(spriteBatch);
				if (Active || !hideIndicatorWhenNotActive)
					DrawIndicatorOnContents(spriteBatch, gameTime);
			}
			for (int i = 0; i < count; i++)
				DrawItemOnContents(spriteBatch, i);
		}

		protected virtual void DrawCursorOnContents(SpriteBatch spriteBatch)
		{
			// Dimmed while another window has the input.
			Color color = Active ? Color.White : disabledColor192;
			DrawFrame(spriteBatch, cursor, skinTransparentBluePanel, color, CURSOR_LAYER);
		}

		/// <summary>
		/// The windowskin's right arrow, pointing at the cursor from the indicator space on its
		/// left and centred on its height.
		/// </summary>
		protected virtual void DrawIndicatorOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			if (indicatorSize <= 0)
				return;
			Rectangle rect = new Rectangle(cursor.X - indicatorSize, cursor.Y + (cursor.Height - indicatorSize) / 2, indicatorSize, indicatorSize);
			Rectangle srcRect = new Rectangle(5 * tsize, tsize * 5, tsize, tsize);
			Color color = Active ? Color.White : disabledColor;
			spriteBatch.Draw(windowskin, rect, srcRect, color, 0f, Vector2.Zero, SpriteEffects.None, 0.2f);
		}

		protected override void DrawContents(SpriteBatch spriteBatch)
		{
			if (contents == null || contents.IsContentLost || (headerContents != null && headerContents.IsContentLost))
			{
				Refresh();
				return;
			}
			Color color = Color.White;
			color.A = (byte)((1f - visibilityTransition.Value) * contentsOpacity);
			if (headerContents != null)
			{
				Rectangle headerRect = new Rectangle(position.X + TILE, position.Y + TILE, innerWidth, headerHeight);
				// The source is cut to the header size: a subclass may make the target wider.
				spriteBatch.Draw(headerContents, headerRect, new Rectangle(0, 0, innerWidth, headerHeight), color, 0f, Vector2.Zero, SpriteEffects.None, z + 2e-6f);
			}
			int itemHeight = innerHeight - headerHeight;
			Rectangle srcRect = new Rectangle(contentsOffset.X, contentsOffset.Y, innerWidth, itemHeight);
			Rectangle rect = new Rectangle(position.X + TILE, position.Y + TILE + headerHeight, innerWidth, itemHeight);
			spriteBatch.Draw(contents, rect, srcRect, color, 0f, Vector2.Zero, SpriteEffects.None, z + 2e-6f);
		}

		protected override void DrawMoreIndicators(SpriteBatch spriteBatch)
		{
			// The base compares the contents with the inner height; only the part below the header
			// shows items, so the comparison is made against that part.
			innerHeight -= headerHeight;
			base.DrawMoreIndicators(spriteBatch);
			innerHeight += headerHeight;
		}
	}
}

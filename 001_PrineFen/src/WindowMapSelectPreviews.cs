/*
 * Shows map previews in a paged grid of cards, each with a thumbnail, the map name, the author's
 * avatar and username, and a network marker. For online maps it also shows a download count. The
 * Maps setter copies the full list into allMaps and works out the page count; Refresh then copies
 * the current page into maps, and item indexes, drawing and SelectedMap all refer to that page.
 * Local and campaign lists page with LB/RB. Online lists skip that paging here and show the page
 * numbers set through OnlineMapsPage and OnlineMapsNumPages.
 */
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace PrineFen {

class WindowMapSelectPreviews : WindowSelectable {
	// constants
	private const int maxRows = 6;
	// instance data
	private List<MapData> allMaps;
	/// <summary>
	/// Only the entries of the current page, so Index is relative to the page and not to allMaps.
	/// </summary>
	private List<MapData> maps;
	private int page, numPages;
	private int onlineMapsPage;
	private int onlineMapsNumPages;
    private MapType mapType;

	public List<MapData> Maps {
		set {
			allMaps.Clear();
			for (int i=0; i<value.Count; i++){
				allMaps.Add(value[i]);
			}
			// Rounds up to whole pages, for example 19 maps at 18 per page gives 2. An empty list
			// gives 1 + (-1)/18 = 1, because integer division truncates toward zero. The clamp
			// that follows keeps the page in range when the list shrinks.
			numPages = 1 + (allMaps.Count - 1) / (maxRows * columns);
			page = Math.Min(page, numPages - 1);
			Refresh();
		} 
	}
	public MapData SelectedMap {
		get {
			return maps[Index];
		}
	}

    public MapType MapType {
        set { mapType = value; }
    }

    public int OnlineMapsPage {
        set { onlineMapsPage = value; }
    }

    public int OnlineMapsNumPages {
        set { onlineMapsNumPages = value; }
    }

	// constructors
    public WindowMapSelectPreviews(Game game, int x, int y) : base(game, x, y, 936, 528, 312, 264, 3, 6) {
		allMaps = new List<MapData>();
		maps = new List<MapData>();

        title = "MAPS";

		Refresh();
	}

	// methods
	protected override int ItemCount() {
		if (maps == null) return 0;
		return maps.Count;
	}

	protected override void UpdateInput() {
        if (!Active || DisabledInput) return;

        // Online lists don't page with the bumpers here; only the base selection input applies.
        if (mapType == MapType.Online) {
            base.UpdateInput();
            return;
        }

		if (Input.Repeat(Command.LB, playerIndex)) PrevPage();
		else if (Input.Repeat(Command.RB, playerIndex)) NextPage();
		else base.UpdateInput();
	}

	public void PrevPage() {
		// Adding numPages before subtracting wraps page 0 round to the last page.
		page = (page + numPages - 1) % numPages;
		Refresh();
	}

	public void NextPage() {
		page = (page + 1) % numPages;
		Refresh();
	}

	protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
		// Turns the item number into a grid cell: with 3 columns, item 4 sits in column 1 of row
		// 1.
		int x = (i % columns) * columnWidth;
		int y = (i / columns) * rowHeight;

        Rectangle destination = new Rectangle(x + 2 + indicatorSize, y + 2, columnWidth - 4 - indicatorSize, rowHeight - 4);
        Color color = Color.White;
		spriteBatch.Draw(((Hartacon) Game).db.MapPreview(maps[i].id), destination, ((Hartacon) Game).db.MapPreview(maps[i].id).Bounds, color, 0, Vector2.Zero, SpriteEffects.None, z + 0.1f);

        // name
        Rectangle rectangle = new Rectangle(x + 4 + indicatorSize, y + rowHeight - 36 - 2 - 24, 158, 24);
        DrawText(spriteBatch, font, maps[i].name, rectangle, textColor, textBorderColor, z + 0.15f);

        // Only maps whose network flag is set get the remote icon beside the username.
        if (maps[i].network) {
            Rectangle networkRect = new Rectangle(x + 4 + indicatorSize + 32 + 2, y + rowHeight - 2 - 18, 18, 18);
            spriteBatch.Draw(remote, networkRect, remote.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.1f);
        }

		// icon
		Rectangle rectangle2 = new Rectangle(x + 4 + indicatorSize, y + rowHeight - 36, 32, 32);
		spriteBatch.Draw(maps[i].player.Avatar, rectangle2, maps[i].player.Avatar.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.15f);

		// player
		Rectangle rectangle3 = new Rectangle(x + 4 + indicatorSize + 32 + 2, y + rowHeight - 2 - 36, 140, 18);
		DrawText(spriteBatch, font, maps[i].player.Username, rectangle3, textColor, textBorderColor, z + 0.15f);

        if (mapType == MapType.Online) {
            // downloads
            Rectangle rectangle4 = new Rectangle(x + columnWidth - 2 - 60, y + rowHeight - 2 - 60, 60, 40);
            sb.Length = 0;
            sb.AppendNumber(maps[i].downloads);
            DrawText(spriteBatch, numbersFont, sb.ToString(), rectangle4, textColor, textBorderColor, z + 0.15f, TextAlign.Right);

            Rectangle rectangle5 = new Rectangle(x + columnWidth - 2 - 80, y + rowHeight - 2 - 20, 80, 16);
            DrawText(spriteBatch, font, "downloads", rectangle5, textColor, textBorderColor, z + 0.15f, TextAlign.Right);
        }
	}

	protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime) {
		base.DrawOnContents(spriteBatch, gameTime);

        if (maps.Count == 0) {
            Rectangle rectangle = new Rectangle(0, innerHeight / 2 - 12, innerWidth, 24);
            DrawText(spriteBatch, font, "no maps", rectangle, textColor, textBorderColor, z + 0.15f, TextAlign.Center);
        }
	}

	public override void Refresh() {
		maps.Clear();

		// Copies one page of at most maxRows*columns entries, and stops early on the last, shorter
		// page.
		for (int i=page*maxRows*columns; i < Math.Min((page+1)*maxRows*columns, allMaps.Count); i++) {
			maps.Add(allMaps[i]);
		}

		// Rounds the row count up: 7 maps in 3 columns need 3 rows. An empty page gives 0 rows,
		// which NewRenderTarget handles separately.
		rows = (maps.Count + columns - 1) / columns;

		NewRenderTarget();
		base.Refresh();

        switch (mapType) {
            case MapType.Local: title = "LOCAL MAPS (" + (1 + page) + "/" + numPages + ")"; break;
            case MapType.Campaign: title = "CAMPAIGN MAPS (" + (1 + page) + "/" + numPages + ")"; break;
            case MapType.Online: title = "ONLINE MAPS (" + (1 + onlineMapsPage) + "/" + onlineMapsNumPages + ")"; break;
        }
	}
	
	protected override void NewRenderTarget() {
		// In case there are no maps at all, create a blank render target
        if (rows == 0) {
			contents = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, innerWidth, innerHeight);
			SetContentsTopRowNow(0);
			return;
		}
		
		base.NewRenderTarget();
	}

	/// <summary>
	/// Goes back to the first page and selects its first card.
	/// </summary>
	public void First() {
		page = 0;
		Index = 0;
		Refresh();
	}

	public void Last() {
		page = numPages - 1;
		Index = maps.Count - 1;
		Refresh();
	}
}

}

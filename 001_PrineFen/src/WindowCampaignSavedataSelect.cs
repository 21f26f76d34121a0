/*
 * Lists saved campaigns in a one-column selectable window, with one extra last row for starting a
 * new game. A saved row shows a preview of the map of the first stage of its home location, the
 * party name, the difficulty, the day, completed and total location and dungeon counts, and the
 * save time. The row past the end of the list shows "<New>". Both setters call Refresh, so the
 * window redraws after any change to the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using ValsaRel;


namespace PrineFen
{
	/// <summary>Ventana que permite seleccionar un savedata de campaña.</summary>
	class WindowCampaignSavedataSelect : WindowSelectable
	{
		const int COLUMN_WIDTH = 600;
		const int ROW_HEIGHT = 100;

		List<CampaignSavedata> campaignsSavedataList;

		private Texture2D dungeonIcon;
		private Texture2D locationIcon;
		
		/// <summary>
		/// Index equal to the list count is the "&lt;New&gt;" row. There the getter returns null
		/// and the setter appends instead of replacing. With 3 saves and Index 3, the setter adds a
		/// fourth entry and ItemCount becomes 5.
		/// </summary>
		public CampaignSavedata CampaignSavedata
		{
			get {
				if (Index < campaignsSavedataList.Count)
				{
					return campaignsSavedataList[Index];
				}
				return null;
			}
			set
			{
				if (Index < campaignsSavedataList.Count)
				{
					campaignsSavedataList[Index] = value;
				}
				else
				{
					campaignsSavedataList.Add(value);
				}
				Refresh();
			}
		}

		/// <summary>
		/// Replaces the list reference the window reads from, then redraws.
		/// </summary>
		public List<CampaignSavedata> CampaignsSavedataList { set { campaignsSavedataList = value; Refresh(); } }

		/// <summary>
		/// The Count+1 rows passed to the base reserve the "&lt;New&gt;" slot. The window is 500
		/// high with 100-pixel rows in one column.
		/// </summary>
		public WindowCampaignSavedataSelect(Game game, int x, int y,
										  	List<CampaignSavedata> campaignsSavedataList)
			: base(game, x, y, COLUMN_WIDTH, 500,
				   COLUMN_WIDTH, ROW_HEIGHT, 1, campaignsSavedataList.Count+1, 0) // Un espacio para "Nueva partida"
		{
			this.campaignsSavedataList = campaignsSavedataList;
			title = "SELECT DATA";
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			dungeonIcon = Game.Content.Load<Texture2D>(Paths.PICTURE + "dungeon");
			locationIcon = Game.Content.Load<Texture2D>(Paths.PICTURE + "location");
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int itemIndex)
		{
			// With one column, item 2 lands at colx 0 and coly 200.
			int col = itemIndex % ColumnCount;
			int colx = columnWidth * col;

			int row = itemIndex / ColumnCount;
			int coly = rowHeight * row;

			// Each rectangle is shifted right by indicatorSize, which leaves room for the
			// selection indicator left of the frame.
			Rectangle mapPreviewRect = new Rectangle(colx+indicatorSize+2, coly + 6, 176, 96);

			Rectangle campaignNameRect = new Rectangle(colx+indicatorSize + 180, coly + 6, 382, 24);

			Rectangle levelLabelRect = new Rectangle(colx+indicatorSize + 180, coly + 32, 78, 20);
			Rectangle campaignDifficultyRect = new Rectangle(colx+indicatorSize + 260, coly + 32, 118, 20);

			Rectangle dayLabelRect = new Rectangle(colx+indicatorSize + 180, coly + 54, 78, 20);
			Rectangle campaignDayRect = new Rectangle(colx+indicatorSize + 260, coly + 54, 98, 20);
			Rectangle locationIconRect = new Rectangle(colx+indicatorSize + 360, coly + 54, 20, 20);
			Rectangle locationsCountRect = new Rectangle(colx+indicatorSize + 382, coly + 54, 96, 20);
			Rectangle dungeonIconRect = new Rectangle(colx+indicatorSize + 480, coly + 54, 20, 20);
			Rectangle dungeonsCountRect = new Rectangle(colx+indicatorSize + 502, coly + 54, 96, 20);

			Rectangle saveTimeLabelRect = new Rectangle(colx+indicatorSize + 180, coly + 78, 78, 18);
			Rectangle saveTimeRect = new Rectangle(colx+indicatorSize + 260, coly + 78, columnWidth-indicatorSize-260-2, 18);			

			Rectangle completeRect = new Rectangle(colx+indicatorSize + 2, coly + 40, 176, 28);

			// The frame is blue only for the selected row while the window is active, and brown
			// otherwise.
			DrawFrame(spriteBatch, new Rectangle(colx+indicatorSize,coly,columnWidth-indicatorSize,rowHeight),
					  Active && (itemIndex == Index) ? skinTransparentBluePanel : skinTransparentBrownPanel);

			if (itemIndex < campaignsSavedataList.Count)
			{
				CampaignSavedata savedata = campaignsSavedataList[itemIndex];
				LocationData ld = ((Hartacon)Game).db.LocationData(savedata.homeLocationId);
				// The preview uses stage 0 of the save's home location, so that location needs at
				// least one stage.
				StageData sd = ld.stages[0];

				// Preview del mapa donde comienza la campaña:
				Texture2D mapPreview = ((Hartacon)Game).db.MapPreview(sd.mapId);
				spriteBatch.Draw(mapPreview, mapPreviewRect, mapPreview.Bounds,Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, ICON_LAYER);

				Color titleColor = (itemIndex == Index) ? selectedTextColor : textColor;

				DrawText(spriteBatch, titleFont, savedata.party.name, campaignNameRect, titleColor, textBorderColor, TEXT_LAYER);

				DrawText(spriteBatch, systemFont, "Level", levelLabelRect, systemColor, textBorderColor, TEXT_LAYER);
				// savedata.difficulty indexes this array directly, so it must be 0, 1 or 2.
				string[] difficutyTexts = { "EASY", "MEDIUM", "HARD" };
				DrawText(spriteBatch, titleFont, difficutyTexts[savedata.difficulty], campaignDifficultyRect, textColor, textBorderColor, TEXT_LAYER);

				DrawText(spriteBatch, systemFont, "Day", dayLabelRect, systemColor, textBorderColor, TEXT_LAYER);
				DrawText(spriteBatch, titleFont, savedata.day.ToString(), campaignDayRect, textColor, textBorderColor, TEXT_LAYER);

				spriteBatch.Draw(locationIcon, locationIconRect, locationIcon.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.000002f);
				// sb is shared, so it is cleared before each use. It builds text such as "3/10"
				// for completed over total.
				sb.Length = 0;
				sb.AppendNumber(savedata.CompletedLocationsCount);
				sb.Append("/");
				sb.AppendNumber(savedata.LocationsCount);
				DrawText(spriteBatch, titleFont, sb.ToString(), locationsCountRect, textColor, textBorderColor, TEXT_LAYER);

				spriteBatch.Draw(dungeonIcon, dungeonIconRect, dungeonIcon.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.000002f);
				sb.Length = 0;
				sb.AppendNumber(savedata.CompletedDungeonsCount);
				sb.Append("/");
				sb.AppendNumber(savedata.DungeonsCount);
				DrawText(spriteBatch, titleFont, sb.ToString(), dungeonsCountRect, textColor, textBorderColor, TEXT_LAYER);

				DrawText(spriteBatch, systemFont, "Saved", saveTimeLabelRect, systemColor, textBorderColor, TEXT_LAYER);
				DrawText(spriteBatch, font, savedata.saveTime.ToString(), saveTimeRect, textColor, textBorderColor, TEXT_LAYER);

				if (savedata.complete)
				{
					// "<Complete>" is centered over the map preview area at layer 0.2f.
					DrawText(spriteBatch, titleFont, "<Complete>", completeRect, systemColor, textBorderColor, 0.2f, TextAlign.Center);
				}
			}
			else
			{
				// The "<New>" row has no save data, so only centered text spans the full row
				// width.
				Rectangle campaignNameRect2 = new Rectangle(colx + indicatorSize, coly + 38, columnWidth - indicatorSize, 24);
				Color titleColor = (itemIndex == Index) ? selectedTextColor : textColor;
				DrawText(spriteBatch, titleFont, "<New>", campaignNameRect2, titleColor, textBorderColor, TEXT_LAYER, TextAlign.Center);
			}
		}

		protected override int ItemCount()
		{
			// Matches the Count+1 rows given to the base constructor, so the "<New>" row stays
			// selectable.
			return campaignsSavedataList.Count+1;
		}
	}
}

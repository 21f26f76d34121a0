/*
 * Shows one party slot for battle setup. The header holds the party name, player name, alliance
 * flag and control icon, and below it comes a list of characters with face, name, class and level.
 * Assigning PartyBattleInfo resets the row count and selection and rebuilds the render target.
 * When buttonsOn is set, the header draws two hotspot icons that turn blue under the mouse and
 * pulse otherwise. UpdateInput sets flags when those same screen rectangles are left-clicked, and
 * the owner reads them through AllianceClick and ControlClick.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PrineFen;

namespace PrineFen
{
	class WindowPartyBattleInfo : WindowSelectable
	{
		private PartyBattleInfo partyBattleInfo;
		private bool allianceClick;
		private bool controlClick;

		protected Texture2D y;
		protected Texture2D dUpDown;

		public bool buttonsOn;

		public PartyBattleInfo PartyBattleInfo
		{
			set {
				partyBattleInfo = value;
				// An empty slot gets zero rows and keeps its previous Index; only a slot with a
				// party resets the selection to the first character.
				this.rows = partyBattleInfo.party != null ? partyBattleInfo.party.characters.Count : 0;
				if (partyBattleInfo.party != null) this.Index = 0;
				NewRenderTarget();
				Refresh();
			}
		}

		public Character Character
		{
			get {
				// Dereferences party with no null check, so callers read this only when the slot
				// holds a party with a character at Index.
				return partyBattleInfo.party.characters[this.Index];
			}
		}

		/// <summary>
		/// Builds a window 180 wide and 288 tall (24+240+24) with 48-pixel rows, one row per
		/// character, and a 96-pixel header; an empty slot gets 0 rows.
		/// </summary>
		public WindowPartyBattleInfo(
			Game game, int x, int y,
			PartyBattleInfo slotInfo)
			: base(game, x, y, 180, 24+240+24, 180, 48, 1, slotInfo.party != null ? slotInfo.party.characters.Count : 0, 96)
		{
			partyBattleInfo = slotInfo;
			indicatorSize = 24;

			HideCursor();
			HideIndicatorWhenNotActive();

			this.Opacity = 0;
		}

		protected override void LoadContent()
		{
			base.LoadContent();

			// Loads four flags, so allianceId must be 0..3 when the header draws. The asset names
			// count from 1, hence i + 1.
			allianceFlags = new Texture2D[4];
			for (int i = 0; i < 4; i++) {
				allianceFlags[i] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-" + (i + 1) + "-small");
			}
			y = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-Y-icon");
			dUpDown = Game.Content.Load<Texture2D>("Resources/Pictures/DUpDown");
		}

		#region Drawing

		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
			if (partyBattleInfo.party != null) {
				Rectangle rect;
				rect = new Rectangle(12, 36, 100, 24);
				DrawText(spriteBatch, this.font, partyBattleInfo.party.name, rect, Window.textColor, Window.textBorderColor, 0.1F);

				rect = new Rectangle(12, 60, 100, 20);
				DrawText(spriteBatch, this.font, partyBattleInfo.player.Username, rect, Window.textColor, Window.textBorderColor, 0.1F);

				rect = new Rectangle(135, 0, 45, 60);
				spriteBatch.Draw(allianceFlags[partyBattleInfo.allianceId], rect,
					new Rectangle?(allianceFlags[partyBattleInfo.allianceId].Bounds),
					Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.1F);

				Rectangle rectPlayerControl = new Rectangle(12, 0, 36, 36);

				// Picks the icon by control type; a PartyControl value not listed here draws no
				// icon.
				switch (partyBattleInfo.party.partyControl) {
					case PartyControl.Player1:
						spriteBatch.Draw(local[0], rectPlayerControl,
							new Rectangle?(local[0].Bounds),
							Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					break;

					case PartyControl.Player2:
						spriteBatch.Draw(local[1], rectPlayerControl,
							new Rectangle?(local[1].Bounds),
							Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					break;

					case PartyControl.Player3:
						spriteBatch.Draw(local[2], rectPlayerControl,
							new Rectangle?(local[2].Bounds),
							Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					break;

					case PartyControl.Player4:
						spriteBatch.Draw(local[3], rectPlayerControl,
							new Rectangle?(local[3].Bounds),
							Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					break;

					case PartyControl.AI:
						spriteBatch.Draw(AI, rectPlayerControl,
							new Rectangle?(AI.Bounds),
							Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					break;

					case PartyControl.Remote:
						spriteBatch.Draw(remote, rectPlayerControl,
							new Rectangle?(remote.Bounds),
							Color.White, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					break;
				}

				// Button Control.
				if (buttonsOn) {
					Color color = Color.White;

					rect = new Rectangle(52, 4, 28, 28);
					// rect places the icon inside the header, while rectControl is the matching
					// screen rectangle used for hover. UpdateInput builds the same rectangle for
					// clicks, so the two must change together.
					Rectangle rectControl = new Rectangle(position.X+24+48+4, position.Y+24+4, 28, 28);
					if (Utils.IsInside(rectControl, Input.MousePosition())) {
						spriteBatch.Draw(dUpDown, rect,
							new Rectangle?(dUpDown.Bounds),
							Color.DodgerBlue, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					} else {
						// Alpha is 191 plus 64 times oscillator. For example, oscillator 0.5 gives
						// 223 and -1 gives 127, which makes the icon pulse.
						color.A = (byte)(191 + 64 * oscillator);
						spriteBatch.Draw(dUpDown, rect,
							new Rectangle?(dUpDown.Bounds),
							color, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					}

					// Button Alliance.
					rect = new Rectangle(145, 60, 24, 24);
					// The offset 135 + 10 puts the hotspot over the alliance button drawn at x 145
					// in the header, matching the rect above.
					Rectangle rectAlliance = new Rectangle(position.X+24+135+10, position.Y+24+60, 24, 24);
					if (Utils.IsInside(rectAlliance, Input.MousePosition())) {
						spriteBatch.Draw(y, rect,
							new Rectangle?(y.Bounds),
							Color.DodgerBlue, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					} else {
						color.A = (byte)(191 + 64 * oscillator);
						spriteBatch.Draw(y, rect,
							new Rectangle?(y.Bounds),
							color, 0F, Vector2.Zero, SpriteEffects.None, 0.15F);
					}
				}
			}
		}

		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			var character = partyBattleInfo.party.characters[i];

			// With one column, x stays 0 and y is i × rowHeight; the third character (i = 2) sits
			// at 96 with 48-pixel rows.
			int x = i % this.columns * columnWidth;
			int y = i / this.columns * rowHeight;

			Rectangle rectFace = new Rectangle(x + 24, y, 40, 40);
			Rectangle rectName = new Rectangle(x + 66, y + 2, 108, 18);
			Rectangle rectDetails = new Rectangle(x + 66, y + 22, 108, 16);

			Color color = Color.White;
			// Characters not selected for battle get their face drawn at alpha 128 and their text
			// in disabledColor128.
			color.A = (byte) (character.selectedForBattle ? 255 : 128);

			Rectangle SourceRect = new Rectangle(0,0,character.Face.Width,character.Face.Height);
			spriteBatch.Draw(character.Face, rectFace,
				new Rectangle?(SourceRect),
				color, 0F, Vector2.Zero, SpriteEffects.None, 0.1F);

			color = character.selectedForBattle ? Window.textColor : disabledColor128;

			DrawText(spriteBatch, this.font, character.name, rectName, color, Window.textBorderColor, 0.1F);
			DrawText(spriteBatch, this.font, character.characterClass.name+" Lv."+character.level, rectDetails, color, Window.textBorderColor, 0.1F);
		}

		#endregion

		protected override int ItemCount()
		{
			return partyBattleInfo.party != null ? partyBattleInfo.party.characters.Count : 0;
		}

		#region Input

		protected override void UpdateInput()
		{
			base.UpdateInput();

			// Both flags are cleared on every input update, so each stays true only until the next
			// update. Owners must read them before then.
			allianceClick = false;
			Rectangle rectAlliance = new Rectangle(position.X+24+135+10, position.Y+24+60, 24, 24);
			if (Input.MouseLeftClick() && Utils.IsInside(rectAlliance, Input.MousePosition())) {
				allianceClick = true;
			}

			controlClick = false;
			// Matches rectControl in DrawOnHeaderContents. The hit test is done even when
			// buttonsOn is false, though the icon is not drawn then.
			Rectangle rectControl = new Rectangle(position.X+24+48+4, position.Y+24+4, 28, 28);
			if (Input.MouseLeftClick() && Utils.IsInside(rectControl, Input.MousePosition())) {
				controlClick = true;
			}
		}

		public bool AllianceClick()
		{
			return allianceClick;
		}

		public bool ControlClick()
		{
			return controlClick;
		}

		#endregion
		
	}
}

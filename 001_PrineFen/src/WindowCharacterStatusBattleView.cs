/*
 * Draws a borderless battle-screen panel for one character. It shows name, alliance flag, face and
 * level, then HP and MP bars with their numbers, movement and speed, ten stats, elemental
 * affinities, state gauges and resistances, and equipped items with condition icons. Setting
 * Character stores the reference and calls Refresh. Each draw pass reads live values from that
 * character, so only the textures are kept between frames. LoadContent has to run before drawing,
 * because DrawOnContents indexes the bar textures and the three icon arrays that it fills.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace PrineFen
{
	class WindowCharacterStatusBattleView : Window
	{
		/// <summary>
		/// Character on display; while it is null, DrawOnContents draws only the blue frame and
		/// returns.
		/// </summary>
		Character character;
		Texture2D walk;
		Texture2D jump;
		Texture2D barHP;
		Texture2D barMP;
		Texture2D barBG;
		/// <summary>
		/// Each of these arrays holds five textures loaded from assets numbered 0 to 4, and the
		/// draw code picks one by a computed index, so that index must stay between 0 and 4.
		/// </summary>
		Texture2D[] stateFillIcons;
		Texture2D[] stateDefenseMiniIcons;
		Texture2D[] stateTurnsIcons;

		/// <summary>
		/// Write-only property: assigning a character swaps the displayed one and calls Refresh
		/// straight away.
		/// </summary>
		public Character Character
		{
			set
			{
				this.character = value;
				Refresh();
			}
		}
		
		/// <summary>
		/// The window has a fixed size of 416 by 238, and both opacities are zero, so the window
		/// skin and background are hidden and only the drawn contents show.
		/// </summary>
		public WindowCharacterStatusBattleView(Game game, int x, int y) : base(game, x, y, 416, 238)
		{
			this.title = "ACTIVE";
			this.skinOpacity = 0;
			this.backOpacity = 0;
		}

		protected override void LoadContent()
		{
			base.LoadContent();

			barHP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_hp");
			barMP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_mp");
			barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");
			walk = Game.Content.Load<Texture2D>("Resources/Pictures/walk");
			jump = Game.Content.Load<Texture2D>("Resources/Pictures/jump");
			// Asset names are the folder plus the index, for example
			// "Resources/Pictures/StateFill/3" for slot 3; the StateDefense names also put a "d"
			// before the index.
			stateFillIcons = new Texture2D[5];
			for (int i = 0; i < stateFillIcons.Length; i++){
				stateFillIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateFill/"+i);
			}
			stateDefenseMiniIcons = new Texture2D[5];
			for (int i = 0; i < stateDefenseMiniIcons.Length; i++){
				stateDefenseMiniIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateDefense/d"+i);
			}
			stateTurnsIcons = new Texture2D[5];
			for (int i = 0; i < stateTurnsIcons.Length; i++){
				stateTurnsIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateTurns/"+i);
			}
		}

		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			// The frame fills the whole inner area and is drawn before the null check, so an empty
			// window still shows its panel.
			Rectangle rectSection = new Rectangle(0, 0, innerWidth, innerHeight);
			DrawFrame(spriteBatch, rectSection, skinBluePanel);
			if(character == null)
				return;
			int x = 12, y = 12;
			Rectangle rectFlag = new Rectangle(x, y, 24, 24);
			Rectangle rectName = new Rectangle(x + 24 + 2, y, 96, 24);
			Rectangle rectFace = new Rectangle(x, y + 24, 48, 48);
			// The level box sits over the lower right of the face: it spans x 40 to 60 and y 52 to
			// 72, while the face spans x 12 to 60 and y 36 to 84.
			Rectangle rectLevel = new Rectangle(x + 24 + 4, y + 24 + 24 + 4, 20, 20);
			
			DrawText(spriteBatch, font, character.name, rectName, Window.textColor, Window.textBorderColor, 0.1f);
			spriteBatch.Draw(allianceFlags[character.party.alliance.id], rectFlag, allianceFlags[character.party.alliance.id].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			spriteBatch.Draw(character.Face, rectFace, character.Face.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			// The shared builder is reused for every number, so its Length is cleared first;
			// without that, each value would be appended to the previous text.
			sb.Length = 0;
			sb.AppendNumber(character.level);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rectLevel, Window.textColor, Window.textBorderColor, 0.15f, TextAlign.Right);
			
			x = 136; y = 12;
			Rectangle rectHP = new Rectangle(x, y, 90, 24);
			Rectangle rectMP = new Rectangle(x + 102, y, 90, 24);
			Rectangle bhp = rectHP;
			Rectangle bhpSource = barHP.Bounds;
			// Cropping the source width by the same HP ratio as the destination width shows the
			// left part of the bar texture without stretching it. For example, 30 of 120 HP on the
			// 90-pixel bar gives 90 × 0.25 = 22.5, which truncates to 22 pixels.
			bhpSource.Width = (int)((float)bhpSource.Width * ((float)character.HP/(float)character.MaxHP));
			// The bar uses the lower half of the 24-pixel row, 12 pixels high starting 10 pixels
			// down, while the HP number is drawn across the full row.
			bhp.Height /= 2;
			bhp.Y += 10;
			// The background, fill and number get layer depths of 0.04, 0.05 and 0.1.
			spriteBatch.Draw(barBG, bhp, barBG.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.04f);
			bhp.Width = (int)((float)bhp.Width * ((float)character.HP/(float)character.MaxHP));
			spriteBatch.Draw(barHP, bhp, bhpSource, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.05f);
			
			// Numbers of a dead character are drawn in the dimmed disabled colour instead of
			// orange or blue.
			Color numbers = character.IsDead ? disabledColor128 : Color.Orange;
			sb.Length = 0;
			sb.AppendNumber(character.HP);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rectHP, numbers, Window.textBorderColor, 0.1f, TextAlign.Right);
			Rectangle bmp = rectMP;
			Rectangle bmpSource = barMP.Bounds;
			// Same cropping as the HP bar; MaxMP of zero gives an empty bar.
			bmpSource.Width = character.MaxMP > 0 ? (int)((float)bmpSource.Width * ((float)character.MP/(float)character.MaxMP)) : 0;
			bmp.Height /= 2;
			bmp.Y += 10;
			spriteBatch.Draw(barBG, bmp, barBG.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.04f);
			bmp.Width = character.MaxMP > 0 ? (int)((float)bmp.Width * ((float)character.MP/(float)character.MaxMP)) : 0;
			spriteBatch.Draw(barMP, bmp, bmpSource, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.05f);
			numbers = character.IsDead ? disabledColor128 : Color.DeepSkyBlue;
			sb.Length = 0;
			sb.AppendNumber(character.MP);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rectMP, numbers, Window.textBorderColor, 0.1f, TextAlign.Right);
			
			// stats and statsNames are parallel arrays, so the same index pairs a value with its
			// label. The loops below take indices 0 to 2 and 3 to 5 for the lower block, and 6 to
			// 7 and 8 to 9 for the middle block.
			int[] stats = {
				character.Strength, character.Intelligence, character.Accuracy, character.Dexterity, character.Vitality,
				character.Resist, character.Attack, character.Evasion, character.PDef, character.MDef
			};
			// The first six labels are STAT_SHORT_NAMES entries 2 to 7, in the same order as the
			// first six stats; the last four labels are written out here.
			string[] statsNames = {
				GameValues.STAT_SHORT_NAMES[2], GameValues.STAT_SHORT_NAMES[3], GameValues.STAT_SHORT_NAMES[4],
				GameValues.STAT_SHORT_NAMES[5], GameValues.STAT_SHORT_NAMES[6], GameValues.STAT_SHORT_NAMES[7],
				"ATK", "EVA", "PDEF", "MDEF"
			};
			
			x = 12; y = 86;
			
			// This divider runs the full inner width, leaving a 12-pixel margin on each side.
			spriteBatch.Draw(pixel, new Rectangle(x, y, innerWidth - 2*x, 1), new Rectangle(0, 0, 1, 1), systemColor, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y += 2;
			Rectangle rectMoveIcon = new Rectangle(x, y, 18, 18);
			Rectangle rectMove = new Rectangle(x + 20, y, 18, 18);
			Rectangle rectJumpIcon = new Rectangle(x + 20 + 32, y, 18, 18);
			Rectangle rectJump = new Rectangle(x + 20 + 32 + 20, y, 18, 18);
			spriteBatch.Draw(walk, rectMoveIcon, walk.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			spriteBatch.Draw(jump, rectJumpIcon, (jump as Texture2D).Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			sb.Length = 0;
			sb.AppendNumber(character.WalkRange);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rectMove, Color.LightGoldenrodYellow, Window.textBorderColor, 0.1f, TextAlign.Right);
			sb.Length = 0;
			sb.AppendNumber(character.Jump);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rectJump, Color.LightSteelBlue, Window.textBorderColor, 0.1f, TextAlign.Right);
			
			// Speed goes in the second column at x 114, the same offset that the right-hand stat
			// columns use.
			x = 12 + 102;
			Rectangle rectSpeedName = new Rectangle(x, y, 32, 18);
			Rectangle rectSpeed = new Rectangle(x + 32 + 4, y, 54, 18);
			DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[8], rectSpeedName, systemColor, systemBorderColor, 0.1f);
			sb.Length = 0;
			sb.AppendNumber(character.Speed);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rectSpeed, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			
			// The base stats start below the attack and defence block: that block begins at 106 +
			// 2 = 108 and holds two 18-pixel rows, so it ends at 144. The blocks are drawn in a
			// different order from how they are stacked on screen.
			x = 12; y = 144;
			
			spriteBatch.Draw(pixel, new Rectangle(x, y, 192, 1), new Rectangle(0, 0, 1, 1), systemColor, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y += 2;
			Rectangle rectLine1 = new Rectangle(x, y, 32, 18);
			Rectangle rectValue1 = new Rectangle(x + 32 + 4, y, 54, 18);
			for(int i = 0; i < 3; i++)
			{
				DrawText(spriteBatch, systemFont, statsNames[i], rectLine1, systemColor, systemBorderColor, 0.1f);
				sb.Length = 0;
				sb.AppendNumber(stats[i]);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rectValue1, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				rectLine1.Y += 18;
				rectValue1.Y += 18;
			}
			x = 12 + 102;
			rectLine1 = new Rectangle(x, y, 32, 18);
			rectValue1 = new Rectangle(x + 32 + 4, y, 54, 18);
			for(int i = 3; i < 6; i++)
			{
				DrawText(spriteBatch, systemFont, statsNames[i], rectLine1, systemColor, systemBorderColor, 0.1f);
				sb.Length = 0;
				sb.AppendNumber(stats[i]);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rectValue1, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				rectLine1.Y += 18;
				rectValue1.Y += 18;
			}
			
			x = 12; y = 106;
			
			spriteBatch.Draw(pixel, new Rectangle(x, y, 192, 1), new Rectangle(0, 0, 1, 1), systemColor, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y += 2;
			rectLine1 = new Rectangle(x, y, 32, 18);
			rectValue1 = new Rectangle(x + 32 + 4, y, 54, 18);
			for(int i = 6; i < 8; i++)
			{
				DrawText(spriteBatch, systemFont, statsNames[i], rectLine1, systemColor, systemBorderColor, 0.1f);
				sb.Length = 0;
				sb.AppendNumber(stats[i]);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rectValue1, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				rectLine1.Y += 18;
				rectValue1.Y += 18;
			}
			x = 12 + 102;
			rectLine1 = new Rectangle(x, y, 32, 18);
			rectValue1 = new Rectangle(x + 32 + 4, y, 54, 18);
			for(int i = 8; i < 10; i++)
			{
				DrawText(spriteBatch, systemFont, statsNames[i], rectLine1, systemColor, systemBorderColor, 0.1f);
				sb.Length = 0;
				sb.AppendNumber(stats[i]);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rectValue1, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				rectLine1.Y += 18;
				rectValue1.Y += 18;
			}
			
			// affinity
			x = 212; y = 12 + 76;
			int xx, yy;
			Rectangle rectIcon, rectValue;
			Color statusColor;
			int area = 0;
			// Elements are laid out four per row in cells 48 wide and 24 high. For example, the
			// seventh element (area 6) lands at x 212 + 2 × 48 = 308 and y 88 + 24 = 112.
			foreach(ElementData ed in ((Hartacon)Game).db.elements)
			{
				xx = x + (area%4) * 48;
				yy = y + (area/4) * 24;
				rectIcon = new Rectangle(xx, yy, 24, 24);
				spriteBatch.Draw(ed.icon, rectIcon, ed.icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				rectValue = new Rectangle(xx + 24, yy, 22, 16);
				// The colour comes from the sign of the damage factor, but the number shows the
				// absolute affinity. So a negative factor appears as a green number with no minus
				// sign.
				statusColor = character.ElementalDamageFactor(ed.element) >= 0 ? Color.White : Color.LightGreen;
				sb.Length = 0;
				sb.AppendNumber(Math.Abs(character.ElementalAffinity(ed.element)));
				DrawText(spriteBatch, numbersFont, sb.ToString(), rectValue, statusColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				area++;
			}
			
			// states
			x = 212; y = 12 + 124;
			spriteBatch.Draw(pixel, new Rectangle(x, y, 192, 1), new Rectangle(0, 0, 1, 1), systemColor, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y += 2;
			area = 0;
			// States use the same four-column grid as the elements, starting under the divider at
			// y 138.
			foreach(StateData ed in ((Hartacon)Game).db.states)
			{
				xx = x + (area%4) * 48;
				yy = y + (area/4) * 24;
				rectIcon = new Rectangle(xx, yy, 24, 24);
				// Two small icons are stacked to the right of each state icon: the turn or fill
				// gauge is raised by 4 pixels, and the resistance icon is lowered by 6.
				rectValue = new Rectangle(xx + 24, yy - 4, 20, 24);
				Rectangle rectValue2 = new Rectangle(xx + 24, yy + 6, 20, 24);
				spriteBatch.Draw(ed.icon, rectIcon, ed.icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				// For an active state, the turns icon index is duration − turns + 1, capped at the
				// last slot; for example, duration 3 with turns 1 gives index 3. For an inactive
				// state, the value from GetStateFill is used directly as the index.
				if(character.battleStatus.IsStateActive(ed.id))
				{
					State state= character.battleStatus.GetActiveState(ed.id);
					spriteBatch.Draw(stateTurnsIcons[Math.Min(stateTurnsIcons.Length-1, ((Hartacon)Game).db.StateData(state.id).duration - state.turns + 1)], rectValue, stateTurnsIcons[0].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				}
				else
					spriteBatch.Draw(stateFillIcons[character.battleStatus.GetStateFill(ed.id)], rectValue, stateFillIcons[0].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				// StateResistance is used directly as an array index, so it has to fall between 0
				// and 4.
				spriteBatch.Draw(stateDefenseMiniIcons[character.StateResistance(ed.id)], rectValue2, stateDefenseMiniIcons[0].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				area++;
			}
			
			// equipment
			x = 12; y = 198;
			spriteBatch.Draw(pixel, new Rectangle(x, y, 192, 1), new Rectangle(0, 0, 1, 1), systemColor, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y = y + 2;
			// Slots are laid out left to right from x 12, 24 pixels apart. An empty slot still
			// moves x forward, which leaves a gap where its icon would be.
			foreach(EquipmentSlot chEquipmentSlot in character.equipmentSlots)
			{
				rectIcon = new Rectangle(x, y, 24, 24);
				Rectangle rectCondition = new Rectangle(x+2, y+12, 20, 20);
				if(chEquipmentSlot.equippedObject != null)
				{
					// This source rectangle covers the whole item icon.
					Rectangle rectIconSource=new Rectangle(0, 0, chEquipmentSlot.equippedObject.Icon.Width,chEquipmentSlot.equippedObject.Icon.Height);
					spriteBatch.Draw(chEquipmentSlot.equippedObject.Icon, rectIcon, rectIconSource, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
					// The condition icon is drawn at depth 0.15, overlapping the lower part of the
					// item icon, and it is picked from equipHealthIcons by the item's health
					// value.
					spriteBatch.Draw(equipHealthIcons[chEquipmentSlot.equippedObject.health], rectCondition, equipHealthIcons[0].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.15f);
				}
				x += 24;
			}
		}
	}
}

/*
 * Draws a status sheet for one character inside a 27-by-13-tile window, laid out as three 9-tile
 * columns of framed panels: portrait, info, life stats, movement, battle stats, elemental
 * affinity, and either equipment or skills with ailment resistance. DrawOnContents reads stats,
 * ranks, equipment and affinities from the character on every draw. Only the list of implicit
 * skills is cached, and it is rebuilt whenever a different character is assigned through the
 * Character property. SwitchDetails flips which right-column view is shown and plays a sound.
 * LoadContent must run before the first draw, because the movement panel uses the walk and jump
 * textures it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
	internal class WindowRecruitInfo : Window
	{
		/// <summary>
		/// Picks the right-column layout: one tall equipment frame, or a skills frame stacked above
		/// an ailment-resistance frame.
		/// </summary>
		private enum StatusViewMode
		{
			Equipment,
			Skills
		}
		
		private Character character;
		private Party party;
		/// <summary>
		/// Icon drawn beside the walk range in the movement panel; null until LoadContent runs.
		/// </summary>
		private Texture2D walk;
		/// <summary>
		/// Icon drawn beside the jump value in the movement panel; null until LoadContent runs.
		/// </summary>
		private Texture2D jump;
		
		/// <summary>
		/// Skill data for the character's implicit skill ids, resolved through the game's database
		/// when the character is set, so drawing needs no lookups.
		/// </summary>
		private List<ValsaRel.SkillData> skills;
		/// <summary>
		/// Starts as Equipment in the constructor and changes only through SwitchDetails.
		/// </summary>
		private StatusViewMode statusViewMode;
		
		public Character Character
		{
			get
			{
				return this.character;
			}
			set
			{
				// Assigning the character that is already shown skips the skill rebuild and the
				// Refresh call.
				if (this.character != value)
				{
					this.character = value;
					// A new list replaces the old one, so skills from the previous character never
					// mix with the new character's.
					this.skills = new List<ValsaRel.SkillData>();
					for (int i = 0; i < character.SkillIds(ValsaRel.SkillCategory.Implicit).Count; i++)
						this.skills.Add( ((Hartacon)Game).db.SkillData(character.SkillIds(ValsaRel.SkillCategory.Implicit)[i]) );
					// Refresh runs only after the skill list is rebuilt, so the refreshed contents
					// see the new character's skills.
					this.Refresh();
				}
			}
		}

		/// <summary>
		/// The constructor fills the fields directly instead of going through the Character setter,
		/// so no Refresh happens at construction.
		/// </summary>
		public WindowRecruitInfo(Microsoft.Xna.Framework.Game game, int x, int y, Character character, Party party) : base(game, x, y, 27 * Window.TILE, 13 * Window.TILE)
		{
			this.title = "STATUS";
			this.party = party;
			this.character = character;
			this.skills = new List<ValsaRel.SkillData>();
			// SkillIds is called again on every pass, both for the loop bound and for the element,
			// and each id is mapped to its SkillData in the order the ids are returned.
			for (int i = 0; i < character.SkillIds(ValsaRel.SkillCategory.Implicit).Count; i++)
				this.skills.Add( ((Hartacon)Game).db.SkillData(character.SkillIds(ValsaRel.SkillCategory.Implicit)[i]) );
			this.statusViewMode = StatusViewMode.Equipment;
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			// Content paths are relative to the game's content root.
			this.walk = Game.Content.Load<Texture2D>("Resources/Pictures/walk");
			this.jump = Game.Content.Load<Texture2D>("Resources/Pictures/jump");
		}
		
		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			// The left column puts the 3-tile info frame above a 10-tile portrait area starting 3
			// tiles down. The middle column stacks movement, life stats and battle stats. The
			// right column holds the 10-tile equipment frame, or the 6-tile skills frame above the
			// 4-tile resistance frame, with the elemental frame below at 10 tiles down either way.
			Rectangle rectangle00 = new Rectangle(0, 2 + 3*TILE, 9 * Window.TILE, 10 * Window.TILE);
			Rectangle rectangle10 = new Rectangle(0, 2, 9 * Window.TILE, 3 * Window.TILE);
			Rectangle rectangle20 = new Rectangle(9 * Window.TILE, 2, 9 * Window.TILE, 3 * Window.TILE);
			Rectangle rectangle31 = new Rectangle(9 * Window.TILE, 2 + 3*TILE, 9 * Window.TILE, 3 * Window.TILE);
			Rectangle rectangle41 = new Rectangle(9 * Window.TILE, 2 + 6*TILE, 9 * Window.TILE, 7 * Window.TILE);
			Rectangle rectangle32 = new Rectangle(18 * Window.TILE, 2, 9 * Window.TILE, 6 * Window.TILE);
			Rectangle rectangle42 = new Rectangle(18 * Window.TILE, 2 + 6*TILE, 9 * Window.TILE, 4 * Window.TILE);
			Rectangle rectangle43 = new Rectangle(18 * Window.TILE, 2 + 10*TILE, 9 * Window.TILE, 3 * Window.TILE);
			Rectangle rectangle33 = new Rectangle(18 * Window.TILE, 2, 9 * Window.TILE, 10 * Window.TILE);			

			//Portrait
			spriteBatch.Draw(character.characterClass.portrait, rectangle00, new Rectangle?(character.characterClass.portrait.Bounds), Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			
			//Info
			DrawFrame(spriteBatch, rectangle10, skinTransparentBrownPanel);
			
			//Life Stats
			DrawFrame(spriteBatch, rectangle31, skinTransparentBrownPanel);
			
			//Movement
			DrawFrame(spriteBatch, rectangle20, skinTransparentBrownPanel);
			
			//Battle Stats
			DrawFrame(spriteBatch, rectangle41, skinTransparentBrownPanel);

			//Elemental Affinity
			DrawFrame(spriteBatch, rectangle43, skinTransparentBrownPanel);

			//Equipment, or Skills and Status Ailment Resistance
			if (this.statusViewMode == StatusViewMode.Equipment)
			{
				// In equipment mode the single frame covers the same space as the skills and
				// resistance frames together.
				DrawFrame(spriteBatch, rectangle33, skinTransparentBrownPanel);
			}
			else
			{
				DrawFrame(spriteBatch, rectangle32, skinTransparentBrownPanel);
				DrawFrame(spriteBatch, rectangle42, skinTransparentBrownPanel);
			}
			
			// Index layout shared by the three arrays below and the drawing loops: 0–1 HP and MP,
			// 2–7 the battle stats, 8 speed, 9 walk range, 10 jump.
			int[] normalStats = new int[] {
				character.MaxHP, character.MaxMP, character.Strength, character.Intelligence, character.Accuracy, character.Dexterity, character.Vitality, character.Resist, character.Speed, character.WalkRange, character.Jump
			};
			
			// rankBonus*maxStat/(class max stat + rankBonus)
			float[] statBonuses = new float[] {
				character.maxHpRankBonus*character.MaxHP/(character.characterClass.maxHp + character.maxHpRankBonus),
				character.maxMpRankBonus*character.MaxMP/(character.characterClass.maxMp + character.maxMpRankBonus),
				character.strengthRankBonus*character.Strength/(character.characterClass.strength + character.strengthRankBonus),
				character.intelligenceRankBonus*character.Intelligence/(character.characterClass.intelligence + character.intelligenceRankBonus),
				character.accuracyRankBonus*character.Accuracy/(character.characterClass.accuracy + character.accuracyRankBonus),
				character.dexterityRankBonus*character.Dexterity/(character.characterClass.dexterity + character.dexterityRankBonus),
				character.vitalityRankBonus*character.Vitality/(character.characterClass.vitality + character.vitalityRankBonus),
				character.resistRankBonus*character.Resist/(character.characterClass.resist + character.resistRankBonus),
				character.speedRankBonus*character.Speed/(character.characterClass.speed + character.speedRankBonus), 0f, 0f
			};
			
			// Walk and jump have no class rank, so indices 9 and 10 hold empty strings only to
			// keep the array aligned; no loop reads them.
			string[] statusRanks = new string[] {
				character.characterClass.maxHpRank, character.characterClass.maxMpRank, character.characterClass.strengthRank, character.characterClass.intelligenceRank,
				character.characterClass.accuracyRank, character.characterClass.dexterityRank, character.characterClass.vitalityRank, character.characterClass.resistRank,
				character.characterClass.speedRank, "", ""
			};
			
			// Every class rank that is drawn must be one of these keys, because the dictionary
			// indexer throws for any other string.
			Dictionary<string, Color> colorForRank = new Dictionary<string, Color> {
				{"A", Color.Tomato},
				{"B", Color.PaleGreen},
				{"C", Color.LightBlue},
				{"D", Color.Thistle},
				{"E", Color.DarkViolet}
			};
			
			//Life Stats
			int x = rectangle31.X+12;
			int y = rectangle31.Y+12;
			// Each panel title sits 12 px left of and 14 px above the content origin, so it lines
			// up with the frame's top-left edge.
			Rectangle rectLifeStatsTitle = new Rectangle(x-12, y-14, 120, 14);
			DrawText(spriteBatch, systemFont, "Life Stats", rectLifeStatsTitle, systemColor, Window.textBorderColor, 0.1f);
			
            // Row columns: the name starts at x, the bonus is right-aligned ending at x+100, the
            // value is right-aligned ending at x+156, and the rank is right-aligned ending at
            // x+192. The name box is shifted 2 px down to line up with the taller value text.
            Rectangle rectangleNameLifeStats       = new Rectangle(x, y+2, 60, 18);
            Rectangle rectangleBonusNameLifeStats  = new Rectangle(x+60, y, 40, 18);
            Rectangle rectangleStatLifeStats       = new Rectangle(x+60, y, 96, 24);
            Rectangle rectangleStatusRankLifeStats = new Rectangle(x+156, y, 36, 24);
			
			for (int statLifeIndex = 0; statLifeIndex < 2; statLifeIndex++)
			{
				DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[statLifeIndex], rectangleNameLifeStats, systemColor, systemBorderColor, 0.1f);
				
				Color barColor = textColor;
				// The bonus is cut to an int before the test, so a bonus below 1 (for example 0.8)
				// shows no "+" text and leaves the color unchanged.
				if ((int)statBonuses[statLifeIndex] > 0)
				{
					// The tint scales with the bonus's share of the stat. With a bonus of 30 on a
					// stat of 100, the ratio is 0.3, so 240 is subtracted from blue and 1200 ×
					// (0.3 − 0.15) = 180 from green; below a 0.15 ratio green stays untouched.
					barColor.B -= (byte)(800f*statBonuses[statLifeIndex]/normalStats[statLifeIndex]);
					barColor.G -= (byte)(1200d*Math.Max(0d, statBonuses[statLifeIndex]/normalStats[statLifeIndex] - 0.15));
					DrawText(spriteBatch, numbersFont, "+"+((int)statBonuses[statLifeIndex]), rectangleBonusNameLifeStats, barColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				// In this panel the value itself keeps the plain text color; only the "+bonus"
				// text uses the tint.
				DrawText(spriteBatch, numbersFont, normalStats[statLifeIndex].ToString(), rectangleStatLifeStats, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				DrawText(spriteBatch, font, statusRanks[statLifeIndex], rectangleStatusRankLifeStats, colorForRank[statusRanks[statLifeIndex]], Window.textBorderColor, 0.1f, TextAlign.Right);
				
				rectangleNameLifeStats.Y += 24;
				rectangleBonusNameLifeStats.Y += 24;
				rectangleStatLifeStats.Y += 24;
				rectangleStatusRankLifeStats.Y += 24;
			}
			
			//Movement Stats
			x = rectangle20.X+12;
			// The movement panel has two rows: walk and jump icons with their values first, then a
			// speed row 24 px lower.
			y = rectangle20.Y+12;
			Rectangle rectMovementStatsTitle = new Rectangle(x-12, y-14, 120, 14);
			DrawText(spriteBatch, systemFont, "Movement Stats", rectMovementStatsTitle, systemColor, Window.textBorderColor, 0.1f);
			
			Rectangle rectangleMoveIcon = new Rectangle(x, y, 24, 24);
			Rectangle rectangleWalkStat = new Rectangle(x+26, y, 18, 24);
			Rectangle rectangleJumpIcon = new Rectangle(x+54, y, 24, 24);
			Rectangle rectangleJumpStat = new Rectangle(x+54+26, y, 18, 24);
			
			spriteBatch.Draw(walk, rectangleMoveIcon, new Rectangle?(walk.Bounds), Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			// Index 9 holds the walk range and index 10 the jump, as laid out in normalStats.
			DrawText(spriteBatch, numbersFont, normalStats[9].ToString(), rectangleWalkStat, Color.LightGoldenrodYellow, Window.textBorderColor, 0.1f, TextAlign.Right);

			spriteBatch.Draw(jump, rectangleJumpIcon, new Rectangle?(jump.Bounds), Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			DrawText(spriteBatch, numbersFont, normalStats[10].ToString(), rectangleJumpStat, Color.LightSteelBlue, Window.textBorderColor, 0.1f, TextAlign.Right);

			Rectangle rectangleNameMovementStats       = new Rectangle(x, y+24+2, 60, 18);
			Rectangle rectangleBonusNameMovementStats  = new Rectangle(x+60, y+24, 40, 18);
			Rectangle rectangleStatMovementStats       = new Rectangle(x+60, y+24, 96, 24);
			Rectangle rectangleStatusRankMovementStats = new Rectangle(x+156, y+24, 36, 24);
				
			// Speed is drawn here rather than in the battle loop, which stops at index 7.
			DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[8], rectangleNameMovementStats, systemColor, systemBorderColor, 0.1f);
			
			Color speedBarColor = textColor;
			if ((int)statBonuses[8] > 0)
			{
				speedBarColor.B -= (byte)(800f*statBonuses[8]/normalStats[8]);
				speedBarColor.G -= (byte)(1200d*Math.Max(0d, statBonuses[8]/normalStats[8] - 0.15));
				DrawText(spriteBatch, numbersFont, "+"+((int)statBonuses[8]), rectangleBonusNameMovementStats, speedBarColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			// Unlike the life stats, the speed value shares the tinted color with its bonus text.
			DrawText(spriteBatch, numbersFont, normalStats[8].ToString(), rectangleStatMovementStats, speedBarColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			// The color variable is reused for the rank letter once the value has been drawn.
			speedBarColor = colorForRank[statusRanks[8]];
			DrawText(spriteBatch, font, statusRanks[8], rectangleStatusRankMovementStats, speedBarColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			
			//Battle Stats
			x = rectangle41.X+12;
			y = rectangle41.Y+12;
			Rectangle rectDefenseStatsTitle = new Rectangle(x-12,y-14, 120, 14);
			DrawText(spriteBatch, systemFont, "Battle Stats", rectDefenseStatsTitle, systemColor, Window.textBorderColor, 0.1f);

            Rectangle rectangleNameBattleStats       = new Rectangle(x, y+2, 60, 18);
            Rectangle rectangleBonusNameBattleStats  = new Rectangle(x+60, y, 40, 18);
            Rectangle rectangleStatBattleStats       = new Rectangle(x+60, y, 96, 24);
            Rectangle rectangleStatusRankBattleStats = new Rectangle(x+156, y, 36, 24);
			
			// Indices 2 through 7 give six battle-stat rows, each 24 px below the previous one.
			for (int statBattleIndex = 2; statBattleIndex < 8; statBattleIndex++)
			{
				DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[statBattleIndex], rectangleNameBattleStats, systemColor, systemBorderColor, 0.1f);
				
				Color battleStatColor = textColor;
				if ((int)statBonuses[statBattleIndex] > 0)
				{
					battleStatColor.B -= (byte)(800f*statBonuses[statBattleIndex]/normalStats[statBattleIndex]);
					battleStatColor.G -= (byte)(1200d*Math.Max(0d, statBonuses[statBattleIndex]/normalStats[statBattleIndex] - 0.15));
					DrawText(spriteBatch, numbersFont, "+"+((int)statBonuses[statBattleIndex]), rectangleBonusNameBattleStats, battleStatColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				// The battle value uses the same tint as its bonus, so a stat with no qualifying
				// bonus stays in textColor.
				DrawText(spriteBatch, numbersFont, normalStats[statBattleIndex].ToString(), rectangleStatBattleStats, battleStatColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				
				battleStatColor = colorForRank[statusRanks[statBattleIndex]];
				DrawText(spriteBatch, font, statusRanks[statBattleIndex], rectangleStatusRankBattleStats, battleStatColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				
				rectangleNameBattleStats.Y += 24;
				rectangleBonusNameBattleStats.Y += 24;
				rectangleStatBattleStats.Y += 24;
				rectangleStatusRankBattleStats.Y += 24;
			}
			
			//Character Info
			x = rectangle10.X+12;
			y = rectangle10.Y+12;
			Rectangle rectCharacterInfoTitle = new Rectangle(x-12, y-14, 120, 14);
			DrawText(spriteBatch, systemFont, "Info", rectCharacterInfoTitle, systemColor, Window.textBorderColor, 0.1f);
			
			// The face is a 48 px square; the name, class and level text start 52 px to its right.
			Rectangle rectangleFace = new Rectangle(x, y, 48, 48);
			Rectangle rectangleName = new Rectangle(x+52, y, 120, 24);
			Rectangle rectangleProf = new Rectangle(x+52, y+24, 96, 18);
			Rectangle rectangleLevelTitle = new Rectangle(x+152, y+24, 16, 18);
			Rectangle rectangleLevel = new Rectangle(x+168, y+24, 20, 18);
			Rectangle rectangleUpTitle = new Rectangle(x+52, y+42, 36, 16);
			Rectangle rectangleUp = new Rectangle(x+90, y+42, 100-2, 16);
			
			// The source rectangle covers the whole face texture, so any face size is scaled into
			// the 48 px square.
			spriteBatch.Draw(character.Face, rectangleFace, new Rectangle(0, 0, character.Face.Width, character.Face.Height), Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			DrawText(spriteBatch, font, character.name, rectangleName, textColor, Window.textBorderColor, 0.1f);
			DrawText(spriteBatch, font, character.characterClass.name, rectangleProf, Color.Silver, Window.textBorderColor, 0.1f);
			DrawText(spriteBatch, font, "Lv", rectangleLevelTitle, systemColor, Window.textBorderColor, 0.1f);
			DrawText(spriteBatch, numbersFont, character.level.ToString(), rectangleLevel, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			DrawText(spriteBatch, systemFont, "UP", rectangleUpTitle, Color.Khaki, Window.textBorderColor, 0.1f);
			
			// Setting Length to 0 empties the shared builder, so text from an earlier use does not
			// stay in front of the UP value.
			this.sb.Length = 0;
			this.sb.AppendNumber(character.up);
			DrawText(spriteBatch, numbersFont, this.sb.ToString(), rectangleUp, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

			//Elemental Affinity
			x = rectangle43.X+12;
			y = rectangle43.Y+12;
			Rectangle rectElementTitle = new Rectangle(x-12, y-14, 120, 14);
			DrawText(spriteBatch, systemFont, "Elemental Affinity", rectElementTitle, systemColor, Window.textBorderColor, 0.1f);
			
			int elementIndex = 0;
			// Elements are placed four to a row, 48 px apart, with rows 24 px apart. The fifth
			// element (index 4) wraps to column 0 of the second row, one row down.
			foreach (ValsaRel.ElementData elementData in ((Hartacon)Game).db.elements)
			{
				int elementX = x + (elementIndex%4)*48;
				int elementY = y + (elementIndex/4)*24;
				Rectangle rectangleElementIcon = new Rectangle(elementX, elementY, 24, 24);
				Rectangle rectangleElementRate = new Rectangle(elementX+24, elementY, 20, 24);

				spriteBatch.Draw(elementData.icon, rectangleElementIcon, new Rectangle?(elementData.icon.Bounds), Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				// This rectangle replaces the one built above it, so the affinity number is drawn
				// in a 22-by-16 box.
				rectangleElementRate = new Rectangle(elementX+24, elementY, 22, 16);
				// The color comes from the sign of ElementalDamageFactor, while the number is the
				// absolute value of ElementalAffinity, so a negative factor shows only as light
				// green.
				Color rateColor = character.ElementalDamageFactor(elementData.element) >= 0 ? Color.White : Color.LightGreen;
				DrawText(spriteBatch, numbersFont, Math.Abs(character.ElementalAffinity(elementData.element)).ToString(), rectangleElementRate, rateColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				
				elementIndex++;
			}
			
			//Status Ailment Resistance
			if (this.statusViewMode == StatusViewMode.Skills)
			{
				x = rectangle42.X+12;
				y = rectangle42.Y+12;
				Rectangle rectStateTitle = new Rectangle(x-12, y-14, 180, 14);
				DrawText(spriteBatch, systemFont, "Status Ailment Resistance", rectStateTitle, systemColor, Window.textBorderColor, 0.1f);
				
				int stateIndex = 0;
				foreach (ValsaRel.StateData stateData in ((Hartacon)Game).db.states)
				{
					int stateX = x + (stateIndex%4)*48;
					int stateY = y + (stateIndex/4)*24;
					Rectangle rectangleStateIcon = new Rectangle(stateX, stateY, 24, 24);
					Rectangle rectangleStateIconSource = new Rectangle(0, 0, stateData.icon.Width, stateData.icon.Height);
					Rectangle rectangleStateResistIcon = new Rectangle(stateX+24, stateY, 20, 24);

					spriteBatch.Draw(stateData.icon, rectangleStateIcon, new Rectangle?(rectangleStateIconSource), Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
					// The value from StateResistance is used directly as an index into
					// stateDefIcons. The source rectangle is always the first icon's bounds, so
					// each resistance icon is drawn at that size.
					spriteBatch.Draw(this.stateDefIcons[character.StateResistance(stateData.id)], rectangleStateResistIcon, this.stateDefIcons[0].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
					
					stateIndex++;
				}
			}

			//Personal Skills
			if (this.statusViewMode == StatusViewMode.Skills)
			{
				x = rectangle32.X+12;
				y = rectangle32.Y+12;
				Rectangle rectSkillTitle = new Rectangle(x-12,y-14, 120, 14);
				DrawText(spriteBatch, systemFont, "Skills", rectSkillTitle, systemColor, Window.textBorderColor, 0.1f);
				
				// At most five skills fit in the 6-tile frame; any more are not drawn.
				for (int skillIndex = 0; skillIndex < Math.Min(5, skills.Count); skillIndex++)
				{
					ValsaRel.SkillData skill = skills[skillIndex];
					Rectangle rectangleSkillIcon = new Rectangle(x, y, 24, 24);
					Rectangle rectangleSkillName = new Rectangle(x+26, y, 146, 24);
					
					Rectangle rectangleSkillIconSource = new Rectangle(0, 0, skill.icon.Width, skill.icon.Height);
					spriteBatch.Draw(skill.icon, rectangleSkillIcon, new Rectangle?(rectangleSkillIconSource), Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
					DrawText(spriteBatch, font, skill.name, rectangleSkillName, textColor, Window.textBorderColor, 0.1f);
	
					y += 24;
				}
			}

			//Equipment
			if (this.statusViewMode == StatusViewMode.Equipment)
			{
				x = rectangle33.X + 12;
				y = rectangle33.Y + 12;
				Rectangle rectEquipmentTitle = new Rectangle(x-12,y-14, 120, 14);
				DrawText(spriteBatch, systemFont, "Equipment", rectEquipmentTitle, systemColor, Window.textBorderColor, 0.1f);
				
				// Each equipment slot gets a 24 px row in slot order.
				for (int equipSlotIndex = 0; equipSlotIndex < character.equipmentSlots.Count; equipSlotIndex++)
				{
					EquipmentItem equipment = character.equipmentSlots[equipSlotIndex].equippedObject;
					Rectangle rectangleEquipIcon = new Rectangle(x, y, 24, 24);
					Rectangle rectangleEquipName = new Rectangle(x+26, y, 194, 24);
					
					// An empty slot draws nothing, but its row is still used because y advances
					// either way.
					if (equipment != null)
					{
						spriteBatch.Draw(equipment.Icon, rectangleEquipIcon, equipment.Icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
						DrawText(spriteBatch, font, equipment.Name(), rectangleEquipName, textColor, Window.textBorderColor, 0.1f);
					}
	
					y += 24;
				}
			}
		}
		
		/// <summary>
		/// Toggles between the equipment view and the skills-and-resistance view, and plays the
		/// select sound.
		/// </summary>
		public void SwitchDetails()
		{
			if (this.statusViewMode == StatusViewMode.Equipment)
			{
				this.statusViewMode = StatusViewMode.Skills;
			}
			else
			{
				this.statusViewMode = StatusViewMode.Equipment;
			}
			// The sound is fetched through the content manager on every toggle and played once.
			SoundEffect select = Game.Content.Load<SoundEffect>("Resources/Sounds/Select");
			select.Play();
			// Refresh comes after the mode change so the updated contents use the new layout.
			Refresh();
		}
	}
}

/*
 * Draws the battle status panel: a column of alliances, each with its parties, each with a grid of
 * character boxes. DrawOnContents walks the alliance list. Each nested Draw method returns how
 * much taller than one standard box its block grew, and the caller adds that to the Y of the
 * blocks below. Every character box stacks a background, face, level, name, HP and MP numbers and
 * bars, and one state icon, using layer depths from about 0.000001 up to 0.1. LoadContent must run
 * before drawing, because every texture and the status font are loaded there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using ValsaRel;
using Steamworks;

namespace PrineFen
{
    /// <summary>
    /// The *Box rectangles give sizes and offsets inside the block that holds them: each is added
    /// to the block's own x and y, not to the window.
    /// </summary>
    class WindowBattleStatus : Window
    {
        public const int ALLIANCE_DOWN_MARGIN = 2;
        public const int PARTY_DOWN_MARGIN = 2;
        public const int ACTOR_RIGHT_MARGIN = 2;
        public const int ACTOR_DOWN_MARGIN = 2;

        List<Alliance> alliances;

        public Rectangle allianceBox = new Rectangle(0, 0, 554, 70);
        public Rectangle allianceSymbolBox = new Rectangle(0, 0, 54, 70);
        public Rectangle partyBox = new Rectangle(56, 0, 368, 68);
        public Rectangle partyNameBox = new Rectangle(16, 0, 184, 14);
        public Rectangle partyTypeBox = new Rectangle(0, 0, 14, 14);
        public Rectangle characterBox = new Rectangle(0, 16, 90, 54);
        public Rectangle characterNameBox = new Rectangle(2, 2, 90 - 4, 16);
        public Rectangle characterHPBox = new Rectangle(42, 18, 46, 18);
        public Rectangle characterMPBox = new Rectangle(42, 36, 46, 16);
        public Rectangle characterStateBox = new Rectangle(14, 22, 20, 20);
        public Rectangle characterFaceBox = new Rectangle(2, 18, 32, 32);
        public Rectangle characterLevelBox = new Rectangle(10, 34, 24, 16);

        private Texture2D[] characterBoxBGs;
        private Texture2D activeBattlerCharacterBoxBG;
        private Texture2D targetedCharacterBoxBG;
        private Texture2D barHP;
        private Texture2D barMP;
        private Texture2D barBG;
        private List<Texture2D> AllianceFlags;

        protected SpriteFont battleStatusFont;
                
        /// <summary>
        /// The window is 554 wide, the same as allianceBox, and 200 + 20 + 35 * 4 = 360 high. The
        /// alliances are copied into a new list, so SortAlliances never reorders the caller's list.
        /// </summary>
        public WindowBattleStatus(Game game, int x, int y, List<Alliance> alliances)
            : base(game, x, y, 554, 200 + 20 + 35 * 4)
        {
            this.alliances = new List<Alliance>();
            this.alliances.AddRange(alliances);
            this.backOpacity = 0;
            this.skinOpacity = 0;
            this.AllianceFlags = new List<Texture2D>();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // One background per alliance index, so alliance ids 0 to 3 are the ones that can be
            // drawn; all four slots get the same texture here.
            this.characterBoxBGs = new Texture2D[4];
            for (int i = 0; i < 4; i++)
            {
                this.characterBoxBGs[i] = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0012_2_3_panel_blue_1");
            }
            this.activeBattlerCharacterBoxBG = Game.Content.Load<Texture2D>("Resources/HUD/Panels/active_battler_panel");
            this.targetedCharacterBoxBG = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0012_2_3_panel_blue_1");
            this.barHP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_hp");
            this.barMP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_mp");
            this.barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");
            // Flags are indexed by alliance.id in DrawAllianceBox, in the same order they are
            // added here.
            this.AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1-small"));
            this.AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2-small"));
            this.AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3-small"));
            this.AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4-small"));
            this.local = new Texture2D[4];
            this.local[0] = Game.Content.Load<Texture2D>("Resources/Pictures/local-14");
            this.local[1] = Game.Content.Load<Texture2D>("Resources/Pictures/local-14");
            this.local[2] = Game.Content.Load<Texture2D>("Resources/Pictures/local-14");
            this.local[3] = Game.Content.Load<Texture2D>("Resources/Pictures/local-14");
            this.remote = Game.Content.Load<Texture2D>("Resources/Pictures/remote-14");
            this.AI = Game.Content.Load<Texture2D>("Resources/Pictures/AI-14");
            battleStatusFont = Game.Content.Load<SpriteFont>("Resources/Fonts/Beta54ImageFont");
            // Any character the font lacks is drawn as a space.
            battleStatusFont.DefaultCharacter = ' ';
        }

        protected override void CheckRefreshContents(GameTime gameTime)
        {
            base.CheckRefreshContents(gameTime);
            // The contents are refreshed on every check, so HP, MP and state changes show up on
            // the next draw.
            this.Refresh();
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Sums the extra height from earlier alliances. Alliance i starts at i * 72 plus
            // everything those alliances added beyond their standard 70 + 2.
            int allianceOffset = 0;
            for (int i = 0; i < this.alliances.Count; i++)
            {
                int boxX = 0;
                int boxY = i * (allianceBox.Height + ALLIANCE_DOWN_MARGIN) + allianceOffset;
                allianceOffset += DrawAllianceBox(spriteBatch, this.alliances[i], boxX, boxY);
            }
        }

        /// <summary>
        /// Draw order follows list order, so this changes which alliance appears at the top on the
        /// next refresh.
        /// </summary>
        public void SortAlliances()
        {
            alliances.Sort(Alliance.SortByTotalHP);
        }

        /// <summary>
        /// Returns the height this alliance takes beyond one allianceBox. With two parties of up to
        /// four characters each, partyOffset is 0 and it returns 1 * (68 + 2) = 70. With no parties
        /// it returns -70.
        /// </summary>
        private int DrawAllianceBox(SpriteBatch spriteBatch, Alliance alliance, int x, int y)
        {
            int partyOffset = 0;
            Rectangle box = new Rectangle(x + allianceSymbolBox.X, y + allianceSymbolBox.Y, allianceSymbolBox.Width, allianceSymbolBox.Height);
            spriteBatch.Draw(this.AllianceFlags[alliance.id], box, this.AllianceFlags[alliance.id].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
            for (int i = 0; i < alliance.parties.Count; i++)
            {
                int boxX = x + partyBox.X;
                int boxY = y + partyBox.Y + (i * (partyBox.Height + PARTY_DOWN_MARGIN)) + partyOffset;
                partyOffset += DrawPartyBox(spriteBatch, alliance.parties[i], boxX, boxY);
            }
            return (alliance.parties.Count - 1) * (partyBox.Height + PARTY_DOWN_MARGIN) + partyOffset; ;
        }

        /// <summary>
        /// Draws the control icon, then the party name with the player's username and rating, then
        /// the characters in rows of four.
        /// </summary>
        private int DrawPartyBox(SpriteBatch spriteBatch, Party party, int x, int y)
        {
            Rectangle box = new Rectangle(x + partyTypeBox.X, y + partyTypeBox.Y, partyTypeBox.Width, partyTypeBox.Height);
            switch (party.partyControl)
            {
                case PartyControl.Player1:
                    spriteBatch.Draw(local[0], box, local[0].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, z+0.1f);
                    break;
                case PartyControl.Player2:
                    spriteBatch.Draw(local[1], box, local[1].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, z+0.1f);
                    break;
                case PartyControl.Player3:
                    spriteBatch.Draw(local[2], box, local[2].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, z+0.1f);
                    break;
                case PartyControl.Player4:
                    spriteBatch.Draw(local[3], box, local[3].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, z+0.1f);
                    break;
                case PartyControl.AI:
                    spriteBatch.Draw(AI, box, AI.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, z + 0.1f);
                    break;
                case PartyControl.Remote:
                    spriteBatch.Draw(remote, box, remote.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, z+0.1f);
                    break;
                default:
                    break;
            }
            box = new Rectangle(x + partyNameBox.X, y + partyNameBox.Y, partyNameBox.Width, partyNameBox.Height);
            DrawText(spriteBatch, this.font, party.name + " (" + party.player.Username + " (" + party.player.Ranking.rating + "))", box, textColor, textBorderColor, 0.1f);
            for (int i = 0; i < party.characters.Count; i++)
            {
                // Four columns of 90 pixels and rows 56 apart. Rows start 16 below the party top,
                // under the 14-pixel name line. The sixth character (i = 5) lands at column 1, row
                // 1.
                int boxX = x + characterBox.X + i % 4 * characterBox.Width;
                int boxY = y + characterBox.Y + i / 4 * (characterBox.Height + ACTOR_DOWN_MARGIN);
                DrawCharacterBox(spriteBatch, party.characters[i], boxX, boxY);
            }
            // Extra height from rows after the first: 4 characters give 3 / 4 = 0, 5 give 4 / 4 *
            // 56 = 56. With no characters, -1 / 4 truncates to 0.
            return (party.characters.Count - 1) / 4 * (characterBox.Height + ACTOR_DOWN_MARGIN);
        }

        /// <summary>
        /// The parts are drawn in this order, but which one ends up on top comes from their layer
        /// depths.
        /// </summary>
        private void DrawCharacterBox(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            DrawCharacterBoxBG(spriteBatch, character, x, y);
            DrawCharacterFace(spriteBatch, character, x, y);
            DrawCharacterLevel(spriteBatch, character, x, y);
            DrawCharacterName(spriteBatch, character, x, y);
            DrawCharacterHP2(spriteBatch, character, x, y);
            DrawCharacterMP2(spriteBatch, character, x, y);
            DrawCharacterState(spriteBatch, character, x, y);
        }

        /// <summary>
        /// Dead characters get a grey tint, and living ones get their alliance color. The active
        /// battler instead gets its own panel, drawn untinted.
        /// </summary>
        private void DrawCharacterBoxBG(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            int allianceId = character.party.alliance.id;
            Rectangle box = new Rectangle(x, y, characterBox.Width, characterBox.Height);
            Color stealedColor;
            if (character.IsDead) stealedColor = disabledColor64;
            else stealedColor = Alliance.allianceColors[allianceId];
            if (character.IsActiveBattler)
            {
                spriteBatch.Draw(this.activeBattlerCharacterBoxBG, box, this.activeBattlerCharacterBoxBG.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            }
            else
            {
                spriteBatch.Draw(this.characterBoxBGs[allianceId], box, this.characterBoxBGs[allianceId].Bounds, stealedColor, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            }
            if (character.targeted)
            {
                // If oscillator swings between -1 and 1, the alpha of the targeted overlay pulses
                // from 0 to 255 and is about half at 0. The overlay sits just above the
                // background's depth.
                stealedColor.A = (byte)(255 * (1 + oscillator) / 2);
                spriteBatch.Draw(this.targetedCharacterBoxBG, box, this.targetedCharacterBoxBG.Bounds, stealedColor, 0f, Vector2.Zero, SpriteEffects.None, 0.0000015f);
            }
        }

        private void DrawCharacterFace(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            // The whole face texture is scaled into the 32 x 32 face slot.
            Rectangle sourceBox = new Rectangle(0, 0, character.Face.Width, character.Face.Height);
            Rectangle box = new Rectangle(x + characterFaceBox.X, y + characterFaceBox.Y, characterFaceBox.Width, characterFaceBox.Height);
            Color stealedColor;
            if (character.IsDead) stealedColor = disabledColor64;
            else stealedColor = Color.White;
            spriteBatch.Draw(character.Face, box, sourceBox, stealedColor, 0f, Vector2.Zero, SpriteEffects.None, 0.000002f);
        }
        private void DrawCharacterLevel(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            Rectangle box = new Rectangle(x + characterLevelBox.X, y + characterLevelBox.Y, characterLevelBox.Width, characterLevelBox.Height);
            Color stealedColor;
            if (character.IsDead) stealedColor = disabledColor64;
            else stealedColor = Color.Yellow;
            // sb is shared by every number drawn here, so it is cleared before each use.
            sb.Length = 0;
            sb.AppendNumber(character.level);
            DrawText(spriteBatch, this.battleStatusFont, sb.ToString(), box, stealedColor, textBorderColor, 0.1f, TextAlign.Right);
        }
        private void DrawCharacterName(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            Rectangle box = new Rectangle(x + characterNameBox.X, y + characterNameBox.Y, characterNameBox.Width, characterNameBox.Height);
            Color stealedColor;
            if (character.IsDead) stealedColor = disabledColor128;
            else stealedColor = textColor;
            DrawText(spriteBatch, this.font, character.name, box, stealedColor, textBorderColor, 0.1f);
        }
        /// <summary>
        /// Draws the HP number right-aligned in the top 16 pixels. For living characters it also
        /// draws a bar in the lower half: height 18 / 2 = 9, shifted down by 9.
        /// </summary>
        private void DrawCharacterHP2(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            Rectangle box = new Rectangle(x + characterHPBox.X, y + characterHPBox.Y, characterHPBox.Width, characterHPBox.Height - 2);
            Color stealedColor;
            if (character.IsDead) stealedColor = disabledColor128;
            else stealedColor = Color.Orange;
            sb.Length = 0;
            sb.AppendNumber(character.HP);
            DrawText(spriteBatch, this.battleStatusFont, sb.ToString(), box, stealedColor, textBorderColor, 0.1f, TextAlign.Right);

            if (character.IsAlive)
            {
                Rectangle sourceBox = this.barHP.Bounds;
                // The source and target widths are cut by the same ratio, so the bar texture is
                // cropped, not squeezed. For example, HP 30 of 120 keeps a quarter of the texture
                // and draws it 46 * 0.25 = 11 pixels wide.
                sourceBox.Width = (int)(sourceBox.Width * ((float)character.HP / (float)character.MaxHP));
                box.Height = characterHPBox.Height / 2;
                box.Y += box.Height;
                // The background bar is drawn at full width below the filled part (depth 0.04
                // against 0.05), so the empty share of the bar stays visible.
                spriteBatch.Draw(this.barBG, box, this.barBG.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.04f);
                box.Width = (int)(box.Width * ((float)character.HP / (float)character.MaxHP));
                spriteBatch.Draw(this.barHP, box, sourceBox, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.05f);
            }
        }
        /// <summary>
        /// Same layout as the HP row but one pixel group lower. The bar is 16 / 2 = 8 high, shifted
        /// down by 8.
        /// </summary>
        private void DrawCharacterMP2(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            Rectangle box = new Rectangle(x + characterMPBox.X, y + characterMPBox.Y, characterMPBox.Width, characterMPBox.Height - 2);
            Color stealedColor;
            if (character.IsDead) stealedColor = disabledColor128;
            else stealedColor = Color.DeepSkyBlue;
            sb.Length = 0;
            sb.AppendNumber(character.MP);
            DrawText(spriteBatch, this.battleStatusFont, sb.ToString(), box, stealedColor, textBorderColor, 0.1f, TextAlign.Right);
            
            if (character.IsAlive)
            {
                Rectangle sourceBox = this.barMP.Bounds;
                // Characters with MaxMP of 0 get an empty bar instead of a division by zero.
                sourceBox.Width = character.MaxMP > 0 ? (int)(sourceBox.Width * ((float)character.MP / (float)character.MaxMP)) : 0;
                box.Height = characterMPBox.Height / 2;
                box.Y += box.Height;
                spriteBatch.Draw(this.barBG, box, this.barBG.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.04f);
                box.Width = character.MaxMP > 0 ? (int)(box.Width * ((float)character.MP / (float)character.MaxMP)) : 0;
                spriteBatch.Draw(this.barMP, box, sourceBox, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.05f);
            }

        }

        private void DrawCharacterState(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            // Only one of the active states is shown at a time. shownState modulo the count picks
            // it, e.g. shownState 7 with 3 states shows index 1.
            if (character.battleStatus.GetActiveStates().Count > 0)
            {
                State state = character.battleStatus.GetActiveStates()[character.shownState % character.battleStatus.GetActiveStates().Count];
                Rectangle sourceBox = new Rectangle(0, 0, state.icon.Width, state.icon.Height);
                Rectangle box = new Rectangle(x + characterStateBox.X, y + characterStateBox.Y, characterStateBox.Width, characterStateBox.Height);
                Color stealedColor;
                if (character.IsDead) stealedColor = disabledColor64;
                else stealedColor = Color.White;
                spriteBatch.Draw(state.icon, box, sourceBox, stealedColor, 0f, Vector2.Zero, SpriteEffects.None, 0.000003f);
            }
        }
        
        /// <summary>
        /// Copies the prepared contents texture into the window at a 24-pixel inset from its
        /// position. The source area is the contents offset with the inner size. Nothing is drawn
        /// while contents is null.
        /// </summary>
        protected override void DrawContents(SpriteBatch spriteBatch)
        {
            Rectangle box = new Rectangle(contentsOffset.X, contentsOffset.Y, innerWidth, innerHeight);
            double zoom = Math.Min(Math.Min(1, 480 / (double)innerWidth), Math.Min(1, 600 / (double)innerHeight)); ;
            zoom = 1;
            Rectangle drawBox = new Rectangle(position.X + 24, position.Y + 24, (int)(zoom * innerWidth), (int)(zoom * innerHeight));
            if (contents == null) ;
            else
            {
                Color stealedColor = Color.White;
                // Opacity falls as visibilityTransition rises from 0 to 1. For example, 0.25 with
                // contentsOpacity 255 gives alpha 191.
                stealedColor.A = (byte)((1.0f - visibilityTransition.Value) * contentsOpacity);
                spriteBatch.Draw((Texture2D)contents, drawBox, box, stealedColor, 0f, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
            }
        }
    }

}

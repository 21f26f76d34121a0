/*
 * Draws the end-of-battle results panel as side-by-side columns, each 300 pixels wide: one per
 * alliance, or only the first alliance in Versus mode. The constructor sizes the window to match
 * that column count. LoadContent fills the four shield textures and the banner that DrawOnContents
 * needs. Each column shows the alliance's shield, a row per party with its control icon, name and
 * points converted to GUP, and then a treasure list. That list holds the gold and prizes for
 * winners or for losers, depending on whether the alliance was defeated.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineFen
{
       class WindowResults : Window
    {
        List<Alliance> alliances;
        BattleOptions battleOptions;
        List<Texture2D> AllianceShields;
        Texture2D banner;

        /// <summary>
        /// Width is 300 per drawn column: three alliances outside Versus give 900, Versus gives 300
        /// whatever the count. The height of 504 is less than the 600-high frame drawn for each
        /// column.
        /// </summary>
        public WindowResults(Game game, List<Alliance> alliances, BattleOptions options)
            : base(game, 24, 24, options.battleType == ValsaRel.GameMode.Versus ? 300 : 300 * alliances.Count, 504)
        {
            this.alliances = alliances;
            battleOptions = options;
            // The window starts hidden.
            Visible = false;
            AllianceShields = new List<Texture2D>();
        }

        /// <summary>
        /// Shields load in order, so index k holds symbol-(k+1). DrawOnContents picks a shield by
        /// alliance id, so an id outside 0 to 3 throws from the list indexer.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            AllianceShields.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1"));
            AllianceShields.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2"));
            AllianceShields.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3"));
            AllianceShields.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4"));
            banner = Game.Content.Load<Texture2D>("Resources/Pictures/banner_red");
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            List<Prize> Prizes = new List<Prize>();
            int gold = 0;

            int offset = 0;

            // Versus draws only alliances[0], so the list must have at least one entry.
            for (int i = 0; i < (battleOptions.battleType == ValsaRel.GameMode.Versus ? 1 : alliances.Count); i++)
            {
                Alliance alliance = alliances[i];

                // Every rectangle below is shifted by offset, which grows by 300 per column; the
                // second column's shield sits at x = 390.
                Rectangle rc = new Rectangle(offset, 0, 300, 600);
                Rectangle rcShield = new Rectangle(offset + 90, 0, 120, 160);
                Rectangle rcBanner = new Rectangle(offset + 30, 80, 240, 80);
                Rectangle rcParties = new Rectangle(offset + 12, 172, 212, 32);
                Rectangle rcPartiesGP = new Rectangle(offset + 236, 172, 52, 32);
                Rectangle rcTreasuresTitle = new Rectangle(offset + 12, 376, 276, 32);
                Rectangle rcGP = new Rectangle(offset + 12, 408, 36, 32);
                Rectangle rcTreasureGold = new Rectangle(offset + 52, 408, 200, 32);
                Rectangle rcTreasures = new Rectangle(offset + 12, 440, 276, 32);

                DrawFrame(spriteBatch, rc, skinTransparentBrownPanel);

                spriteBatch.Draw(AllianceShields[alliance.id], rcShield, AllianceShields[alliance.id].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, .1f);

                DrawText(spriteBatch, font, "PARTIES", rcParties, systemColor, textBorderColor, .1f);
                DrawText(spriteBatch, font, "GUP", rcPartiesGP, Color.Khaki, textBorderColor, .1f);

                // Party rows start one row below the PARTIES header: at y = 204, then 236, and so
                // on.
                int rcPartyPartyOffset = 32;

                foreach (Party party in alliance.parties)
                {
                    Rectangle rcPartyControl = new Rectangle(rcParties.X, rcParties.Y + rcPartyPartyOffset, 32, 32);
                    // A control value not listed here draws no icon, but the name and points are
                    // still drawn.
                    switch (party.partyControl)
                    {
                        case PartyControl.Player1:
                            spriteBatch.Draw(local[0], rcPartyControl, local[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + .1f);
                            break;
                        case PartyControl.Player2:
                            spriteBatch.Draw(local[1], rcPartyControl, local[1].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + .1f);
                            break;
                        case PartyControl.Player3:
                            spriteBatch.Draw(local[2], rcPartyControl, local[2].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + .1f);
                            break;
                        case PartyControl.Player4:
                            spriteBatch.Draw(local[3], rcPartyControl, local[3].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + .1f);
                            break;
                        case PartyControl.AI:
                            spriteBatch.Draw(AI, rcPartyControl, AI.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + .1f);
                            break;
                        case PartyControl.Remote:
                            spriteBatch.Draw(remote, rcPartyControl, remote.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + .1f);
                            break;
                    }

                    Rectangle rcPartyName = new Rectangle(rcParties.X + 34, rcParties.Y + rcPartyPartyOffset, 178, 32);

                    string partyName = party.name;

                    // Online modes append the player's username. This reads party.player, so each
                    // party needs a player in those modes.
                    if (Utils.IsOnline(battleOptions.battleType))
                        partyName += " (" + party.player.Username + ")";

                    DrawText(spriteBatch, font, partyName, rcPartyName, textColor, textBorderColor, .1f);

                    rcPartyControl = new Rectangle(rcPartiesGP.X, rcPartiesGP.Y + rcPartyPartyOffset, rcPartiesGP.Width, rcPartiesGP.Height);
                    // The shared builder is cleared before each number is appended, so the text
                    // from earlier rows does not carry over.
                    sb.Length = 0;
                    // The displayed GUP is battlePoints divided by POINTS_TO_GUP_RATIO.
                    sb.Append(party.battlePoints / GameValues.POINTS_TO_GUP_RATIO);
                    DrawText(spriteBatch, numbersFont, sb.ToString(), rcPartyControl, textColor, textBorderColor, .1f, TextAlign.Left);

                    rcPartyPartyOffset += 32;
                }

                DrawText(spriteBatch, font, "TREASURES", rcTreasuresTitle, systemColor, textBorderColor, .1f, TextAlign.Center);

                //Draw banner
                if(alliance.IsDefeated())
                {
                    Prizes = battleOptions.losersPrizes;
                    gold = battleOptions.losersGold;
                }
                else
                {
                    // The banner uses layer depth .2, while the other items here use .1.
                    spriteBatch.Draw(banner, rcBanner, banner.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, .2f);
                    Prizes = battleOptions.winnerPrizes;
                    gold = battleOptions.winnersGold;
                }

                DrawText(spriteBatch, font, GameValues.GP_NAME, rcGP, Color.Gold, Color.Black, .1f);
                DrawText(spriteBatch, numbersFont, gold.ToString(), rcTreasureGold, textColor, textBorderColor, .1f);

                // Treasure rows start at y = 440 and step down 32 each, so the third prize lands
                // at y = 504.
                int rcTreasureOffset = 0;

                foreach (Prize prize in Prizes)
                {
                    ValsaRel.EquipmentItemData data;
                    // Weapons are looked up in the weapon table. Any other equipment type is
                    // looked up as protection.
                    if(prize.equipmentType == ValsaRel.EquipmentType.Weapon)
                        data = ((Hartacon)this.Game).db.WeaponData(prize.equipmentId);
                    else
                        data = ((Hartacon)this.Game).db.ProtectionData(prize.equipmentId);

                    Rectangle rcTreasureIcon = new Rectangle(rcTreasures.X, rcTreasures.Y + rcTreasureOffset, 32, 32);
                    Rectangle rcTreasureName = new Rectangle(rcTreasures.X + 40, rcTreasures.Y + rcTreasureOffset, 200, 32);

                    spriteBatch.Draw(data.icon, rcTreasureIcon, data.icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, .1f);
                    DrawText(spriteBatch, font, data.name, rcTreasureName, textColor, textBorderColor, .1f);

                    rcTreasureOffset += 32;
                }

                // Moves the next alliance's column 300 pixels to the right, matching the width per
                // column set in the constructor.
                offset += 300;
            }
        }
    }
}

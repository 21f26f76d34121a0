/*
 * Shows the effect of one Damage on one character: name, alliance flag, face, guard marker,
 * vertical HP bar, current HP and MP, HP and MP change, hit chance, counter flag, equipment
 * durability loss, and inflicted state changes. RefreshData stores the pair and calls Refresh.
 * DrawOnContents reads both fields. Until a character is set, only the panel frame is drawn.
 * Failures while drawing the equipment or state icons are written to the Windows Application event
 * log and then rethrown unchanged.
 */
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace PrineFen
{
    class WindowDamage : Window
    {
        /// <summary>
        /// Null until RefreshData runs. Once it is set, damage is read without any null check.
        /// </summary>
        Character character;
        Damage damage;

        protected Texture2D guard;

        /// <summary>
        /// The window has a fixed size of 292x84. Its skin and background opacities are set to 0,
        /// and the blue panel is drawn by DrawFrame in DrawOnContents.
        /// </summary>
        public WindowDamage(Game game, int x, int y)
            : base(game, x, y, 292, 84)
        {
            title = "ACTIVE";
            skinOpacity = 0;
            backOpacity = 0;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            guard = Game.Content.Load<Texture2D>("Resources/Pictures/guard");
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle dest = new Rectangle(0, 0, innerWidth, innerHeight - 2);
            DrawFrame(spriteBatch, dest, skinBluePanel);

            if (character == null)
            {
                return;
            }

            //icon
            Rectangle iconRect = new Rectangle(12, 12, 18, 18);
            Rectangle nameRect = new Rectangle(32, 12, 64, 18);
            Rectangle faceRect = new Rectangle(32, 32, 42, 42);
            DrawText(spriteBatch, font, character.name, nameRect, textColor, textBorderColor, 0.1f);
            spriteBatch.Draw(allianceFlags[character.party.alliance.id], iconRect, allianceFlags[character.party.alliance.id].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            spriteBatch.Draw(character.Face, faceRect, character.Face.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

            // The guard picture goes over the face at depth 0.15, while the face is at 0.1.
            if (character.action.Type == BattleActionType.Guard)
            {
                spriteBatch.Draw(guard, faceRect, guard.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.15f);
            }

            // The HP bar is built from stacked pixel rectangles: a 6x42 wheat border at depth 0.2,
            // a 4x40 black inside at 0.3, a half-transparent black shadow shifted 1 px at 0.1, and
            // the alliance-coloured fill at 0.4.
            int meterLeft = 18; int meterTop = 32; int meterHeight = 42;
            Rectangle meterRect = new Rectangle(meterLeft, meterTop, 6, meterHeight);
            spriteBatch.Draw(pixel, meterRect, new Rectangle(0, 0, 1, 1), Color.Wheat, 0, Vector2.Zero, SpriteEffects.None, 0.2f);
            meterRect = new Rectangle(meterLeft + 1, meterTop + 1, 4, meterHeight - 2);
            spriteBatch.Draw(pixel, meterRect, new Rectangle(0, 0, 1, 1), Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.3f);
            meterRect = new Rectangle(meterLeft + 1, meterTop + 1, 6, meterHeight);
            Color hpBackColor = Color.Black;
            hpBackColor.A = 128;
            spriteBatch.Draw(pixel, meterRect, new Rectangle(0, 0, 1, 1), hpBackColor, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            // The fill starts 2 px below the top and extends downward. Its height is
            // (42-3)*HP/MaxHP, truncated. For example, HP 50 of 100 gives 19.5, which becomes 19
            // px.
            meterRect = new Rectangle(meterLeft + 2, meterTop + 2, 3, (int)((float)(meterHeight - 3) * character.HP / character.MaxHP));
            spriteBatch.Draw(pixel, meterRect, new Rectangle(0, 0, 1, 1), Alliance.allianceColors[character.party.alliance.id], 0, Vector2.Zero, SpriteEffects.None, 0.4f);

            Rectangle hpDamageRect = new Rectangle(98, 12, 48, 18);
            Rectangle hpRect = new Rectangle(148, 14, 40, 16);
            Rectangle mpDamageRect = new Rectangle(188, 12, 48, 18);
            Rectangle mpRect = new Rectangle(240, 14, 40, 16);

            // Dead characters show HP and MP in disabledColor128 instead of orange or light blue.
            Color currHpColor = character.IsDead ? disabledColor128 : Color.Orange;
            DrawText(spriteBatch, numbersFont, character.HP.ToString(), hpRect, currHpColor, textBorderColor, 0.1f, TextAlign.Left);
            Color currMpColor = character.IsDead ? disabledColor128 : Color.LightBlue;
            DrawText(spriteBatch, numbersFont, character.MP.ToString(), mpRect, currMpColor, textBorderColor, 0.1f, TextAlign.Left);
            Color damageColor; ;
            // The sign picks the colour and Math.Abs gives the number. Positive HP change is
            // white, and negative is light green. Zero shows a dimmed "0000" placeholder in
            // disabledColor192.
            if (damage.HpDamage != 0)
            {
                damageColor = damage.HpDamage > 0 ? Color.White : Color.LightGreen;
                DrawText(spriteBatch, numbersFont, Math.Abs(damage.HpDamage).ToString(), hpDamageRect, damageColor, textBorderColor, 0.1f, TextAlign.Right);
            }
            else
            {
                damageColor = disabledColor192;
                DrawText(spriteBatch, numbersFont, "0000", hpDamageRect, damageColor, textBorderColor, 0.1f, TextAlign.Right);
            }
            // MP follows the same rule as HP: positive is sky blue, negative is violet, and zero
            // shows a dimmed "000".
            if (damage.MpDamage != 0)
            {
                damageColor = damage.MpDamage > 0 ? Color.SkyBlue : Color.Violet;
                DrawText(spriteBatch, numbersFont, Math.Abs(damage.MpDamage).ToString(), mpDamageRect, damageColor, textBorderColor, 0.1f, TextAlign.Right);
            }
            else
            {
                damageColor = disabledColor192;
                DrawText(spriteBatch, numbersFont, "000", mpDamageRect, damageColor, textBorderColor, 0.1f, TextAlign.Right);
            }

            Rectangle hitLabelRect = new Rectangle(76, 32, 42, 12);
            Rectangle hitRect = new Rectangle(76, 44, 42, 18);
            Rectangle counterBackRect = new Rectangle(76, 62, 42, 12);
            Rectangle counterRect = new Rectangle(76, 63, 42, 11);
            DrawText(spriteBatch, font, "HIT", hitLabelRect, textColor, textBorderColor, 0.2f, TextAlign.Left);
            DrawText(spriteBatch, numbersFont, damage.chance.ToString() + "%", hitRect, textColor, textBorderColor, 0.2f, TextAlign.Right);
            // A counterattack adds a solid red strip at depth 0.15, with "COUNTER" drawn over it
            // at 0.2.
            if (damage.counterattack)
            {
                spriteBatch.Draw(pixel, counterBackRect, new Rectangle(0, 0, 1, 1), new Color(255, 0, 0, 255), 0, Vector2.Zero, SpriteEffects.None, 0.15f);
                DrawText(spriteBatch, font, "COUNTER", counterRect, textColor, textBorderColor, 0.2f, TextAlign.Left);
            }

            try
            {
                // equipDmgLeft grows by 50 per piece and the two rectangles move with it, so
                // each piece draws in its own spot.
                int equipDmgLeft = 120, equipDmgTop = 50;
                // Each damaged slot, in the order weapon, armor, shield, helmet, draws its item
                // icon and then a durability icon 24 px to the right. For example, if the weapon
                // and shield are damaged, they land at x 120/144 and x 170/194. Each damaged
                // slot's item must be non-null.
                Rectangle equipDmgSrcRect = new Rectangle(equipDmgLeft, equipDmgTop, 24, 24);
                Rectangle equipDmgDstRect = new Rectangle(equipDmgLeft + 24, equipDmgTop, 24, 24);
                if (damage.WeaponDamage != 0)
                {
                    spriteBatch.Draw(character.Weapon.Icon, equipDmgSrcRect, character.Weapon.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    // The durability icon is picked by equipDmgIcons[current health][health after
                    // damage, floored at 0]. For example, health 4 with damage 1 picks [4][3], and
                    // damage 6 picks [4][0]. Every icon is drawn using the bounds of
                    // equipDmgIcons[0][0] as its source rectangle.
                    spriteBatch.Draw(equipDmgIcons[character.Weapon.health][Math.Max(0, character.Weapon.health - damage.WeaponDamage)], equipDmgDstRect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    equipDmgLeft += 50;
                    equipDmgSrcRect.X = equipDmgLeft;
                    equipDmgDstRect.X = equipDmgLeft + 24;
                }
                if (damage.ArmorDamage != 0)
                {
                    spriteBatch.Draw(character.Armor.Icon, equipDmgSrcRect, character.Armor.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    spriteBatch.Draw(equipDmgIcons[character.Armor.health][Math.Max(0, character.Armor.health - damage.ArmorDamage)], equipDmgDstRect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    equipDmgLeft += 50;
                    equipDmgSrcRect.X = equipDmgLeft;
                    equipDmgDstRect.X = equipDmgLeft + 24;
                }
                if (damage.ShieldDamage != 0)
                {
                    spriteBatch.Draw(character.Shield.Icon, equipDmgSrcRect, character.Shield.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    spriteBatch.Draw(equipDmgIcons[character.Shield.health][Math.Max(0, character.Shield.health - damage.ShieldDamage)], equipDmgDstRect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    equipDmgLeft += 50;
                    equipDmgSrcRect.X = equipDmgLeft;
                    equipDmgDstRect.X = equipDmgLeft + 24;
                }
                if (damage.HelmetDamage != 0)
                {
                    spriteBatch.Draw(character.Helmet.Icon, equipDmgSrcRect, character.Helmet.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    spriteBatch.Draw(equipDmgIcons[character.Helmet.health][Math.Max(0, character.Helmet.health - damage.HelmetDamage)], equipDmgDstRect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    equipDmgLeft += 50;
                }
            }
            catch
            {
                // The entry is written under the "Application Error" source in the Windows
                // Application log. Then the bare throw rethrows the original exception with its
                // stack trace.
                using (System.Diagnostics.EventLog log = new System.Diagnostics.EventLog("Application"))
                {
                    log.Source = "Application Error";
                    log.WriteEntry("WASH", System.Diagnostics.EventLogEntryType.Error);
                }
                throw;
            }
            try
            {
                // State icons use the same 120,50 origin and 50 px step as the equipment icons.
                int stateDmgLeft = 120, stateDmgTop = 50;
                foreach (StateChange stateChange in damage.inflictedStates)
                {
                    Rectangle stateChangeSrcRect = new Rectangle(stateDmgLeft, stateDmgTop, 24, 24);
                    Rectangle stateChangeDstRect = new Rectangle(stateDmgLeft + 24, stateDmgTop, 24, 24);
                    // Writes the character's current fill and the change's fill to the console for
                    // every state change on every draw.
                    Console.WriteLine("\n* Window Damage *" +
                        "\n - state fill = " + character.battleStatus.GetStateFill(stateChange.id) +
                        "\n - stateChange fill =" + stateChange.fill);
                    // Game must be a Hartacon for this cast. The state's icon comes from its db
                    // entry.
                    spriteBatch.Draw(((Hartacon)Game).db.StateData(stateChange.id).icon, stateChangeSrcRect, ((Hartacon)Game).db.StateData(stateChange.id).icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    // The row is the character's current fill for the state. The column is
                    // stateChange.fill - 1, capped at the row's last index. For example, current
                    // fill 2 and change fill 3 in a 5-icon row picks [2][2], and change fill 9
                    // picks [2][4]. A change fill of 0 gives index -1 and throws, which ends up in
                    // the handler below.
                    spriteBatch.Draw(stateDmgIcons[character.battleStatus.GetStateFill(stateChange.id)][Math.Min(stateDmgIcons[character.battleStatus.GetStateFill(stateChange.id)].Count - 1, stateChange.fill - 1)], stateChangeDstRect, stateDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    stateDmgLeft += 50;
                }
            }
            catch
            {
                using (System.Diagnostics.EventLog log = new System.Diagnostics.EventLog("Application"))
                {
                    log.Source = "Application Error";
                    log.WriteEntry("States Damage", System.Diagnostics.EventLogEntryType.Error);
                }
                throw;
            }
        }

        /// <summary>
        /// Stores the character and damage together before Refresh, so DrawOnContents never pairs
        /// one character with another's damage.
        /// </summary>
        public void RefreshData(Character character, Damage damage)
        {
            this.character = character;
            this.damage = damage;
            Refresh();
        }
    }
}

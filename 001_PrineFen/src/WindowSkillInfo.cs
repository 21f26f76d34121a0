/*
 * A details window that shows one skill: its icon and name, an optional MP cost, a description,
 * power values, equipment-crush icons, required weapon categories and classes, elements, status
 * effects and, after a short delay, a range-map preview. Setting Skill or ClassId to a new value
 * clears the range map and starts a 250 ms countdown. Update counts that down and, when it reaches
 * zero with a skill set, builds and starts a RangeMap from the current class, weapon and skill.
 * Update also flags the contents for a redraw every frame. DrawOnContents always paints the panel
 * frames, then draws the rest only when a skill is set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValsaRel;

namespace PrineFen
{
    class WindowSkillInfo : Window
    {
        private SkillData skill;
        /// <summary>
        /// Acts only on a real change: it drops the current map and restarts the 250 ms wait, so
        /// switching skills quickly keeps restarting the wait and only the last selection gets a
        /// map built.
        /// </summary>
        public SkillData Skill {
            set {
                if(skill != value) {
                    skill = value;
                    rangeMap = null;
                    waitCount = 250;
                }
            }
        }

        private WeaponData weapon;
        /// <summary>
        /// Unlike Skill and ClassId, this setter leaves rangeMap and waitCount alone, so a map that
        /// already exists keeps the weapon it was built with; the Range text still reads this field
        /// live.
        /// </summary>
        public WeaponData Weapon {
            set {
                if(weapon != value) {
                    weapon = value;
                }
            }
        }

        /// <summary>
        /// Null while the countdown runs or when no skill was set at zero; the whole
        /// Map/Range/Area/V-Range section is skipped while it is null.
        /// </summary>
        private RangeMap rangeMap = null;

        /// <summary>
        /// Milliseconds left before the range map is built; 0 means no build is pending.
        /// </summary>
        private double waitCount = 0;

        private int classId = 0;
        /// <summary>
        /// Negative input is clamped to 0 before comparing, so setting -3 while classId is already
        /// 0 changes nothing and does not restart the wait.
        /// </summary>
        public int ClassId {
            set {
                int testValue = value;
                if(testValue < 0) testValue = 0;

                if(classId != testValue) {
                    classId = testValue;
                    rangeMap = null;
                    waitCount = 250;
                }
            }
        }

        private Texture2D atkTag;
        private Texture2D intTag;
        private Texture2D resTag;
        private Texture2D wpnTag;
        private Texture2D shlTag;
        private Texture2D armTag;
        private Texture2D helTag;
        private Texture2D masterTag;
        private Texture2D warning;
        /// <summary>
        /// Indexed directly by StateCureFill, so valid fill values are 0 to 4.
        /// </summary>
        private Texture2D[] stateCureIcons;
        /// <summary>
        /// Filled in the order of GameValues.availableClasses, while the Requires row indexes it by
        /// class id, so position i holds the face of the i-th entry of that list.
        /// </summary>
        private List<Texture2D> classIcons;

        public bool showSp = false;
        public bool warningWeapon = false;
        public WindowSkillInfo(Game game, int x, int y)
            : base(game, x, y, 504, 360) {
            Z = 9050;
            title = "DETAILS";
        }

        protected override void LoadContent() {
            base.LoadContent();
            atkTag = Game.Content.Load<Texture2D>("Resources/Icons/Stats/ATK");
            intTag = Game.Content.Load<Texture2D>("Resources/Icons/Stats/INT");
            resTag = Game.Content.Load<Texture2D>("Resources/Icons/Stats/RES");
            wpnTag = Game.Content.Load<Texture2D>("Resources/Icons/Stats/WPN");
            shlTag = Game.Content.Load<Texture2D>("Resources/Icons/Stats/SHL");
            armTag = Game.Content.Load<Texture2D>("Resources/Icons/Stats/ARM");
            helTag = Game.Content.Load<Texture2D>("Resources/Icons/Stats/HEL");
            masterTag = Game.Content.Load<Texture2D>("Resources/Icons/Stats/MASTER");
            warning = Game.Content.Load<Texture2D>("Resources/Pictures/alarm");

            // The five cure textures are loaded from files named 0 to 4.
            stateCureIcons = new Texture2D[5];
            for(int i = 0; i < stateCureIcons.Length; i++) {
                stateCureIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateCure/" + i);
            }

            classIcons = new List<Texture2D>();
            foreach(int id in GameValues.availableClasses) {
                // Each face texture is looked up by the class name from the database, one per
                // available class id.
                classIcons.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Faces/" + ((Hartacon)Game).db.CharacterClassData(id).name));
            }
        }

        public override void Update(GameTime gameTime) {
            // The countdown runs only while time is pending. For example, at about 16.67 ms per
            // frame, 250 ms reaches zero after 15 frames; Math.Max keeps it from going below zero.
            if(waitCount > 0) {
                float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                waitCount = Math.Max(0, waitCount - elapsed);

                // If the countdown ends with no skill set, no map is built and waitCount stays at
                // 0 until a setter restarts it.
                if(waitCount == 0 && skill != null) {
                    rangeMap = new RangeMap(Game, classId, RangeType.Skill, weapon, skill, new Point(360, 144), spriteBatch);
                    rangeMap.Initialize();
                    rangeMap.Start();
                }
            }

            // Once built, the map advances every frame, whether or not a new build happened this
            // frame.
            if(rangeMap != null) {
                rangeMap.Update(gameTime);
            }

            base.Update(gameTime);
            // Set after base.Update so the contents are repainted every frame, which keeps the
            // range map's updates and the oscillator-driven warning blink visible.
            refreshContentsFlag = true;
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime) {
            // The six panels are drawn before the skill check, so an empty window still shows its
            // layout.
            DrawFrame(spriteBatch, new Rectangle(0, 0, 504, 48), skinTransparentBrownPanel);
            DrawFrame(spriteBatch, new Rectangle(0, 48, 216, 96), skinTransparentBrownPanel);
            DrawFrame(spriteBatch, new Rectangle(0, 144, 216, 48), skinTransparentBrownPanel);
            DrawFrame(spriteBatch, new Rectangle(0, 192, 216, 96), skinTransparentBrownPanel);
            DrawFrame(spriteBatch, new Rectangle(0, 288, 504, 72), skinTransparentBrownPanel);
            DrawFrame(spriteBatch, new Rectangle(216, 48, 288, 240), skinTransparentBrownPanel);

            Rectangle dest = new Rectangle(0, 0, 500, 440);
            if(skill == null) return;

            // Icone
            dest = new Rectangle(12, 12, 24, 24);
            Rectangle src = new Rectangle(0, 0, skill.icon.Width, skill.icon.Height);
            spriteBatch.Draw(skill.icon, dest, src, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

            // Nome e custo mp
            dest = new Rectangle(38, 12, 134, 24);
            DrawText(spriteBatch, font, skill.name, dest, textColor, textBorderColor, 0.1f);
            if(showSp) {
                dest = new Rectangle(418, 12, 48, 24);
                // sb is a shared builder that is cleared by setting Length to 0 before each number
                // is written.
                sb.Length = 0;
                sb.AppendNumber(skill.mpCost);
                DrawText(spriteBatch, numbersFont, sb.ToString(), dest, textColor, textBorderColor, 0.1f, TextAlign.Right);

                dest = new Rectangle(468, 12, 24, 24);
                DrawText(spriteBatch, systemFont, GameValues.MP_NAME, dest, Color.DeepSkyBlue, textBorderColor, 0.1f, TextAlign.Right);
            }

            // Descrizione
            dest = new Rectangle(0, 286, 120, 14);
            DrawText(spriteBatch, systemFont, "Description", dest, systemColor, textBorderColor, 0.1f);
            dest = new Rectangle(12, 300, 408, 48);
            int height;
            DrawText(spriteBatch, font, Utils.WrapText(font, skill.description, dest.Width, out height), dest, textColor, textBorderColor, 0.1f);

            // Informazioni aggiuntive
            // Effetto
            dest = new Rectangle(0, 46, 72, 14);
            DrawText(spriteBatch, systemFont, "Effect", dest, systemColor, textBorderColor, 0.1f);
            // Forza
            dest = new Rectangle(12, 72, 70, 24);
            DrawText(spriteBatch, font, "Power", dest, systemColor, systemBorderColor, 0.1f);

            // Power and mPower share this rectangle, and mPower is drawn second. Each is shown as
            // an absolute value whose colour marks the sign: power -30 draws "30" in LightGreen,
            // while mPower 30 draws "30" in Crimson.
            dest = new Rectangle(82, 66, 72, 34);
            Color textCol;
            if(skill.power != 0) {
                textCol = (skill.power >= 0) ? Color.White : Color.LightGreen;
                sb.Length = 0;
                sb.AppendNumber(Math.Abs(skill.power));
                DrawText(spriteBatch, largeFont, sb.ToString(), dest, textCol, textBorderColor, 0.1f, TextAlign.Right);
            }
            if(skill.mPower != 0) {
                textCol = (skill.mPower >= 0) ? Color.Crimson : Color.Pink;
                sb.Length = 0;
                sb.AppendNumber(Math.Abs(skill.mPower));
                DrawText(spriteBatch, largeFont, sb.ToString(), dest, textCol, textBorderColor, 0.1f, TextAlign.Right);
            }

            // Each crush type uses the same tag and icon positions, so if several are above zero
            // the later ones (armor last) are painted over the earlier ones. The icon row is power
            // - 1, so power 1 uses equipDmgIcons[0].
            if(skill.weaponCrushPower > 0) {
                dest = new Rectangle(68, 60, 48, 24);
                spriteBatch.Draw(wpnTag, dest, wpnTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                dest = new Rectangle(68, 80, 24, 24);
                spriteBatch.Draw(equipDmgIcons[skill.weaponCrushPower - 1][0], dest, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }

            if(skill.shieldCrushPower > 0) {
                dest = new Rectangle(68, 60, 48, 24);
                spriteBatch.Draw(shlTag, dest, shlTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                dest = new Rectangle(68, 80, 24, 24);
                spriteBatch.Draw(equipDmgIcons[skill.shieldCrushPower - 1][0], dest, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }

            if(skill.helmetCrushPower > 0) {
                dest = new Rectangle(68, 60, 48, 24);
                spriteBatch.Draw(helTag, dest, helTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                dest = new Rectangle(68, 80, 24, 24);
                spriteBatch.Draw(equipDmgIcons[skill.helmetCrushPower - 1][0], dest, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }

            if(skill.armorCrushPower > 0) {
                dest = new Rectangle(68, 60, 48, 24);
                spriteBatch.Draw(armTag, dest, armTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                dest = new Rectangle(68, 80, 24, 24);
                spriteBatch.Draw(equipDmgIcons[skill.armorCrushPower - 1][0], dest, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }

            // Only one stat tag is shown, chosen in the order ATK, INT, RES by the first factor
            // above zero.
            dest = new Rectangle(156, 72, 48, 24);
            if(skill.attackF > 0) {
                spriteBatch.Draw(atkTag, dest, atkTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }
            else if(skill.intF > 0) {
                spriteBatch.Draw(intTag, dest, intTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }
            else if(skill.resistF > 0) {
                spriteBatch.Draw(resTag, dest, resTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }

            // Richiede
            dest = new Rectangle(12, 108, 80, 24);
            DrawText(spriteBatch, systemFont, "Requires", dest, systemColor, systemBorderColor, 0.1f);
            // One offset is shared by weapon categories, classes and the warning, so icons run
            // right to left from x=180. For example, two categories and one class land at 180, 156
            // and 132.
            int offset = 0;
            foreach(WeaponCategory category in skill.requiredWeaponType) {
                dest = new Rectangle(180 - 24 * offset, 108, 24, 24);
                spriteBatch.Draw(weaponCategoryIcons[(int)category], dest, weaponCategoryIcons[(int)category].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                offset++;
            }
            foreach(int c in skill.requiredClass) {
                dest = new Rectangle(180 - 24 * offset, 108, 24, 24);
                spriteBatch.Draw(classIcons[c], dest, classIcons[c].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                offset++;
            }

            // The warning takes the next free slot after the requirements and appears only while
            // the oscillator is above 0.5, which makes it blink.
            if(warningWeapon && oscillator > 0.5f) {
                dest = new Rectangle(180 - 24 * offset, 108, 24, 24);
                spriteBatch.Draw(warning, dest, warning.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }

            // Elementi
            dest = new Rectangle(0, 142, 192, 14);
            DrawText(spriteBatch, systemFont, "Elemental Alignment", dest, systemColor, textBorderColor, 0.1f);

            dest = new Rectangle(12, 156, 24, 24);
            Color elColor;
            // Every element in the database gets a 24 px slot from x=12. It is drawn in full
            // colour when listed in skill.elements and dimmed otherwise.
            foreach(ElementData el in ((Hartacon)Game).db.elements) {
                elColor = (Array.IndexOf(skill.elements, el.element) > -1) ? Color.White : disabledColor128;

                spriteBatch.Draw(el.icon, dest, el.icon.Bounds, elColor, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

                dest.X += 24;
            }

            // Stati
            dest = new Rectangle(0, 190, 192, 14);
            DrawText(spriteBatch, systemFont, "Status Ailments", dest, systemColor, textBorderColor, 0.1f);

            int stateIndex = 0;
            Color stateColor;
            foreach(StateData state in ((Hartacon)Game).db.states) {
                // The states form a grid of four per row with 48 px columns and 24 px rows. For
                // example, stateIndex 5 is column 1, row 1, giving an icon at (60, 228) and a
                // badge at x=84.
                dest = new Rectangle(12 + (stateIndex % 4) * 48, 204 + (stateIndex / 4) * 24, 24, 24);
                stateColor = (skill.AffectsState(state.id)) ? Color.White : disabledColor128;

                spriteBatch.Draw(state.icon, dest, state.icon.Bounds, stateColor, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                dest = new Rectangle(36 + (stateIndex % 4) * 48, 204 + (stateIndex / 4) * 24, 20, 24);
                // The inflict badge uses fill - 1 as its index. The cure badge is drawn afterwards
                // in the same rectangle, so it covers the inflict badge when a skill does both.
                if(skill.InflictsState(state.id)) {
                    spriteBatch.Draw(stateDmgIcons[0][skill.StateInflictFill(state.id) - 1], dest, stateDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                }
                if(skill.CuresState(state.id)) {
                    spriteBatch.Draw(stateCureIcons[skill.StateCureFill(state.id)], dest, stateCureIcons[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                }

                stateIndex++;
            }

            // This section waits for the map, so Range, Area and V-Range appear only after the
            // countdown has built it.
            if(rangeMap != null) {
                // Range map
                rangeMap.Draw(spriteBatch);

                dest = new Rectangle(216, 46, 144, 14);
                DrawText(spriteBatch, systemFont, "Map", dest, systemColor, textBorderColor, 0.1f);

                // Dati range e area
                dest = new Rectangle(228, 204, 110, 24);
                DrawText(spriteBatch, systemFont, "Range", dest, systemColor, systemBorderColor, 0.1f);
                dest = new Rectangle(434, 204, 50, 24);
                sb.Length = 0;
                // Only Line skills show a range; other area types show "---". When weaponRange is
                // set, the weapon's range is used and "*" is appended, so a weapon range of 1 to 2
                // reads "1/2*".
                if(skill.areaType == AreaType.Line) {
                    // weapon is read only on this weaponRange branch.
                    int s = skill.weaponRange ? weapon.minRange : skill.minRange;
                    int e = skill.weaponRange ? weapon.maxRange : skill.maxRange;
                    sb.AppendNumber(s);
                    sb.Append("/");
                    sb.AppendNumber(e);
                    if(skill.weaponRange) sb.Append("*");
                }
                else {
                    sb.Append("---");
                }
                DrawText(spriteBatch, numbersFont, sb.ToString(), dest, textColor, textBorderColor, 0.1f, TextAlign.Right);

                dest = new Rectangle(228, 228, 110, 24);
                DrawText(spriteBatch, systemFont, "Area", dest, systemColor, systemBorderColor, 0.1f);
                dest = new Rectangle(434, 228, 50, 24);
                sb.Length = 0;
                if(skill.areaType == AreaType.Line) {
                    // The stored area is shown plus one, so area 0 reads "1".
                    sb.AppendNumber(skill.area + 1);
                }
                else {
                    sb.Append("---");
                }
                DrawText(spriteBatch, numbersFont, sb.ToString(), dest, textColor, textBorderColor, 0.1f, TextAlign.Right);

                dest = new Rectangle(228, 252, 110, 24);
                DrawText(spriteBatch, systemFont, "V-Range", dest, systemColor, systemBorderColor, 0.1f);
                dest = new Rectangle(400, 252, 84, 24);
                sb.Length = 0;
                // Shown as upward then downward reach; maxHeight 2 and minHeight 3 read "+2/-3".
                sb.Append("+");
                sb.AppendNumber(skill.maxHeight);
                sb.Append("/-");
                sb.AppendNumber(skill.minHeight);
                DrawText(spriteBatch, numbersFont, sb.ToString(), dest, textColor, textBorderColor, 0.1f, TextAlign.Right);
            }
        }
    }
}

/*
 * Builds a standalone preview of a weapon's or skill's reach: a 21 by 21 grid with a newly
 * generated character of the given class on the center tile, and tile markers placed around it.
 * The constructor sets up the camera and the character. Start fills the marker list and picks a
 * zoom from how far its scan reached. Each frame, Update advances the markers and the character's
 * pose, and Draw renders the markers followed by the character. Start has to run before Update or
 * Draw, because the marker list is only created there.
 */
using System.Collections.Generic;
using ValsaRel;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen {
    class RangeMap : DrawableGameComponent {
        RangeType rangeType;
        ValsaRel.WeaponData weaponData;
        SkillData skillData;
        List<MapObject> areaIndicators;
        public Camera camera;

        /// <summary>
        /// width and height are passed to every marker and to the character when their screen
        /// positions are computed; center is the tile the character stands on, and every marker
        /// offset is added to it.
        /// </summary>
        public int width, height;
        public int center;

        private Point mapCenter;

        private Character character;
        private List<Animation> spriteset;
        private int classId;
        private Game game;
        private SpriteBatch spriteBatch;

        public RangeMap(Game game, int classId, RangeType rangeType, ValsaRel.WeaponData weaponData, SkillData skillData,Point screenCenter, SpriteBatch spriteBatch) : base(game) {
            this.game = game;
            this.spriteBatch = spriteBatch;

            this.width = 21; this.height = 21; center = 11;
            this.mapCenter = new Point(center, center);
            this.spriteset = new List<Animation>();

            // The camera gets the screen center and a fixed 1150 by 525 size; the zoom of 4 set
            // here lasts only until Start replaces it.
            this.camera = new Camera(screenCenter, new Point(1150, 525));
            camera.InstantSetZoom(4f);


            this.rangeType = rangeType;
            this.weaponData = weaponData;
            this.skillData = skillData;
            this.classId = classId;

            // A preview character of the requested class is generated from the database, seeded
            // with the current millisecond (0 to 999); its map position of 11,11 matches
            // mapCenter, so the markers surround it.
            character = ((Hartacon)game).db.GenerateCharacter(new HTRandom(System.DateTime.Now.Millisecond), 0, classId, 0, false, 0);
            character.MapPosition = new Vector2(11, 11);

        }
        public override void Initialize() {
            base.Initialize();
            // The class is initialized here, after the base component, and before Start reads its
            // idle animation.
            character.characterClass.Initialize();
        }

        public void Start() {
            character.characterPose = character.characterClass.idleAnimation;

            // Each call builds a new list, so calling Start again drops the earlier markers
            // instead of adding to them.
            areaIndicators = new List<MapObject>();
            // hardSetZoom keeps the largest distance from the center over all scanned tiles; it
            // starts at 1, so the final zoom is never below 1.5.
            double hardSetZoom = 1;
            switch (rangeType) {
                case RangeType.Weapon:
                    // Every offset in the square from -maxRange to +maxRange is scanned, and
                    // GameMap.AttackRangeCheckOk decides which tiles get an attack marker; with
                    // maxRange 2 that is 5 by 5 = 25 checks. The distance counts toward the zoom
                    // for every scanned tile, whether it is marked or not.
                    for (int i = -weaponData.maxRange; i < weaponData.maxRange + 1; i++)
                        for (int j = -weaponData.maxRange; j < weaponData.maxRange + 1; j++) {
                            Point treaded = Iso.Add(mapCenter, new Point(i, j));
                            hardSetZoom = System.Math.Max(hardSetZoom, Iso.Distance(mapCenter, treaded));
                            if (GameMap.AttackRangeCheckOk(weaponData, mapCenter, treaded)) {
                                MapObject mo = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackRange"), MapObjectType.RangeIndicator, spriteBatch);
                                mo.Initialize();
                                mo.x = treaded.X;
                                mo.y = treaded.Y;
                                mo.height = 0;
                                areaIndicators.Add(mo);
                            }
                        }
                    break;
                case RangeType.Skill:
                    switch (skillData.areaType) {
                        case AreaType.All:
                            // When the skill uses the weapon's reach, min and max come from
                            // weaponData, otherwise from the skill. Only tiles with min <=
                            // distance <= max get a range marker, so min 2 and max 3 gives a ring
                            // with the inner tiles left bare.
                            int min = skillData.weaponRange ? weaponData.minRange : skillData.minRange;
                            int max = skillData.weaponRange ? weaponData.maxRange : skillData.maxRange;
                            for (int i = -max; i < max + 1; i++)
                                for (int j = -max; j < max + 1; j++) {
                                    Point treaded = Iso.Add(mapCenter, new Point(i, j));
                                    hardSetZoom = System.Math.Max(hardSetZoom, Iso.Distance(mapCenter, treaded));
                                    if (Iso.Distance(mapCenter, treaded) >= min && Iso.Distance(mapCenter, treaded) <= max) {
                                        MapObject mo = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillRange"), MapObjectType.RangeIndicator, spriteBatch);
                                        mo.Initialize();
                                        mo.x = treaded.X;
                                        mo.y = treaded.Y;
                                        mo.height = 0;
                                        areaIndicators.Add(mo);
                                    }
                                }

                            // A second pass marks the skill's area around the center with
                            // SkillArea tiles. It adds to the same list, so a tile covered by both
                            // passes holds two markers, and the area marker is drawn after the
                            // range marker.
                            for (int i = -skillData.area; i < skillData.area + 1; i++)
                                for (int j = -skillData.area; j < skillData.area + 1; j++) {
                                    Point treaded = Iso.Add(mapCenter, new Point(i, j));
                                    hardSetZoom = System.Math.Max(hardSetZoom, Iso.Distance(mapCenter, treaded));
                                    if (Iso.Distance(mapCenter, treaded) <= skillData.area) {
                                        MapObject mo = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillArea"), MapObjectType.AreaIndicator, spriteBatch);
                                        mo.Initialize();
                                        mo.x = treaded.X;
                                        mo.y = treaded.Y;
                                        mo.height = 0;
                                        areaIndicators.Add(mo);
                                    }
                                }
                            break;
                        case AreaType.Target:
                            // Target skills use explicit offsets instead of a radius: each target
                            // tile gets an area marker and each support tile a support marker,
                            // with no distance check.
                            foreach (Point targetTile in skillData.targetTiles) {
                                Point treaded = Iso.Add(mapCenter, targetTile);
                                hardSetZoom = System.Math.Max(hardSetZoom, Iso.Distance(mapCenter, treaded));
                                MapObject mo = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillArea"), MapObjectType.AreaIndicator, spriteBatch);
                                mo.Initialize();
                                mo.x = treaded.Y;
                                mo.y = treaded.X;
                                mo.height = 0;
                                areaIndicators.Add(mo);
                            }
                            foreach(Point supportTile in skillData.supportTiles) {
                                Point treaded = Iso.Add(mapCenter, supportTile);
                                hardSetZoom = System.Math.Max(hardSetZoom, Iso.Distance(mapCenter, treaded));
                                MapObject mo = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportArea"), MapObjectType.SupportIndicator, spriteBatch);
                                mo.Initialize();
                                mo.x = treaded.Y;
                                mo.y = treaded.X;
                                mo.height = 0;
                                areaIndicators.Add(mo);
                            }
                            break;
                    }
                    break;
            }
            // Zoom grows by half a step per tile of reach; a largest distance of 4 gives 1 + 4 / 2
            // = 3.
            camera.InstantSetZoom(1f + 1f * (float)hardSetZoom / 2f);
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            camera.Update(gameTime);
            // Only the current pose is advanced, so Start must already have set it to the idle
            // animation.
            character.characterPose.Update(gameTime);
            UpdateTiles(gameTime);
        }

        private void UpdateTiles(GameTime gameTime) {

            foreach (var mo in areaIndicators) {
                // Screen placement is recomputed from the camera every frame, so camera offset,
                // rotation and zoom changes reach every marker before drawing.
                mo.UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
                mo.Update(gameTime);
            }
            character.UpdateScreenProperties(width, height, 0, camera.offset, camera.rotation, camera.Zoom);
        }

        /// <summary>
        /// This is an overload taking a SpriteBatch, not the component's Draw(GameTime), so the
        /// owner has to call it itself inside its own batch.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch) {
            // spriteset is refilled from the markers on every call and drawn in list order; the
            // character is submitted last, after every marker.
            spriteset.Clear();
            foreach (var mo in areaIndicators) {
                spriteset.Add(mo.sprite);
            }
            foreach (var a in spriteset) {
                a.Draw(spriteBatch);
            }
            character.characterPose.Draw(spriteBatch);
        }
    }
}

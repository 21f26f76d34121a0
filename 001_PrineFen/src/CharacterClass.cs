/*
 * Holds one character class: its base stats, stat rank strings, elemental affinities, usable
 * weapon categories and the animations drawn for it. The constructor copies every value from a
 * CharacterClassData record. LoadContent then loads the portrait, the mugshot and the idle
 * animation by the class name. LoadBattleContent must run before SkillAnimation or
 * AttackAnimation, because those read lists that it creates. Every animation comes from one list
 * asset at a fixed index and gets the same origin shift and scale.
 */
namespace PrineFen
{
    using System.Collections.Generic;
    using ValsaRel;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class CharacterClass : DrawableGameComponent
    {
        public Animation idleAnimation;
        public Animation guardAnimation;
        public Animation walkAnimation;
        public Animation jumpAnimation;
        public Animation struckAnimation;
        /// <summary>
        /// Both lists stay null until LoadBattleContent runs, which puts one animation in each.
        /// </summary>
        public List<Animation> skillAnimations;
        public List<Animation> attackAnimations;
        /// <summary>
        /// ElementalAffinity reads this list. It is the same List object held by the
        /// CharacterClassData it came from, not a copy, and the same holds for usableWeapons.
        /// </summary>
        public List<ElementalAffinity> elementalAffinities;
        public List<WeaponCategory> usableWeapons;
        public string name;
        public int id;
        public Texture2D mugshot;
        public Texture2D portrait;
        public int strength;
        public int intelligence;
        public int speed;
        public int accuracy;
        public int dexterity;
        public int resist;
        public int vitality;
        public int maxHp;
        public int maxMp;
        public int walkRange;
        public int jump;
        public string strengthRank;
        public string intelligenceRank;
        public string accuracyRank;
        public string dexterityRank;
        public string vitalityRank;
        public string resistRank;
        public string speedRank;
        public string maxHpRank;
        public string maxMpRank;
        public string walkRangeRank;
        public string jumpRank;
        public int height;
        public bool isMagicMaster;
        public bool isFlying;
        /// <summary>
        /// Every animation this class creates gets this scale, and nothing here changes it from 1.
        /// </summary>
        private float scale = 1f;

        public CharacterClass(Game game, CharacterClassData data)
            : base(game)
        {
            this.name = data.name;
            this.id = data.id;
            this.maxHp = data.MaxHP;
            this.maxMp = data.MaxMP;
            this.walkRange = data.WalkRange;
            this.jump = data.Jump;
            this.strength = data.Strength;
            this.intelligence = data.Intelligence;
            this.accuracy = data.Accuracy;
            this.dexterity = data.Dexterity;
            this.vitality = data.Vitality;
            this.resist = data.Resist;
            this.speed = data.Speed;
            this.maxHpRank = data.MaxHPRank;
            this.maxMpRank = data.MaxMPRank;
            this.walkRangeRank = data.WalkRangeRank;
            this.jumpRank = data.JumpRank;
            this.strengthRank = data.StrengthRank;
            this.intelligenceRank = data.IntelligenceRank;
            this.accuracyRank = data.AccuracyRank;
            this.dexterityRank = data.DexterityRank;
            this.vitalityRank = data.VitalityRank;
            this.resistRank = data.ResistRank;
            this.speedRank = data.SpeedRank;
            this.elementalAffinities = data.elementalAffinities;
            this.usableWeapons = data.usableWeapons;
            this.height = data.height;
            this.isMagicMaster = data.isMagicMaster;
            this.isFlying = data.isFlying;
        }

        protected override void LoadContent()
        {
            // Portrait and mugshot assets are named after the class, so the class name must match
            // an asset in both folders.
            this.portrait = Game.Content.Load<Texture2D>("Resources/Pictures/Portraits/" + this.name);
            this.mugshot = Game.Content.Load<Texture2D>("Resources/Pictures/Mugshots/" + this.name);
            string animationPath = "XML/Animations/CharacterClasses/" + this.name;
            // The list is read by position: 0 attack, 1 guard, 2 idle, 3 jump, 4 skill, 5 struck,
            // 6 walk. This method needs at least three entries and LoadBattleContent needs seven.
            List<AnimationData> animations = Game.Content.Load<List<AnimationData>>(animationPath);
            this.idleAnimation = new Animation(Game, animations[2]);
            this.idleAnimation.Initialize();
            // The origin grows by half the width minus 50 and by the full height minus 25. For a
            // 200 by 150 frame, ox grows by 50 and oy by 125. Every battle animation below gets
            // the same shift.
            this.idleAnimation.ox += this.idleAnimation.Width / 2 - 50;
            this.idleAnimation.oy += this.idleAnimation.Height - 25;
            this.idleAnimation.scale = this.scale;
        }

        public void LoadBattleContent()
        {
            string animationPath = "XML/Animations/CharacterClasses/" + this.name;
            // This loads the same asset as LoadContent. ContentManager caches by asset name, so
            // the same list instance comes back instead of a fresh read.
            List<AnimationData> animations = Game.Content.Load<List<AnimationData>>(animationPath);
            this.attackAnimations = new List<Animation>();
            this.attackAnimations.Add(new Animation(Game, animations[0]));
            this.attackAnimations[0].Initialize();
            this.attackAnimations[0].ox += this.attackAnimations[0].Width / 2 - 50;
            this.attackAnimations[0].oy += this.attackAnimations[0].Height - 25;
            this.attackAnimations[0].scale = this.scale;
            this.guardAnimation = new Animation(Game, animations[1]);
            this.guardAnimation.Initialize();
            this.guardAnimation.ox += this.guardAnimation.Width / 2 - 50;
            this.guardAnimation.oy += this.guardAnimation.Height - 25;
            this.guardAnimation.scale = this.scale;
            this.jumpAnimation = new Animation(Game, animations[3]);
            this.jumpAnimation.Initialize();
            this.jumpAnimation.ox += this.jumpAnimation.Width / 2 - 50;
            this.jumpAnimation.oy += this.jumpAnimation.Height - 25;
            this.jumpAnimation.scale = this.scale;
            this.skillAnimations = new List<Animation>();
            this.skillAnimations.Add(new Animation(Game, animations[4]));
            this.skillAnimations[0].Initialize();
            this.skillAnimations[0].ox += this.skillAnimations[0].Width / 2 - 50;
            this.skillAnimations[0].oy += this.skillAnimations[0].Height - 25;
            this.skillAnimations[0].scale = this.scale;
            this.struckAnimation = new Animation(Game, animations[5]);
            this.struckAnimation.Initialize();
            this.struckAnimation.ox += this.struckAnimation.Width / 2 - 50;
            this.struckAnimation.oy += this.struckAnimation.Height - 25;
            this.struckAnimation.scale = this.scale;
            this.walkAnimation = new Animation(Game, animations[6]);
            this.walkAnimation.Initialize();
            this.walkAnimation.ox += this.walkAnimation.Width / 2 - 50;
            this.walkAnimation.oy += this.walkAnimation.Height - 25;
            this.walkAnimation.scale = this.scale;
        }

        public Animation SkillAnimation(int id)
        {
            // The match uses a texture name built from the class name and the id padded to four
            // digits, so id 7 looks for a name ending in Skill_0007.
            foreach (Animation a in this.skillAnimations)
            {
                if (a.textureName == "CharacterClasses/" + this.name + "/Skill_" + id.ToString("d4"))
                {
                    return a;
                }
            }
            // With no match, the method falls back to the first entry. LoadBattleContent adds only
            // one entry, so the match and the fallback are the same object unless more entries are
            // added.
            return this.skillAnimations[0]; // just to return something
        }

        public Animation AttackAnimation(Weapon weapon)
        {
            // A null weapon skips the search and goes straight to the first attack animation.
            // Otherwise the texture name must end in Attack_ followed by weapon.Name().
            if (weapon != null)
            {
                foreach (Animation a in this.attackAnimations)
                {
                    if (a.textureName == "CharacterClasses/" + this.name + "/Attack_" + weapon.Name())
                    {
                        return a;
                    }
                }
            }

            return this.attackAnimations[0]; // just to return something
        }

        public int ElementalAffinity(Element element)
        {
            // The first entry for the element gives the result. An element with no entry yields
            // 100.
            foreach (ElementalAffinity affinity in this.elementalAffinities)
            {
                if (affinity.element == element)
                {
                    return affinity.affinity;
                }
            }

            return 100;
        }
    }
}

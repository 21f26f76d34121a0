/*
 * Holds one battle action as a mutable record: an action type, skill, item and weapon ids, a path
 * of points walked before acting, a target area center, a facing direction and an AI score. Each
 * setter (Guard, Skip, Equip, Quit, Attack, Skill) sets the type and only the fields that action
 * uses. Values left over from an earlier action stay unless Clear runs first. Serialize and
 * Deserialize write and read the same fixed sequence of ints over a NetMessage.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaRel;
using BelveVik;

namespace PrineFen
{
    public class BattleAction
    {
        private BattleActionType type;
        private int skillId;
        public int itemId;
        public int weaponId;
        public int weaponHealth;
        public List<Point> preActionPath;
        public Point areaCenter;
        private Direction direction;
        public double aiScore;

        public BattleActionType Type { get { return type; }}
        public int SkillId { get {return skillId;} }
        public Direction Direction { get { return direction; } }

        public BattleAction() {
        }

        /// <summary>
        /// Resets type, ids, path, area and score for reuse; weaponId and weaponHealth are not
        /// touched here.
        /// </summary>
        public void Clear() {
            type = BattleActionType.Skip;
            skillId = 0;
            itemId = 0;
            preActionPath = new List<Point>();
            areaCenter = Point.Zero;
            direction = ValsaRel.Direction.East;
            aiScore = 0;
        }

        public void Guard(List<Point> preActionPath, Direction direction) {
            type = BattleActionType.Guard;
            this.preActionPath = preActionPath;
            this.direction = direction;
        }

        public void Skip(List<Point> preActionPath, Direction direction) {
            type = BattleActionType.Skip;
            this.preActionPath = preActionPath;
            this.direction = direction;
        }

        public void Equip(List<Point> preActionPath, Direction direction, int weaponId, int weaponHealth) {
            type = BattleActionType.Equip;
            this.weaponId = weaponId;
            this.weaponHealth = weaponHealth;
            this.preActionPath = preActionPath;
            this.direction = direction;
        }

        public void Quit() {
            type = BattleActionType.Quit;
            preActionPath = new List<Point>();
        }

        public void Attack(Point areaCenter, List<Point> preActionPath, Direction direction) {
            type = BattleActionType.Attack;
            this.preActionPath = preActionPath;
            this.areaCenter = areaCenter;
            this.direction = direction;
        }

        /// <summary>
        /// Only the id of the skill is kept, so skill must not be null.
        /// </summary>
        public void Skill(Point areaCenter, Direction direction, SkillData skill, List<Point> preActionPath) {
            type = BattleActionType.Skill;
            this.areaCenter = areaCenter;
            this.direction = direction;
            this.skillId = skill.id;
            this.preActionPath = preActionPath;
        }


        /// <summary>
        /// preActionPath must not be null here, and the constructor leaves it null. Writes 9 + 2n
        /// ints for a path of n points; a two-point path gives 13 ints: five header values, the
        /// count 2, four coordinates, then area X, Y and direction.
        /// </summary>
        public void Serialize(NetMessage msg) {
            msg.Write((int)type);
            msg.Write(skillId);
            msg.Write(itemId);
            msg.Write(weaponId);
            msg.Write(weaponHealth);
            msg.Write(preActionPath.Count);
            for (int i = 0; i < preActionPath.Count; i++) {
                msg.Write(preActionPath[i].X);
                msg.Write(preActionPath[i].Y);
            }
            msg.Write(areaCenter.X);
            msg.Write(areaCenter.Y);
            msg.Write((int)direction);
        }

        /// <summary>
        /// Reads back in exactly the order Serialize wrote. The enum casts accept any int without
        /// checking it.
        /// </summary>
        public void Deserialize(NetMessage inc) {
            type = (BattleActionType)inc.ReadInt32();
            skillId = inc.ReadInt32();
            itemId = inc.ReadInt32();
            weaponId = inc.ReadInt32();
            weaponHealth = inc.ReadInt32();
            int n = inc.ReadInt32();
            preActionPath = new List<Point>();
            for (int i = 0; i < n; i++) {
                // C# evaluates arguments left to right, so X is read before Y, matching the write
                // order.
                preActionPath.Add(new Point(inc.ReadInt32(), inc.ReadInt32()));
            }
            areaCenter = new Point(inc.ReadInt32(), inc.ReadInt32());
            direction = (Direction)inc.ReadInt32();
        }
    }
}

/*
 * Holds the settings for one battle as six indexed options and turns those indexes into rule
 * values through parallel lookup tables. It also rolls gold and equipment rewards, and writes or
 * reads the whole setup to a network message. The properties read options by list position, so the
 * constructor's order is what ties each option to its table. MakePrizes clears and refills the
 * reward fields from the alliances' character levels. Serialize and Deserialize must write and
 * read the same fields in the same order, including inline map data for map ids of 500 and up.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using ValsaRel;
using BelveVik;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    public class BattleOptions : GameComponent
    {
        /// <summary>
        /// Six options in fixed order: mode, character count, match duration, raise timeout,
        /// placement, turn timeout. Each value is an index into a table, except the character
        /// count, which is used as the number itself.
        /// </summary>
        public List<Option> options;
        /// <summary>
        /// These three tables are indexed by the mode option, with one entry per mode label; for
        /// example, index 3 ("2 vs 2") gives 2 alliances, 4 parties and 4 characters.
        /// </summary>
        public List<int> maxAlliancesValues = new List<int> { 2, 3, 4, 2, 3, 2 };
        public List<int> maxPartiesValues = new List<int> { 2, 3, 4, 4, 6, 6 };
        public List<int> maxCharactersValues = new List<int> { 8, 8, 4, 4, 4, 4 };
        /// <summary>
        /// Indexed by the match duration, raise timeout and turn timeout options respectively;
        /// int.MaxValue sits in the position of each "Infinite" label.
        /// </summary>
        public List<int> matchDurationValues = new List<int> { 50, 100, int.MaxValue };
        public List<int> raiseTimeoutValue = new List<int> { 1, 31, int.MaxValue };
        public List<int> turnTimeoutValue = new List<int> { 60, 120, 180, int.MaxValue };
        public int MaxAlliances { get { return maxAlliancesValues[options[0].value]; } }
        public int MaxParties { get { return maxPartiesValues[options[0].value]; } }
        public int MaxCharacters { get { return maxCharactersValues[options[0].value]; } }
        public int MatchDuration { get { return matchDurationValues[options[2].value]; } }
        public int RaiseTimeout { get { return raiseTimeoutValue[options[3].value]; } }
        /// <summary>
        /// The getter returns the mapped seconds, but the setter stores the raw index, so setting 1
        /// makes the getter return 120.
        /// </summary>
        public int TurnTimeout { get { return turnTimeoutValue[options[5].value]; } set { options[5].value = value; } }
        /// <summary>
        /// Placement indexes 0, 1 and 2 line up with the Random, Party and RndParty labels, so
        /// exactly one of these three flags is true while the index is in that range.
        /// </summary>
        public bool IsRandomPlacement { get { return options[4].value == 0; } }
        public bool IsTeamPlacement { get { return options[4].value == 1; } }
        public bool IsRandomizedTeamPlacement { get { return options[4].value == 2; } }
        /// <summary>
        /// Reads and writes the character count directly, not through a table.
        /// </summary>
        public int NumCharacters { get { return options[1].value; } set { options[1].value = value; } }
        public int Placement { set { options[4].value = value; } }

        public MapData mapData;
        public int mapId;

        public List<Prize> winnerPrizes;
        public List<Prize> losersPrizes;
        public int winnersGold;
        public int losersGold;

        public GameMode battleType;
        public Stage stage;

        public BattleOptions(Game game, GameMode battleType)
            : base(game)
        {
            this.battleType = battleType;
            winnerPrizes = new List<Prize>();
            losersPrizes = new List<Prize>();
            winnersGold = 0;
            losersGold = 0;

            // The position of each entry is what the properties above index, so reordering this
            // list changes which table each option feeds.
            options = new List<Option>
            {
                new Option("Mode", new List<string> { "2 Parties", "3 Parties ", "4 Parties", "2 vs 2", "2 vs 2 vs 2", "3 vs 3"}, 2),
                new Option("Characters", 1, 8, 4),
                new Option("Match Duration", new List<string> { "50 Turns", "100 Turns", "Infinite" }, 2),
                new Option("Raise Timeout", new List<string> { "0 Turns", "30 Turns", "Infinite" }, 1),
                new Option("Placement", new List<string> { "Random", "Party", "RndParty" }, 1),
                new Option("Turn Timeout", new List<string> { "60s", "120s", "180s", "Infinite" }, 1)
            };
        }

        /// <summary>
        /// Recomputes gold and winner prizes from scratch; the first lines clear the previous
        /// result so totals never add up across calls.
        /// </summary>
        public void MakePrizes(List<Alliance> alliances, int dungeonDepth, bool regularEquipment, bool specialEquipment)
        {
            winnersGold = 0;
            losersGold = 0;
            winnerPrizes.Clear();
            losersPrizes.Clear();

            // Casual and practice modes leave zero gold and no prizes.
            if (battleType == GameMode.CasualPvP || battleType == GameMode.PracticePvP)
                return;

            double avgLevel = GetAvgLevel(alliances);

            DateTime dt = DateTime.Now;
            HTRandom random = new HTRandom(dt.Millisecond);
            // Gold scales with 2^(avgLevel/5). At average level 10 the factor is 4, so winners get
            // a base of up to 400 and losers up to 100. Each party then adds up to 40 (winners) or
            // 10 (losers) per character.
            winnersGold += (int)(random.NextDouble() * Math.Pow(2, avgLevel / 5d) * 100);
            losersGold += (int)(random.NextDouble() * Math.Pow(2, avgLevel / 5d) * 25);
            foreach (Alliance alliance in alliances)
                foreach (Party party in alliance.parties)
                {
                    winnersGold += (int)(random.NextDouble() * Math.Pow(2, avgLevel / 5d) * 10 * party.characters.Count);
                    losersGold += (int)(random.NextDouble() * Math.Pow(2, avgLevel / 5d) * 2.5d * party.characters.Count);
                }
                        
            // Each item roll succeeds with a chance of 25% plus 5% per dungeon level, checked
            // separately for the sword and the chest piece; at depth 3 that is 40% each.
            if (random.NextDouble() * 100 < 25 + 5 * dungeonDepth)
            {
                WeaponData weaponData = ((Hartacon)Game).db.GetRandomWeapon(
                        GameValues.CharacterToEquipmentLevel((int)avgLevel), WeaponCategory.Sword,
                        regularEquipment, specialEquipment, new HTRandom(DateTime.Now.Millisecond));
                // A null lookup result adds no prize.
                if (weaponData != null)
                {
                    Prize prize = new Prize();
                    prize.equipmentType = weaponData.type;
                    prize.equipmentId = weaponData.id;
                    winnerPrizes.Add(prize);
                }
            }
            
            if (random.NextDouble() * 100 < 25 + 5 * dungeonDepth)
            {
                ProtectionData protectionData = ((Hartacon)Game).db.GetRandomProtection(
                    GameValues.CharacterToEquipmentLevel((int)avgLevel), EquipmentType.ChestPiece,
                    regularEquipment, specialEquipment, new HTRandom(DateTime.Now.Millisecond));
                if (protectionData != null)
                {
                    Prize prize = new Prize();
                    prize.equipmentType = protectionData.type;
                    prize.equipmentId = protectionData.id;
                    winnerPrizes.Add(prize);
                }
            }
        }

        /// <summary>
        /// Averages the levels of characters marked for battle across all parties, then rounds with
        /// Math.Round's default round-half-to-even: levels 3 and 4 give 4, and levels 4 and 5 also
        /// give 4.
        /// </summary>
        private double GetAvgLevel(List<Alliance> alliances)
        {
            double total = 0;
            int teamSize = 0;
            foreach (Alliance alliance in alliances)
                foreach (Party party in alliance.parties)
                    foreach (Character character in party.characters)
                        if (character.selectedForBattle)
                        {
                            total += character.level;
                            teamSize++;
                        }

            total = Math.Round(total / teamSize, 0);
            return Math.Floor(total);
        }

        /// <summary>
        /// The field order here is the wire format that Deserialize reads back; changing one side
        /// means changing the other.
        /// </summary>
        public void Serialize(NetMessage msg)
        {
            msg.Write((int)battleType);
            msg.Write(mapId);
            // Maps with id 500 and above send their map data inline after the id; lower ids send
            // only the id.
            if (mapId >= 500)
                ((Hartacon)Game).db.MapData(mapId).Serialize(msg);
            msg.Write(options[0].value);
            msg.Write(options[1].value);
            msg.Write(options[2].value);
            msg.Write(options[3].value);
            msg.Write(options[4].value);
            msg.Write(options[5].value);

            // Each prize list is written as a count followed by type and id pairs.
            msg.Write(winnerPrizes.Count);
            foreach (Prize prize in winnerPrizes)
            {
                msg.Write((int)prize.equipmentType);
                msg.Write(prize.equipmentId);
            }

            msg.Write(losersPrizes.Count);
            foreach (Prize prize in losersPrizes)
            {
                msg.Write((int)prize.equipmentType);
                msg.Write(prize.equipmentId);
            }
            msg.Write(winnersGold);
            msg.Write(losersGold);
        }

        /// <summary>
        /// Overwrites every field from the message in Serialize's order. mapData is always replaced
        /// by a new instance, which is filled only for ids of 500 and up.
        /// </summary>
        public void Deserialize(NetMessage inc)
        {
            battleType = (GameMode)inc.ReadInt32();
            mapId = inc.ReadInt32();
            mapData = new MapData();
            if (mapId >= 500)
                mapData.Deserialize(inc);
            // Table-backed indexes are clamped so the properties stay inside their lists; the
            // character count and placement are stored as read.
            options[0].value = ClampIndex(inc.ReadInt32(), maxAlliancesValues.Count);
            options[1].value = inc.ReadInt32();
            options[2].value = ClampIndex(inc.ReadInt32(), matchDurationValues.Count);
            options[3].value = ClampIndex(inc.ReadInt32(), raiseTimeoutValue.Count);
            options[4].value = inc.ReadInt32();
            options[5].value = ClampIndex(inc.ReadInt32(), turnTimeoutValue.Count);

            winnerPrizes.Clear();
            losersPrizes.Clear();
            int numItems = inc.ReadInt32();
            for (int i = 0; i < numItems; i++)
            {
                Prize prize = new Prize();
                prize.equipmentType = (EquipmentType)inc.ReadInt32();
                prize.equipmentId = inc.ReadInt32();
                winnerPrizes.Add(prize);
            }
            numItems = inc.ReadInt32();
            for (int i = 0; i < numItems; i++)
            {
                Prize prize = new Prize();
                prize.equipmentType = (EquipmentType)inc.ReadInt32();
                prize.equipmentId = inc.ReadInt32();
                losersPrizes.Add(prize);
            }
            winnersGold = inc.ReadInt32();
            losersGold = inc.ReadInt32();
        }

        /// <summary>
        /// Limits an index to 0..count-1: with count 3, 7 becomes 2 and -1 becomes 0.
        /// </summary>
        private static int ClampIndex(int value, int count)
        {
            return Math.Max(0, Math.Min(value, count - 1));
        }
    }

}

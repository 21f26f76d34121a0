/*
 * Models a map location as its stages and recruitable characters, and restores it from saved data.
 * A new Location starts inactive at level 1 with only the first stage from its data. SetupStages
 * later sets the level, appends further stages for dungeons, and spreads the stage levels. The
 * load constructor rebuilds stages from saved ids through the game's database and recreates
 * recruits from their character savedata.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ValsaRel;
using Microsoft.Xna.Framework.Content;

namespace PrineFen
{
    /// <summary>
    /// Active and Current share one value, as do Hidden and Inactive, so each pair compares equal.
    /// </summary>
    public enum LocationState { Inactive, Current, Completed, Active = Current, Hidden = Inactive };

    public class Stage
    {
        public StageData data;
        public StageState state;
        public int level;
        public Stage(StageData data)
        {
            this.data = data;
            this.state = StageState.Inactive;
        }

    }

    public class LocationSavedata
    {
        public LocationState state;
        public List<StageSavedata> stages;
        public List<CharacterSavedata> recruits;
        public int level;

        public LocationSavedata()
        {
        }
        public LocationSavedata(Location location)
        {
            this.state = location.state;
            this.stages = new List<StageSavedata>();
            foreach (Stage stage in location.stages)
            {
                this.stages.Add(new StageSavedata(stage));
            }
            this.recruits = new List<CharacterSavedata>();
            foreach (Character recruit in location.recruits)
            {
                this.recruits.Add(new CharacterSavedata(recruit));
            }
            this.level = location.level;
        }
    }
    public class Location
    {
        public LocationData data;
        public LocationState state;
        public List<Stage> stages;
        public List<Character> recruits;
        public int level;

        public Location(LocationData data)
        {
            this.data = data;
            this.state = LocationState.Inactive;
            this.stages = new List<Stage>();
            // Only the first stage is added here; SetupStages appends dungeon stages after it.
            this.stages.Add(new Stage(data.stages[0]));

            this.recruits = new List<Character>();

            this.level = 1;
        }

        public Location(Game game, LocationData data, LocationSavedata savedata)
        {
            this.data = data;
            this.state = savedata.state;
            this.stages = new List<Stage>();
            // Stage 0 always comes from the location's data and takes only its state from the
            // save; later stages are looked up by saved stageId, so the save must hold at least
            // one stage.
            this.stages.Add(new Stage(data.stages[0]));
            this.stages[0].state = savedata.stages[0].state;
            for (int i = 1; i < savedata.stages.Count; i++)
            {
                this.stages.Add(new Stage(((Hartacon)game).db.StageData(savedata.stages[i].stageId)));
                this.stages[i].state = savedata.stages[i].state;
            }

            this.recruits = new List<Character>();
            foreach (CharacterSavedata recruitsave in savedata.recruits)
            {
                this.recruits.Add(new Character(game, recruitsave));
            }

            this.level = savedata.level;
        }

        public void LoadContent(ContentManager content)
        {
            // For recruited characters only
            foreach (Character recruit in recruits)
            {
                recruit.Initialize();
            }
        }

        public void SetupStages(int level, int difficulty, HTRandom rng, Game game)
        {
            this.level = level;

            if (data.locationType == LocationType.Dungeon)
            {
                // For a dungeon, 1 + difficulty stages are added plus the amount rng.Next returns
                // over the dungeon stages beyond difficulty, taken in order from the start of
                // dungeonStages.
                int stageCount = 1 + difficulty + rng.Next(((Hartacon)game).db.dungeonStages.Count - difficulty);

                for (int i = 0; i < stageCount; i++)
                {
                    this.stages.Add(new Stage(((Hartacon)game).db.dungeonStages[i]));
                }
                Console.WriteLine(stageCount);
            }

            // Levels rise by 1 + difficulty per stage, the location's own first stage included:
            // level 5 at difficulty 2 gives 5, 8, 11 for the first three stages.
            for (int i = 0; i < stages.Count; i++)
            {
                this.stages[i].level = level + (1 + difficulty) * i;
            }
        }
    }
}

/*
 * Holds the state of one campaign: the locations and the links between them, the party, the pool
 * of starting recruits, and counters such as day and points. A new campaign is built by the first
 * constructor and then given location levels and dungeon recruits by Setup once a difficulty is
 * chosen. A saved one is rebuilt by the second constructor from CampaignSavedata, which relies on
 * savedata.locations[i] lining up with campaignData.locationsIds[i]. LoadContent is then called to
 * load party, location and recruit assets. The remaining methods answer map queries: lookup by id,
 * adjacency over links, completion counts and ambush odds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    public class Campaign
    {
        public int campaignId;
        public List<Location> locations;
        /// <summary>
        /// Each entry pairs two location ids; AreAdjacent treats the pairs as undirected and checks
        /// both orders.
        /// </summary>
        public List<int[]> links;
        public List<Character> setupRecruits;
        /// <summary>
        /// Id for the next generated recruit; it is incremented after each use by the constructor
        /// and by Setup, and restored from savedata so ids keep rising after a load.
        /// </summary>
        public int nextRecruitId;
        public Party party;
        public int homeLocationId;
        public int day;
        /// <summary>
        /// Saved and restored as savedata.points.
        /// </summary>
        public int gup;
        public bool complete;
        public int difficulty;
        public int seed;
        Game game;

        public Campaign(Game game)
        {
            this.game = game;
            HTRandom r = new HTRandom(DateTime.Now.Millisecond);
            campaignId = r.Next(int.MaxValue);
            CampaignData campaignData = (game as Hartacon).db.CampaignData();
            // The index starts at 9, so the first nine entries of locationsIds are passed over
            // when picking home.
            homeLocationId = campaignData.locationsIds[9 + r.Next(campaignData.locationsIds.Count - 9)]; //Bottom level locations cannot be initial
            locations = new List<Location>();
            for (int i = 0; i < campaignData.locationsIds.Count; i++)
            {
                LocationData dataAux = (game as Hartacon).db.LocationData(campaignData.locationsIds[i]);
                locations.Add(new Location(dataAux));

                // Only the home location is made active here, with its first stage opened.
                if (dataAux.id == homeLocationId)
                {
                    locations[i].state = LocationState.Active;
                    locations[i].stages[0].state = StageState.Active;
                }
            }
            links = campaignData.links;
            day = 1;
            gup = 0;
            nextRecruitId = 0;

            setupRecruits = new List<Character>();
            for (int i = 0; i < 48; i++)
            {
                int aux = GameValues.availableClasses[r.Next(GameValues.availableClasses.Length)];
                // Nested draw: the inner call sets the bound for the outer one, so a high rating
                // level needs the inner draw to be high as well.
                int ratingLevel = r.Next(1 + r.Next(4));
                Character character = (game as Hartacon).db.GenerateCharacter(r, nextRecruitId++, aux, 1, true, ratingLevel);
                setupRecruits.Add(character);
            }
            // Recruits are kept in the order given by Character.SortByRank, not in the order they
            // were generated.
            setupRecruits.Sort(new Comparison<Character>(Character.SortByRank));

            // The party id comes from the game rather than the party constructor and is assigned
            // right after construction.
            int newPartyId = (game as Hartacon).GetNewPartyId();
            party = new Party(r, ValsaRel.GameMode.Campaign, game);
            party.id = newPartyId;
        }

        /// <summary>
        /// Rebuilds a saved campaign without calling Setup; stage states come from savedata, and
        /// stage levels are recomputed below.
        /// </summary>
        public Campaign(Game game, CampaignSavedata savedata)
        {
            this.game = game;
            campaignId = savedata.campaignId;
            CampaignData campaignData = (game as Hartacon).db.CampaignData();

            locations = new List<Location>();
            for (int i = 0; i < campaignData.locationsIds.Count; i++)
            {
                locations.Add(new Location(game, (game as Hartacon).db.LocationData(campaignData.locationsIds[i]), savedata.locations[i]));
                for (int l = 0; l < locations[i].stages.Count; l++)
                {
                    Stage stage = locations[i].stages[l];
                    // Stage levels are rebuilt from the location level on load, stepping by
                    // 1 + difficulty as Location.SetupStages does. Location levels raised by
                    // IncreaseRandomLocationLevel carry into every stage after a reload.
                    stage.level = locations[i].level + (1 + savedata.difficulty) * l;
                }
            }
            links = campaignData.links;

            setupRecruits = new List<Character>();
            foreach (CharacterSavedata csd in savedata.setupRecruits)
            {
                setupRecruits.Add(new Character(game, csd));
            }

            party = new Party(savedata.party, game);
            day = savedata.day;
            gup = savedata.points;
            seed = savedata.seed;
            difficulty = savedata.difficulty;
            homeLocationId = savedata.homeLocationId;
            nextRecruitId = savedata.nextRecruitId;
            complete = savedata.complete;
        }

        /// <summary>
        /// Call after either constructor; the party's characters are initialized after its content
        /// loads, and setup recruits are initialized here as well.
        /// </summary>
        public void LoadContent(Game game, Microsoft.Xna.Framework.Content.ContentManager content)
        {
            party.LoadContent(content);
            party.InitializeCharacters(game);

            foreach (Location location in locations)
            {
                location.LoadContent(content);
            }

            foreach (Character recruit in setupRecruits)
            {
                recruit.Initialize();
            }
        }

        /// <summary>
        /// Overwrites the stages of every location and replaces the recruits of every dungeon,
        /// using nextRecruitId for each new character.
        /// </summary>
        public void Setup(int difficulty)
        {
            this.difficulty = difficulty;
            HTRandom r = new HTRandom(DateTime.Now.Millisecond);
            // seed is drawn from the same random stream and stored for saving; the level
            // calculation below does not read it.
            seed = r.Next(1000);

            Location homeLocation = GetLocationById(homeLocationId);

            foreach (Location location in locations)
            {
                double distanceToHome = Math.Sqrt(Math.Pow(location.data.coordinates.X - homeLocation.data.coordinates.X, 2) + Math.Pow(location.data.coordinates.Y - homeLocation.data.coordinates.Y, 2));
                // Level grows with straight-line distance from home, and the exponent grows with
                // difficulty: distance 300 at difficulty 1 gives (1 + 3)^1.2 ≈ 5.28, truncated to
                // 5, while the home location gets 1.
                int level = (int)Math.Pow(1 + distanceToHome / 100, 1 + 0.2 * this.difficulty);
                location.SetupStages(level, difficulty, r, game);

                if (location.data.locationType == LocationType.Dungeon)
                {
                    location.recruits.Clear();
                    // Dungeon recruits are regenerated from scratch, with random count, classes,
                    // levels and rating levels.
                    int charactersCount = 8 + r.Next(8);
                    for (int i = 0; i < charactersCount; i++)
                    {
                        int aux = GameValues.availableClasses[r.Next(GameValues.availableClasses.Length)];
                        int level2 = 1 + r.Next(20);
                        int ratingLevel = r.Next(1 + r.Next(4));
                        Character character = (game as Hartacon).db.GenerateCharacter(r, nextRecruitId++, aux, level2, true, ratingLevel);
                        location.recruits.Add(character);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by data id that returns the first match, or null if no location has that
        /// id; Setup uses the result for home without a null check, so homeLocationId must exist.
        /// </summary>
        public Location GetLocationById(int id)
        {
            for (int i = 0; i < locations.Count; i++)
            {
                if (locations[i].data.id == id)
                    return locations[i];
            }
            return null;
        }

        /// <summary>
        /// A location counts as adjacent to itself only if a link pairs it with itself.
        /// </summary>
        public bool AreAdjacent(Location a, Location b)
        {
            for (int i = 0; i < links.Count; i++)
            {
                if ((links[i][0] == a.data.id && links[i][1] == b.data.id) || (links[i][0] == b.data.id && links[i][1] == a.data.id))
                {
                    return true;
                }
            }
            return false;
        }

        public int LocationsCount()
        {
            return locations.Count;
        }

        public int CompletedLocationsCount()
        {
            int n = 0;
            for (int i = 0; i < locations.Count; i++)
            {
                if (locations[i].state == LocationState.Completed)
                {
                    n++;
                }
            }
            return n;
        }

        public int DungeonsCount()
        {
            int n = 0;
            for (int i = 0; i < locations.Count; i++)
            {
                if (locations[i].data.locationType == LocationType.Dungeon)
                {
                    n++;
                }
            }
            return n;
        }

        public int CompletedDungeonsCount()
        {
            int n = 0;
            for (int i = 0; i < locations.Count; i++)
            {
                // A dungeon counts as completed once its last stage is, whatever the location's
                // own state.
                if (locations[i].data.locationType == LocationType.Dungeon && locations[i].stages[locations[i].stages.Count - 1].state == StageState.Completed)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Returns the raised location; only its level field is changed here, not its stages.
        /// </summary>
        public Location IncreaseRandomLocationLevel()
        {
            HTRandom r = new HTRandom(DateTime.Now.Millisecond);
            int i = r.Next(locations.Count);
            locations[i].level++;
            return locations[i];
        }

        public float AmbushProbability(Location targetLocation)
        {
            // A target whose first stage is not yet completed always gives 100.
            if (targetLocation.stages[0].state != StageState.Completed) return 100;

            int locationsLinked = 0;
            int locationsLinkedLeft = 0;
            for (int i = 0; i < locations.Count; i++)
            {
                if (AreAdjacent(targetLocation, locations[i]))
                {
                    locationsLinked++;
                    if (locations[i].state != LocationState.Completed)
                    {
                        locationsLinkedLeft++;
                    }
                }
            }
            // Share of adjacent locations not yet completed, scaled by (1 + difficulty) * 25: with
            // 4 neighbours, 2 of them incomplete, at difficulty 1 this gives 0.5 * 2 * 25 = 25.
            return (float)locationsLinkedLeft / (float)locationsLinked * (1 + difficulty) * 25;
        }
    }
}

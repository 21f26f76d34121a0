/*
 * Holds a saved copy of a campaign's state. The second constructor copies the scalar values from a
 * live Campaign and turns each location, setup recruit and the party into their own savedata
 * objects. The count properties then derive dungeon and completion totals from the saved locations
 * alone. The parameterless constructor leaves every field at its default, so `locations` is null
 * and each count property throws on its foreach until `locations` is assigned.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	public class CampaignSavedata
	{
		public int campaignId;
		
		public List<LocationSavedata> locations;
		public List<CharacterSavedata> setupRecruits;
		public PartySavedata party;
		public int homeLocationId;
		public int day;
		public int points;
		public int seed;
		public int difficulty;
		public int nextRecruitId;

		public DateTime saveTime;

		public bool complete;

		public int DungeonsCount
		{
			get
			{
				int count = 0;
				foreach (LocationSavedata location in locations)
				{
					// A location counts as a dungeon only when it has more than one stage, so
					// single-stage locations are never counted here.
					if (location.stages.Count > 1)
					{
						count++;
					}
				}

				return count;
			}
		}

		public int CompletedDungeonsCount
		{
			get
			{
				int count = 0;
				foreach (LocationSavedata location in locations)
				{
					// A dungeon counts as completed when its last stage is Completed; the state of
					// earlier stages is not checked, and neither is the location's own state.
					if (location.stages.Count > 1 && location.stages[location.stages.Count - 1].state == StageState.Completed)
					{
						count++;
					}
				}

				return count;
			}
		}

		public int LocationsCount
		{
			get
			{
				return locations.Count;
			}
		}

		public int CompletedLocationsCount
		{
			get
			{
				int count = 0;
				foreach (LocationSavedata location in locations)
				{
					if (location.state == LocationState.Completed)
					{
						count++;
					}
				}

				return count;
			}
		}

		public CampaignSavedata()
		{
		}

		public CampaignSavedata(Campaign campaign)
		{
			campaignId = campaign.campaignId;

			locations = new List<LocationSavedata>();
			foreach (Location location in campaign.locations)
			{
				locations.Add(new LocationSavedata(location));
			}

			setupRecruits = new List<CharacterSavedata>();
			foreach (Character character in campaign.setupRecruits)
			{
				setupRecruits.Add(new CharacterSavedata(character));
			}

			party = new PartySavedata(campaign.party);

			homeLocationId = campaign.homeLocationId;
			day = campaign.day;
			// The saved points come from the campaign's `gup` field.
			points = campaign.gup;
			seed = campaign.seed;
			difficulty = campaign.difficulty;
			nextRecruitId = campaign.nextRecruitId;

			// The save time comes from the local clock when the snapshot is built, not from
			// campaign data.
			saveTime = DateTime.Now;

			complete = campaign.complete;
		}
	}
}

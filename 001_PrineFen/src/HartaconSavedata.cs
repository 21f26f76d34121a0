/*
 * Holds the top-level save record: Steam user id, version, party and campaign data, options and
 * custom maps. The parameterless constructor leaves every field at its default. The other
 * constructor builds the record from live state, turning each Party into a PartySavedata.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;


using PrineFen;

namespace PrineFen
{
	public class HartaconSavedata
	{
		public ulong steamUserId;
		public string version;
		public List<PartySavedata> partiesSavedataList;
		public List<CampaignSavedata> campaignsSavedataList;
		public GameOptions gameOptions;
		public List<IsoMapEditor.Classes.MapData> customMaps;

		public HartaconSavedata()
		{
		}

		public HartaconSavedata(
			ulong steamUserId,
			string version,
			List<Party> allParties,
			List<CampaignSavedata> campaignsSavedataList,
			GameOptions gameOptions,
			List<IsoMapEditor.Classes.MapData> customMaps)
		{
			this.steamUserId = steamUserId;
			this.version = version;

			partiesSavedataList = new List<PartySavedata>();
			PartySavedata partySavedata;
			foreach (Party party in allParties)
			{
				partySavedata = new PartySavedata(party);
				partiesSavedataList.Add(partySavedata);
			}

			// Campaign and custom-map lists are stored by reference and not copied, so later
			// changes to the caller's lists show up in this record.
			this.campaignsSavedataList = campaignsSavedataList;

			this.gameOptions = gameOptions;
			this.customMaps=customMaps;
		}
	}
}

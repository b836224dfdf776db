// Stand-in for the game's server: the promos and piggy-bank levels it sends with a save, from its data in Assets/Server.
using System;
using JsonFx.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		/// <summary>
		/// The promos of promos.json, whose _startDateUTC and _endDateUTC are hours from now, so
		/// each runs whenever the server does.
		/// </summary>
		private PromoInfo[] Promos()
		{
			string text = ServerDataText("promos");
			if (text == null)
				return new PromoInfo[0];
			JArray promos = JArray.Parse(text);
			foreach (JObject promo in promos)
			{
				promo["_startDateUTC"] = DateTime.UtcNow.AddHours((double)promo["_startDateUTC"]);
				promo["_endDateUTC"] = DateTime.UtcNow.AddHours((double)promo["_endDateUTC"]);
			}
			return JsonReader.Deserialize<PromoInfo[]>(promos.ToString());
		}

		/// <summary>
		/// The piggy-bank level for a player who has broken the bank as many times as the save
		/// says: the levels of piggybank.json in turn, the last one after that.
		/// </summary>
		private PiggyBankInfo PiggyBank(JObject save)
		{
			string text = ServerDataText("piggybank");
			if (text == null)
				return null;
			PiggyBankInfo[] levels = JsonReader.Deserialize<PiggyBankInfo[]>(text);
			int breaks = save["piggyBankBreaks"] != null ? (int)save["piggyBankBreaks"] : 0;
			return levels[Math.Min(breaks, levels.Length - 1)];
		}
	}
}

// Stand-in for the game's server: the gifts it holds for each player (from Assets/Server/gifts.json, "hours" from now until a gift is due), sent with a save that asks for gifts until claimed.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using JsonFx.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		private readonly DateTime _giftsStart = DateTime.UtcNow;
		private readonly Dictionary<string, List<FreeGifts>> _giftsByPlayer = new Dictionary<string, List<FreeGifts>>();

		/// <summary>A player's gifts: a copy of the shipped ones, each with its own gift guid, made when first asked for.</summary>
		private List<FreeGifts> HeldGifts(string guid)
		{
			List<FreeGifts> gifts;
			if (_giftsByPlayer.TryGetValue(guid, out gifts))
				return gifts;
			gifts = new List<FreeGifts>();
			string text = ServerDataText("gifts");
			foreach (JObject data in text == null ? new JArray() : JArray.Parse(text))
			{
				FreeGifts gift = JsonReader.Deserialize<FreeGifts>(data.ToString());
				gift.guid = guid;
				gift.giftGuid = System.Guid.NewGuid().ToString("N");
				gift.createdDate = _giftsStart.AddHours((double)data["hours"]);
				gifts.Add(gift);
			}
			return _giftsByPlayer[guid] = gifts;
		}

		/// <summary>The gift list of a save's reply: the gifts due by the server's clock (with its hour offset), then the tournament gifts.</summary>
		private FreeGiftResponse GiftList(string guid)
		{
			DateTime now = DateTime.UtcNow.AddHours(_hourOffset);
			FreeGiftResponse response = new FreeGiftResponse { freeGifts = HeldGifts(guid).Where(g => g.createdDate <= now).ToList() };
			TournamentGifts(guid, response);
			return response;
		}

		/// <summary>A claimed gift is gone from the player's gifts.</summary>
		private string ClaimGift(NameValueCollection form)
		{
			HeldGifts(form["guid"] ?? string.Empty).RemoveAll(g => g.giftGuid == form["giftGuid"]);
			return GuidReply(form["giftGuid"], false, form["deviceId"], null, 0);
		}
	}
}

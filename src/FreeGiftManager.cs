using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gifts the server sends with saves (and the ones claimed through links). Unclaimed gifts wait
/// in _freeGifts, keyed by gift guid, until the gift box claims them; tournament gifts go to the
/// tournament callbacks instead. A claim is reported to the server, and the guid stays in
/// _claimedGiftsOnServer until the server has taken it, so a gift the server sends again in the
/// meantime is not offered twice.
/// </summary>
public class FreeGiftManager : MonoBehaviour
{
	public static FreeGiftManager instance;

	public Dictionary<string, FreeGifts> _freeGifts = new Dictionary<string, FreeGifts>();
	public HashSet<string> _claimedGiftsOnServer = new HashSet<string>();

	public event Action _onFreeGiftsListUpdated;
	public event Action<string> _onFreeGiftRemoved;

	private event Action<List<FreeGifts>> _onGotTournamentGifts;
	private List<FreeGifts> _tournamentGifts = new List<FreeGifts>();

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Called once the lobby is up: shows the gifts that arrived while it was loading.
	/// </summary>
	public void Init()
	{
		RaiseListUpdated();
	}

	/// <summary>
	/// The callback gets every batch of tournament gifts, at once with those already received.
	/// </summary>
	public void AddGotTournamentGiftsCallback(Action<List<FreeGifts>> cb)
	{
		_onGotTournamentGifts -= cb;
		_onGotTournamentGifts += cb;
		if (_tournamentGifts.Count > 0)
		{
			cb(new List<FreeGifts>(_tournamentGifts));
		}
	}

	public void GiftsReceived(FreeGiftResponse response)
	{
		if (response == null || response.freeGifts == null)
		{
			return;
		}

		var tournamentGifts = new List<FreeGifts>();
		for (int i = 0; i < response.freeGifts.Count; i++)
		{
			FreeGifts gift = response.freeGifts[i];
			if (gift == null || string.IsNullOrEmpty(gift.giftGuid) || !IsGiftClaimable(gift, true))
			{
				continue;
			}

			if (gift.isTournament)
			{
				_tournamentGifts.RemoveAll(g => g.giftGuid == gift.giftGuid);
				_tournamentGifts.Add(gift);
				tournamentGifts.Add(gift);
			}
			else
			{
				_freeGifts[gift.giftGuid] = gift;
			}
		}

		if (tournamentGifts.Count > 0 && _onGotTournamentGifts != null)
		{
			_onGotTournamentGifts(tournamentGifts);
		}
		RaiseListUpdated();
	}

	/// <summary>
	/// A gift can be claimed while neither it nor its guid has been claimed yet. Unless unlisted
	/// gifts are allowed, it must also be one this manager received.
	/// </summary>
	public bool IsGiftClaimable(FreeGifts gift, bool allowUnlisted)
	{
		if (gift == null || gift.claimed)
		{
			return false;
		}
		if (_claimedGiftsOnServer.Contains(gift.giftGuid)
			|| (DataPersister.instance._data.claimedGifts != null && DataPersister.instance._data.claimedGifts.Contains(gift.giftGuid)))
		{
			return false;
		}
		return allowUnlisted || _freeGifts.ContainsKey(gift.giftGuid) || _tournamentGifts.Contains(gift);
	}

	/// <summary>
	/// Takes a gift out of the box as it is being claimed.
	/// </summary>
	public void ClaimFreeGift(FreeGifts gift)
	{
		RemoveGift(gift);
	}

	public void ClaimTournamentGift(FreeGifts gift)
	{
		_tournamentGifts.Remove(gift);
		RemoveGift(gift);
	}

	/// <summary>
	/// A client-only gift is never sent to the server; claiming it only drops it here.
	/// </summary>
	public void RemovePendingClientGift(FreeGifts gift)
	{
		RemoveGift(gift);
	}

	public void ClaimFreeGiftOnServer(string giftGuid, ulong quantity, string extraData)
	{
		_claimedGiftsOnServer.Add(giftGuid);
		RemoteSaves.instance.ClaimFreeGift(giftGuid, quantity, extraData);
	}

	private void RemoveGift(FreeGifts gift)
	{
		if (gift != null && _freeGifts.Remove(gift.giftGuid) && _onFreeGiftRemoved != null)
		{
			_onFreeGiftRemoved(gift.giftGuid);
		}
	}

	private void RaiseListUpdated()
	{
		if (_onFreeGiftsListUpdated != null)
		{
			_onFreeGiftsListUpdated();
		}
	}
}

/*
 * Lobby promo tile that reads the actions of its PromoInfo's first combo, initializes every
 * DynamicPromoText beneath it and runs those actions on click.
 */
using UnityEngine;

public class PromoTile : MonoBehaviour
{
	public PromoInfo _info { get; private set; }
	PromoAction[] _actions;

	public void Init(PromoInfo info)
	{
		_info = info;
		var combo = _info.GetCombo(0);
		if (combo != null)
		{
			// Actions default to an empty array, so OnClick and GetCustomIndex never meet null.
			_actions = combo._promoActions ?? new PromoAction[0];
		}
		else
		{
			_actions = new PromoAction[0];
		}

		var dpts = GetComponentsInChildren<DynamicPromoText>();

		foreach (var dpt in dpts)
		{
			dpt.Init(info);
		}
	}

	public bool OnClick()
	{
		bool handled = false;
		foreach (var action in _actions)
		{
			// The non-short-circuit |= runs every action even after one has already handled the
			// click.
			handled |= HandleClickAction(action);
		}
		return handled;
	}

	public static bool ValidateActions(PromoInfo info)
	{
		// Only OpenPromoId targets are checked; a missing combo or action list counts as valid.
		var combo = info.GetCombo(0);
		if (combo == null)
			return true;

		if (combo._promoActions == null)
			return true;

		foreach (var action in combo._promoActions)
		{
			var at = (PromoAction.ActionType)action._type;
			switch (at)
			{
				case PromoAction.ActionType.OpenPromoId:
					{
						if(!PromoManager.HasPromoId(action._data))
						{
							Debug.LogError("PromoTile.ValidateActions: promoId(" + action._data + ") not found for action: " + info._id + "." + at);
							return false;
						}
						break;
					}
			}
		}
		return true;
	}

	private bool HandleClickAction(PromoAction action)
	{
		switch ((PromoAction.ActionType)action._type)
		{
			case PromoAction.ActionType.OpenTournamentSlider:
				if (TournamentLobbySideBar.instance != null)
				{
					TournamentLobbySideBar.instance.ToggleExpanded();
				}
				else
				{
					UiManager.instance.ShowTournamentLobbyWindow();	
				}
				return true;
			case PromoAction.ActionType.OpenPromoId:
				// The action's data is the id of the promo to download and show.
				PromoManager.DownloadAndShowPromo(action._data);
				return true;
		}

		return false;
	}

	public int GetCustomIndex()
	{
		foreach (var action in _actions)
		{
			if(action._type == (int)PromoAction.ActionType.CustomIndex)
			{
				return action._intData;
			}
		}
		// A result of -1 means there is no CustomIndex action; otherwise the first one's _intData
		// wins.
		return -1;
	}
}

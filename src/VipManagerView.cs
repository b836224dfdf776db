using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The VIP badge of the top bar and the door to the VIP windows: it shows the player's level
/// badge and name, bumps when points are won, and opens the VIP window and its popups.
/// </summary>
public class VipManagerView : MonoBehaviour
{
	public static VipManagerView instance;

	public Image _badge;
	public TextBoxProxy _levelName;
	public TextBoxProxy _pointsText;
	public Transform _bumpRoot;
	public float _bumpScale = 1.2f;
	public float _bumpTime = 0.3f;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		UpdateVipStatusBadge();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private static VipManagerModel Model
	{
		get { return Brain.instance != null ? Brain.instance._vipManagerModel : null; }
	}

	private static PrefabFootprintConfig.VipLevelSettings GetSettings(int level)
	{
		var settings = GameSettings.instance._footprint._vipLevelSettings;
		if (settings == null || settings.Length == 0)
		{
			return null;
		}
		return settings[Mathf.Clamp(level, 0, settings.Length - 1)];
	}

	public string GetTextColorHexForLevel(int level)
	{
		var settings = GetSettings(level);
		if (settings == null)
		{
			return "FFFFFF";
		}
		Color32 c = settings._textColor;
		return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
	}

	public Sprite GetBigSpriteForVipLevel(int level)
	{
		var settings = GetSettings(level);
		return settings != null ? settings._bannerLarge : null;
	}

	public void UpdateVipStatusBadge()
	{
		var model = Model;
		if (model == null || model._vipLevels == null || model._vipLevels.Length == 0)
		{
			return;
		}
		int level = model.GetCurrentLevel();
		var settings = GetSettings(level);
		if (_badge != null && settings != null)
		{
			_badge.sprite = settings._badge;
		}
		TextBoxProxy.SafeSetText(_levelName, model.GetNameForVipLevel(level));
		TextBoxProxy.SafeSetText(_pointsText, model.GetTotalPoints().ToString("N0"));
	}

	/// <summary>
	/// Refreshes the badge and bumps it to show points came in.
	/// </summary>
	public void AnimateVipPoints()
	{
		UpdateVipStatusBadge();
		var root = _bumpRoot != null ? _bumpRoot : transform;
		root.DOKill(true);
		root.DOPunchScale(Vector3.one * (_bumpScale - 1f), _bumpTime, 1, 0f);
	}

	public void ShowFacebookSyncPopUp()
	{
		ShowPopUp(VipPopUpWindow.VipPopUpType.FACEBOOK_CONNECT);
	}

	public void ShowDecayWarningPopup()
	{
		ShowPopUp(VipPopUpWindow.VipPopUpType.DECAY_WARNING);
	}

	private static void ShowPopUp(VipPopUpWindow.VipPopUpType type)
	{
		string footprint = GameSettings.instance._footprint.vipPopUp;
		if (string.IsNullOrEmpty(footprint) || !UiManager.instance.PrepareShowingFullscreenWindow())
		{
			return;
		}
		AsynchronousLoadingManager._instance.RequestGameObjectLoad(footprint, true, go =>
		{
			var popUp = go != null ? go.GetComponent<VipPopUpWindow>() : null;
			if (popUp != null)
			{
				popUp.SetVipPopUp(type);
			}
		});
	}

	/// <summary>
	/// Opens the main VIP window, whatever else is showing.
	/// </summary>
	public void ForceOpenVipWindow()
	{
		string footprint = GameSettings.instance._footprint.vipMain;
		if (string.IsNullOrEmpty(footprint))
		{
			return;
		}
		UiManager.instance.PrepareShowingFullscreenWindow();
		AsynchronousLoadingManager._instance.RequestGameObjectLoad(footprint);
	}
}

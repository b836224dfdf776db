using System;
using UnityEngine;

/// <summary>
/// The game's build settings, on the "game-settings" prefab that loading instantiates first: which
/// game flavour this is, its feature switches, its themes and the footprint of prefab names.
/// </summary>
public class GameSettings : MonoBehaviour
{
	/// <summary>
	/// The lobby's own settings.
	/// </summary>
	[Serializable]
	public class LobbySettings
	{
		/// <summary>
		/// When set, the lobby appears in place on load instead of sliding in.
		/// </summary>
		public bool _noSlideInOnLoad;

		/// <summary>
		/// Lobby card prefabs are named "lobbycard-&lt;themeId&gt;", with "-&lt;variant&gt;" added for a
		/// variant of the card (e.g. "unlock").
		/// </summary>
		public string GetLobbyCardResourceName(string themeId, string variant)
		{
			string name = "lobbycard-" + themeId;
			if (!string.IsNullOrEmpty(variant))
			{
				name += "-" + variant;
			}
			return name;
		}
	}

	[Serializable]
	public class ThemeList
	{
		public SlotMachineLobbyConfig[] _value = new SlotMachineLobbyConfig[0];
	}

	/// <summary>
	/// The game's content: every theme the lobby can show, in lobby order.
	/// </summary>
	[Serializable]
	public class ContentAsset
	{
		public ThemeList _themes = new ThemeList();
	}

	/// <summary>
	/// The footprint shipped as data (Resources "footprint", a PrefabFootprintConfig in JSON), used
	/// when the settings object carries none.
	/// </summary>
	public const string FOOTPRINT_RESOURCE = "footprint";

	public static GameSettings instance;

	[Header("Game")]
	public bool _isClassic;
	public bool _isLights;
	public bool _isCymerio;
	public bool _isDorbetor;
	public bool _isSega;
	public bool _isSlotsVacation;
	public bool _isEvledex;

	[Header("Features")]
	public bool _hasTournaments;
	public bool _usePiggyBank;
	public bool _useServerSpins;
	public bool _useInfiniteLobby;
	public bool _useDailyWheel;
	public bool _useInformationMessages;
	public bool _allThemesUnlocked;
	public bool _unlockThemesByLevel;
	public bool _giveXpInFreeSpins;
	public bool _giveDailyGiftOnFirstSession;
	public bool _confirmMaxBet;

	[Header("Presentation")]
	public float _freeSpinsStartDelay;
	public float _coinAnimationTimeMulitiplier = 1f;
	public float _mysteryGiftSliderYPos;
	public int _betTextFontSizeOverride;
	public Spinner.Style _spinnerStyle;
	public AnimationSettings _animationSettings = new AnimationSettings();
	public SoundSettings _soundSettings = new SoundSettings();
	public AudioPlayerGlobalAudio _globalAudio;

	[Header("Content")]
	public PrefabFootprintConfig _footprint;
	public LobbySettings _lobby = new LobbySettings();
	public ContentAsset _asset = new ContentAsset();
	public ThemeSpecificSettings[] _themeSpecificSettings = new ThemeSpecificSettings[0];
	public GameObject[] _customGameObjects;

	public bool _isDorbetorOrCymerio
	{
		get { return _isDorbetor || _isCymerio; }
	}

	public bool _isSegaOrCymerio
	{
		get { return _isSega || _isCymerio; }
	}

	public SlotMachineLobbyConfig[] _themes
	{
		get { return _asset._themes._value; }
	}

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		Core.Register(this);
		if (_footprint == null)
		{
			TextAsset footprint = Resources.Load<TextAsset>(FOOTPRINT_RESOURCE);
			if (footprint != null)
			{
				_footprint = JsonFx.Json.JsonReader.Deserialize<PrefabFootprintConfig>(footprint.text);
			}
		}
	}

	public AudioPlayerGlobalAudio GetGlobalAudio()
	{
		return _globalAudio;
	}

	/// <summary>
	/// Hooks Brain up to the tuning each time it arrives, as DataPersister does with the save.
	/// </summary>
	public void AddOnTuningDataLoadedCallback()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);
	}

	private void OnTuningDataLoaded(TuningData tuningData)
	{
		Brain.instance._tuningData = tuningData;
	}
}

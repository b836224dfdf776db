using UnityEngine;

/// <summary>
/// The reels layouts of the game, loaded once at start; themes name theirs by configuration.
/// </summary>
public class ReelsConfigData : MonoBehaviour
{
	public static ReelsConfigData instance;

	public ReelsConfig[] _configs = new ReelsConfig[0];

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// The layout for the configuration, made ready for use; null (with an error) when the game
	/// has none.
	/// </summary>
	public ReelsConfig GetConfig(ReelsConfig.ReelsConfiguration configuration)
	{
		for (int i = 0; i < _configs.Length; i++)
		{
			if (_configs[i] != null && _configs[i]._configuration == configuration)
			{
				_configs[i].Init();
				return _configs[i];
			}
		}
		FC.Debug.LogError("ReelsConfigData.GetConfig: no reels config for " + configuration);
		return null;
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Theme UI parts that plug into the machine's named slots: every prefab is created when the theme
/// starts and destroyed with it; _instances holds the created plug-ins.
/// </summary>
public class CustomUIPlugins : MonoBehaviour
{
	public UIPlugin[] _prefabs = new UIPlugin[0];

	public List<UIPlugin> _instances { get; private set; }

	void Awake()
	{
		_instances = new List<UIPlugin>();
	}

	void Start()
	{
		for (int i = 0; i < _prefabs.Length; i++)
		{
			if (_prefabs[i] == null)
			{
				continue;
			}
			UIPlugin plugin = Instantiate(_prefabs[i]);
			if (!plugin.Plug())
			{
				plugin.transform.SetParent(transform, false);
			}
			_instances.Add(plugin);
		}
	}

	void OnDestroy()
	{
		for (int i = 0; i < _instances.Count; i++)
		{
			if (_instances[i] != null)
			{
				Destroy(_instances[i].gameObject);
			}
		}
		_instances.Clear();
	}
}

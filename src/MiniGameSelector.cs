/*
 * Bonus window that lets the player pick one of several mini-game prefabs by button name,
 * instantiates the chosen one, and ends itself half a second after that game's object is
 * destroyed.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using URandom;

public class MiniGameSelector : MiniGameBase
{	
	#region Unity Data
	public List<MinigameEntry> _minigames;
	public List<MiniGameSelectorButton> _buttons;
	public GameObject _mainPanel;

	#endregion

	#region Serialization classes

	[Serializable]
	public struct MinigameEntry
	{		
		public string _name;
		public GameObject _game;		
	}

	#endregion	

	GameObject _currentGame;
	bool _isGameStarted;

	#region Lifecycle	
	/// <summary>
	/// Calls outside play mode skip the base setup.
	/// </summary>
	protected override void Awake()
	{

		if (!Application.isPlaying)
			return;

		base.Awake();
	}

	protected override void Start()
	{
		if (!Application.isPlaying)
			return;

		base.Start();
		
		foreach (MiniGameSelectorButton b in _buttons)
		{
			b.OnClick += OnGameSelect;
		}
	}

	/// <summary>
	/// A destroyed game compares equal to null in Unity; once EndGame has set _endingGame, later
	/// frames don't start it again.
	/// </summary>
	void Update()
	{
		if (_isGameStarted && !_endingGame && _currentGame == null)
		{
			StartCoroutine(EndGame(0.5f));
		}
	}

	#endregion
	
	void OnGameSelect(MiniGameSelectorButton button)
	{
		if (_currentGame != null)
			return;

		ZENLANIX.Debug.LogError("Game selected: " + button._gameName);

		// Names are matched by exact string; a click while a game is running has already been
		// ignored above.
		foreach (MinigameEntry e in _minigames)
		{
			if (e._name == button._gameName)
			{
				StartGame(e._game);
			}
		}
	}

	void StartGame(GameObject game)
	{
		_currentGame = Instantiate(game);
		_isGameStarted = true;
		_mainPanel.SetActive(false);
	}
}

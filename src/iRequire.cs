/*
 * Each interface exposes one settable dependency, so code can hand an object its big win text,
 * quest manager, reel spin manager, game settings, slot machine or UI manager.
 */
using UnityEngine;

public interface IRequireBigWin
{
	BigWinText _bigWin { get; set; }
}

public interface IRequireQuestManager
{
	QuestManager _questManager { get; set; }
}

public interface IRequireReelSpinManager
{
	ReelSpinManager _reelSpinManager { get; set; }
}

public interface IRequireGameSettings
{
	GameSettings _gameSettings { get; set; }
}

public interface IRequireSlotMachine
{
	SlotMachine _slotMachine { get; set; }
}

public interface IRequireUiManager
{
	UiManager _uiManager { get; set; }
}

/*
 * Resets CollectionBonus progress and bet totals whenever a minigame ends, keeping the slot
 * machine it subscribed to so Unload detaches from the same instance.
 */
using UnityEngine;

public class CollectionBonusView : CustomMechanicsView
{
    [Header("Overlay Symbol")]
    public SymbolAnimation _collectionAnimation;

    private SlotMachine _sm;
    private CollectionBonus _mechanic;
    private bool _useOverlayAnim;

    protected override void Init()
    {
        base.Init();
        _sm = SlotMachine.instance;
        _mechanic = _sm._model.GetCustomMechanics<CollectionBonus>();
        _sm.OnEndMinigame += OnEndOfMiniGame;
    }

	protected override void Unload()
	{
		base.Unload();
		_sm.OnEndMinigame -= OnEndOfMiniGame;
	}
	
	public void OnEndOfMiniGame(MiniGameBase miniGame, TreasurePrize prize, bool unused)
	{
		_mechanic.ResetProgress();
	}
}

/*
 * Reads the point-symbol data of the current spin summary, keeping only BonusPoints entries. For
 * each one it spawns a fruit at that symbol's screen position and tweens it to the meter. Fruits
 * launch _delayBetweenFruits apart, and each landing plays the sound, destroys the fruit and
 * counts up. OnReelsStopBlocking ends only once every fruit has landed, and ShoudlRunView requires
 * the prefab, the target and at least one point symbol.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// After a spin that gave bonus points, a fruit drops from each point symbol on the reels into
/// the bonus meter; the spin flow waits until the last one has landed.
/// </summary>
public class SuperMonkeyBallFruitFall : CustomMechanicsView
{
	public Transform _fruitPrefab;
	public Transform _fruitRoot;
	public Transform _meterTarget;
	public float _fallTime = 0.6f;
	public float _delayBetweenFruits = 0.1f;
	public FCSoundClip _landSound;

	private SlotMachine _slotMachine;

	protected override void Init()
	{
		_slotMachine = SlotMachine.instance;
	}

	private List<CustomBonusProgressSymbol> GetPointSymbols()
	{
		var symbols = new List<CustomBonusProgressSymbol>();
		if (_slotMachine == null)
		{
			return symbols;
		}
		Dictionary<int, CustomBonusProgressSymbol> positions;
		if (_slotMachine._model._currentSpinResultSummary.TryGetMechanicData(CustomBonusPoints.POINTS_SYMBOLS, out positions) && positions != null)
		{
			foreach (var symbol in positions.Values)
			{
				if (symbol._type == CustomBonusProgressSymbolType.BonusPoints)
				{
					symbols.Add(symbol);
				}
			}
		}
		return symbols;
	}

	public bool ShoudlRunView()
	{
		return _fruitPrefab != null && _meterTarget != null && GetPointSymbols().Count > 0;
	}

	public IEnumerator OnReelsStopBlocking()
	{
		var symbols = GetPointSymbols();
		// Raised by the tween callbacks, and the loop at the end waits frame by frame for it to
		// reach the symbol count.
		int landed = 0;
		for (int i = 0; i < symbols.Count; i++)
		{
			var position = symbols[i]._position;
			Vector3 start = ReelManagerView.instance.GetSymbols(position._reel)[position._position].GetPosition(true);
			// Keeps the world position when parenting under the root, which falls back to this
			// object.
			Transform fruit = Instantiate(_fruitPrefab, _fruitRoot != null ? _fruitRoot : transform, true);
			fruit.position = start;
			fruit.DOMove(_meterTarget.position, _fallTime).SetEase(Ease.InQuad).OnComplete(() =>
			{
				landed++;
				if (FCSoundClip.IsValid(_landSound))
				{
					AudioPlayer.instance.PlaySoundEffect(_landSound);
				}
				Destroy(fruit.gameObject);
			});
			yield return new WaitForSeconds(_delayBetweenFruits);
		}
		// Example: 3 fruits, 0.1 s apart with a 0.6 s fall, launch at 0, 0.1 and 0.2 s, and the
		// last lands at 0.8 s.
		while (landed < symbols.Count)
		{
			yield return null;
		}
	}
}

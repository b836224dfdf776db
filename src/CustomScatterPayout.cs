/*
 * Pays a scatter win for one symbol by adjusting the raw spin results just before the model picks
 * the best result on each payline. The handler, registered in Init and removed in Unload, counts
 * the symbol on the board or takes a named group's scatter count, then maps that count to a
 * multiplier. It can let the scatter outrank, or give way to, ordinary paylines of the same
 * symbol. It then makes sure a scatter result carries the payout, sets _triggered, and exposes the
 * payout scaled by the last bet in _payout.
 */
using ZENLANIX;
using UnityEngine;

public sealed class CustomScatterPayout : CustomMechanics {

	public bool _useGroupPayline = false;
	public string _groupName;
	public bool _payoutDependsOnSymbolNumber = false;
	public float _payoutMultiplier = 2f;
	public float _payoutMultiplierX2 = 0f;
	public float _payoutMultiplierX3 = 2f;
	public float _payoutMultiplierX4 = 2f;
	public float _payoutMultiplierX5 = 2f;
	public float _payoutMultiplierX6 = 2f;
	public float _payoutMultiplierX7 = 2f;
	public float _payoutMultiplierX8 = 2f;
	public float _payoutMultiplierX9 = 2f;
	public float _payoutMultiplierX10 = 2f;
	public bool _normalizePayout = false;
	public bool _prioritiseByPayout = false;

	public SymbolValue _symbol = SymbolValue.Hi_Scatter;

	//accessors
	public double _payout {
		get;
		private set;
	}

	protected override void Init() {
		_triggered = false;
		_model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
	}

	public override void Unload() {
		_model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
	}

	public void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults) {
		// State resets on every call, so a spin that returns early leaves _triggered false and
		// _payout zero.
		_triggered = false;
		_payout = 0;
		var positions = SlotMachineSpinResolverModel.GetSymbolPositions(_symbol, board);
		int count = positions.Count;
		PaylineResult paylineForScatter = null;


		// Takes the first matching scatter result; in group mode that result's count replaces the
		// board count.
		for (int i = 0; i < rawSpinResults._scatter.Count; ++i) {
			PaylineResult paylineResult = rawSpinResults._scatter[i];
			if (_useGroupPayline) {
				if (paylineResult._groupName == _groupName && paylineResult._match == PaylineResultMatchType.Scatter) {
					paylineForScatter = paylineResult;
					count = paylineResult._count;
					break;
				}
			}
			else if (paylineResult._symbol == _symbol && paylineResult._match == PaylineResultMatchType.Scatter) {
				paylineForScatter = paylineResult;
				break;
			}
		}

		// A count below two never pays.
		if (count < 2) {
			return;
		}

		double payout = 0;

		// With the per-count table, counts above 10 match no case and leave payout at 0, which
		// returns below.
		if (_payoutDependsOnSymbolNumber) {
			switch (count) {
				case 2:
					payout = _payoutMultiplierX2;
					break;
				case 3:
					payout = _payoutMultiplierX3;
					break;
				case 4:
					payout = _payoutMultiplierX4;
					break;
				case 5:
					payout = _payoutMultiplierX5;
					break;
				case 6:
					payout = _payoutMultiplierX6;
					break;
				case 7:
					payout = _payoutMultiplierX7;
					break;
				case 8:
					payout = _payoutMultiplierX8;
					break;
				case 9:
					payout = _payoutMultiplierX9;
					break;
				case 10:
					payout = _payoutMultiplierX10;
					break;
			}
		}
		else {
			payout = _payoutMultiplier;
		}

		if (payout <= 0) {
			return;
		}

		// If any non-scatter line of the same symbol pays more than the scatter's estimate, the
		// scatter result is removed and no lines are removed; otherwise every such line is removed
		// and the scatter pays.
		if (_prioritiseByPayout) {
			bool abort_us = false;
			var linesToDestroy = new System.Collections.Generic.List<LineToDestroyEntry>();

			for (int i = 0, i_max = rawSpinResults._paylines.Count; i < i_max; ++i) {
				var paylines = rawSpinResults._paylines[i];
				if (paylines != null) {

					for (int j = 0, j_max = paylines.Count; j < j_max; ++j) {
						PaylineResult line = paylines[j];

						if (line._symbol == _symbol && line._match != PaylineResultMatchType.Scatter) {
							double estimatedPayout = payout;
							if (_normalizePayout) {
								// With _normalizePayout this needs a scatter result; when none was
								// found a temporary one stands in for it here.
								estimatedPayout = (paylineForScatter ?? new PaylineResult(_model, PaylineResultMatchType.Scatter, _symbol, positions.Count, false, string.Empty, 0, 1)).NormalizePayout(payout);
							}

							if (line._payOut > estimatedPayout) {
								abort_us = true;
								break;
							}
							else if (line._payOut <= estimatedPayout) {
								linesToDestroy.Add(new LineToDestroyEntry() {_container = paylines, _line = line});
							}
						}
					}
				}
			}

			if (!abort_us) {
				foreach (var lineToDestroy in linesToDestroy) {
					lineToDestroy._container.Remove(lineToDestroy._line);
				}
			}

			if (abort_us) {
				if (paylineForScatter != null) {
					rawSpinResults._scatter.Remove(paylineForScatter);
				}

				return;
			}
		}


		// Without an existing scatter result, one is built from the board positions and flagged to
		// award only the payout.
		if (paylineForScatter == null) {
			paylineForScatter = new PaylineResult(_model, PaylineResultMatchType.Scatter, _symbol, positions.Count, false, string.Empty, 0, 1);
			paylineForScatter.SetPositionsFromList(positions);
			paylineForScatter._awardPayoutOnly = true;
			rawSpinResults._scatter.Add(paylineForScatter);
		}

		_triggered = true;
		
		if (_normalizePayout) {
			payout = paylineForScatter.NormalizePayout(payout);
		}

		paylineForScatter._payOutUnsafe = payout;

		// E.g. 3 symbols, _payoutMultiplierX3 of 2, a last bet of 5 and no normalising: the result
		// pays 2 and _payout is 10.
		_payout = payout * _model._lastBetAmount;
	}

	/// <summary>
	/// Pairs a payline with the list that holds it, so removals wait until every line has been
	/// checked.
	/// </summary>
	private class LineToDestroyEntry {
		public System.Collections.Generic.List<PaylineResult> _container;
		public PaylineResult _line;
	}
}

/*
 * For each detected custom-sized pattern, this turns the block of reel symbols the pattern covers
 * into one oversized animated symbol. The top-left cell gets the pattern's animation, and the
 * other covered cells are cleared and given that cell as owner. Detection results come from the
 * CustomSizedSymbols on the same GameObject, and patterns are matched to views by name. The flow
 * class runs OnReelsStopBlocking after the reels stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FC;

public class CymerioCustomSizedSymbolsView : CustomMechanicsView
{
	[Serializable]
	public class PatternView
	{
		public string _name;
        public SymbolAnimation _animation;
	}

	private SlotMachine    _slotMachine;
	private CustomSizedSymbols _model;

	[SerializeField]
	private List<PatternView>             _views  = new List<PatternView>();
	private List<CustomSizedSymbols.DetectionResult> _activeSymbols = new List<CustomSizedSymbols.DetectionResult>();


	protected override void Init()
	{
		_slotMachine = SlotMachine.instance;
		_model = GetComponent<CustomSizedSymbols>();

		_slotMachine.OnBeforeShowPaylineResultsBlocking.Add(OnBeforeShowPaylineResultsBlocking);
	}

	protected override void Unload()
	{
		_slotMachine.OnBeforeShowPaylineResultsBlocking.Remove(OnBeforeShowPaylineResultsBlocking);
	}

	public override bool ShouldRun()
	{
		// Clearing here means _activeSymbols only holds the results added since the last ShouldRun
		// check.
		_activeSymbols.Clear();

		return _model._triggered;
	}

	public IEnumerator OnReelsStopBlocking()
	{
		// The method waits one frame before building the views.
		yield return null;

		// create extended symbols and mark the overlapping base symbols as tall symbol owners...
        foreach (var dr in _model._detected)
		{
			PatternView view = GetViewByName(dr._pattern._name);
			// Patterns with no view of the same name are skipped, and their cells keep their
			// normal symbols.
			if (view == null)
			{
				continue;
			}

            ReelSymbol2D symbol = CreateView(dr, view);

			_activeSymbols.Add(dr);
		}
	}

	IEnumerator OnBeforeShowPaylineResultsBlocking()
	{
		yield return null;
	}

	PatternView GetViewByName(string name)
	{
		// The first view with a matching name wins, and null is returned when none matches.
		return _views.Find((PatternView a) => a._name == name);
	}

    public ReelSymbol2D CreateView(CustomSizedSymbols.DetectionResult dr, PatternView view)
	{
        ReelSymbol2D visibleSymbol = null;

        ReelSymbol2D owner = null;
        // For example, _x=1, _y=0 with width 2 and height 3 covers reels 1 to 2 and rows 0 to 2.
        // Cell (1,0) becomes the owner and the other five cells point to it.
        for (int r = dr._x; r < dr._x + dr._pattern._width; ++r)
        {
            for (int c = dr._y; c < dr._y + dr._pattern._height; ++c)
            {
                var reelSym = (ReelSymbol2D)ReelManagerView.instance.GetSymbols(r)[c];
                if (reelSym == null) continue;

                // The loops start at (_x,_y), so the owner is set before any other cell. If that
                // cell is null, owner stays null for the rest and the method returns null.
                if (r == dr._x && c == dr._y)
                {
                    owner = reelSym;

                    // The new sprite data is built before ClearData. It gets the pattern's
                    // animation and no static or expanding prefab.
                    var spriteData = new SymbolSpriteData(reelSym._SpriteData);
                    reelSym.ClearData();

                    spriteData._symbolAnimationPrefab = view._animation;
                    spriteData._expandingSymbolAnimation = null;
                    spriteData._symbolStaticPrefab = null;
                    string name = dr._pattern._name;

                    // The animation is not set up here, and the pattern name is passed as the
                    // prefab name.
                    reelSym.SetSpriteData(spriteData, setupAnimation:false, reel:null, prefabName:name);

                    reelSym._symbolAnimation.name = name;
                    // The mask follows the origin reel r, which is the reel the owner sits on.
                    reelSym._symbolAnimation.SetMaskIdToReel(r);

                    visibleSymbol = reelSym;
                }
                else
                {
                    reelSym.ClearData();

                    reelSym.SetTallSymbolOwner(owner);
                }
            }
        }
        return visibleSymbol;
	}
}

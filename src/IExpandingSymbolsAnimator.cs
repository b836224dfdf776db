/*
 * Base view whose subclasses animate a reel symbol expanding over time.
 */
using UnityEngine;

public abstract class IExpandingSymbolsAnimator : CustomMechanicsView {
    public abstract void Animate(ReelController2D reel, ReelSymbol symbol, SymbolAnimation animPrefab, Vector3 startPos, float expandTime, int expandingIndex); }

/*
 * Serializable set of sprites, coin-hit effects for the last win on phone and tablet, and a
 * Spine-atlas flag for skinning a bottom bar.
 */
using UnityEngine;

[System.Serializable]
public struct BottomBarSprites
{
	public Sprite _middleBottomBarSprite;
	public Sprite _sideBottomBarSprite;
	public Sprite _inputSprite;
	public Sprite _winArea;
	public Sprite _lastWinAreaSides;
	public Sprite _winAreaSide;
	public CoinHitAnimation _lastWinVfx;
	public CoinHitAnimation _lastWinVfxTablet;
	public bool _usesSpineAtlas;
}

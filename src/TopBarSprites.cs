/*
 * Serializable sprites, a quest slider text material with its scale modifier, and a Spine-atlas
 * flag for skinning a top bar.
 */
using UnityEngine;

[System.Serializable]
public struct TopBarSprites
{
	public Sprite _menuButton;
	public Sprite _paytableButton;
	public Sprite _closeButton;
	public Sprite _questSlider;
	public Material _questSliderTextMat;
	public Sprite _input;
	public Sprite _bg;
	public bool _usesSpineAtlas;
	public float _questSliderScaleMod;
}

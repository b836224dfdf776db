/*
 * Holds layout settings for a grid of peg objects: rows, columns, padding, scale, stagger and a
 * colour gradient. The component runs in edit mode but switches itself off as soon as the game is
 * playing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PachinkoPegGroup : MonoBehaviour
{
	public PachinkoPegGroupObject _pegPrefab;
	public Transform _t;
	public bool _runPegCreation;
	public bool _staggerRows;
	public float _customXOffsetPerRow;
	public int _rows = 1;
	public int _cols = 1;
	public float _xPadding = 20;
	public float _yPadding = 20;
	public float _scaleModifier = 1f;
	public int _addPegsPerRow;

	public bool _runColorGradient;
	public Color _color1;
	public Color _color2;
	public Transform _lerpColorByDistanceFromObject;
	public bool _replaceSpriteFromPrefab;

	void Start()
	{
		if(Application.isPlaying)
		{
			// Disabling in play mode stops its edit-mode updates from running during the game.
			enabled = false;
		}
	}
}

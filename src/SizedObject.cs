/*
 * Works out a size and anchor for one object and applies that size to the first assigned target,
 * checked in this order: sliced sprite, tiled sprite, plain sprite, box collider. The size comes
 * from _size, or from the text mesh bounds, plus _customModifiers times the gap between the
 * current and native camera screen extents. Setters mark the object dirty for the next Update,
 * while camera updates and RelativePosition call UpdateValues directly. GetRect turns the stored
 * dimensions and anchor into a world rectangle.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class SizedObject : MonoBehaviour
{
	/// <summary>
	/// A fraction of the dimensions, where (0,0) is the lower left. UpdateValues overwrites it
	/// whenever a text mesh, sprite or collider is assigned.
	/// </summary>
	public Vector2 _anchor = new Vector2(0.5f, 0.5f);
	public Transform _t
	{
		get
		{
			if (m_t == null)
			{
				m_t = transform;
			}

			return m_t;
		}
	}
	public tk2dCamera _camera { get { return FlexibleUICamera._camera; } }
	public Vector2 _size
	{
		get { return m_size; }
		set
		{
			m_size = value;
			_isDirty = true;
		}
	}
	public Vector2 _customModifiers
	{
		get { return m_customModifiers; }
		set
		{
			m_customModifiers = value;
			_isDirty = true;
		}
	}
	public tk2dSlicedSprite _slicedSprite
	{
		get { return m_slicedSprite; }
		set
		{
			m_slicedSprite = value;
			_isDirty = true;
		}
	}
	public tk2dTiledSprite _tiledSprite
	{
		get { return m_tiledSprite; }
		set
		{
			m_tiledSprite = value;
			_isDirty = true;
		}
	}
	public tk2dSprite _sprite
	{
		get { return m_sprite; }
		set
		{
			m_sprite = value;
			_isDirty = true;
		}
	}
	public BoxCollider _boxCollider
	{
		get { return m_boxCollider; }
		set
		{
			m_boxCollider = value;
			_isDirty = true;
		}
	}
	public TextMeshPro _textMesh {
		get { return m_textMesh; }
		set
		{
			m_textMesh = value;
			_isDirty = true;
		}
	}
	public bool _squaredSprite
	{
		get { return m_squaredSprite; }
		set
		{
			m_squaredSprite = value;
			_isDirty = true;
		}
	}
	public Vector2 _dimensions { get { return __dimensions; } }
	
	[SerializeField]
	private Transform m_t;
	[SerializeField]
	private Vector2 m_size;
	[SerializeField]
	private Vector2 m_customModifiers;
	[SerializeField]
	private tk2dSlicedSprite m_slicedSprite;
	[SerializeField]
	private tk2dTiledSprite m_tiledSprite;
	[SerializeField]
	private tk2dSprite m_sprite;
	[SerializeField]
	private BoxCollider m_boxCollider;
	[SerializeField]
	private TextMeshPro m_textMesh;
	[SerializeField]
	private bool m_squaredSprite;
	/// <summary>
	/// The last computed size, which stays zero until UpdateValues runs with a camera present.
	/// </summary>
	private Vector2 __dimensions;
	private bool m_isDirty = false;
	private bool _isDirty {
		get { return m_isDirty; }
		set { m_isDirty = value; }
	}
	
	void Awake()
	{
		FlexibleUICamera._onCameraUpdate += UpdateValues;
		UpdateValues();
	}
	void Update()
	{
		if (_isDirty)
		{
			UpdateValues();
		}
	}

	public void UpdateValues()
	{
		// Without a camera the method returns and leaves the dirty flag set, so Update tries
		// again.
		if (_camera == null)
		{
			return;
		}

		m_isDirty = false;

		if (_textMesh != null)
		{
			_anchor = new Vector2(0.5f, 0.5f);
			// The text mesh bounds replace _size, and only x and y are kept.
			m_size = _textMesh.bounds.size;
		}
		
		if (_squaredSprite)
		{
			// Copying x into y makes both the size and the modifiers square.
			m_customModifiers.y = m_customModifiers.x;
			m_size.y = m_size.x;
		}

		var difGameScreen = _camera.NativeScreenExtents;
		var difScreen = _camera.ScreenExtents;
		// In squared mode both axes use the width gap. With a current width of 1136 against a
		// native 1024, both components are 112.
		var screenDelta = new Vector2(difScreen.width - difGameScreen.width, _squaredSprite ? difScreen.width - difGameScreen.width : difScreen.height - difGameScreen.height);
		var customModifiersDelta = _customModifiers.Multiply(screenDelta);
		// Example: a size of (200,50) with modifiers (0.5,0) and a width gap of 112 gives
		// (256,50).
		var tempDim = _size + customModifiersDelta;

		if (_slicedSprite != null)
		{
			_anchor = AnchorToVector(_slicedSprite.anchor);

			// A zero component skips applying the size, but the dimensions are still recorded
			// below.
			if (!tempDim.HasZero())
			{
				_slicedSprite.dimensions = tempDim;
			}
		}
		else if (_tiledSprite != null)
		{
			_anchor = AnchorToVector(_tiledSprite.anchor);

			if (!tempDim.HasZero())
			{
				_tiledSprite.dimensions = tempDim;
			}
		}
		else if (_sprite != null)
		{
			_anchor = new Vector2(0.5f, 0.5f);

			if (!tempDim.HasZero() || !customModifiersDelta.HasZero())
			{
				var spriteSize = _sprite.GetBounds().size.ToVector2();
				// For a plain sprite, _size is a multiple of the sprite's bounds: a size of (2,1)
				// with 64x32 bounds gives 128x32. In squared mode, the y modifier is scaled by the
				// bounds' height-to-width ratio.
				tempDim = _size.Multiply(spriteSize) + customModifiersDelta.Multiply(new Vector2(1f, _squaredSprite ? spriteSize.y / spriteSize.x : 1f));

				// The scale is left unchanged when tempDim became infinite, as when a zero bounds
				// width divides the height ratio.
				if (!tempDim.HasInf())
				{
					_sprite.scale = new Vector3(tempDim.x / spriteSize.x, tempDim.y / spriteSize.y, _sprite.scale.z);
				}

				// A negative size gives a mirrored, negative scale, while the stored dimensions
				// stay positive.
				tempDim = new Vector2(Mathf.Abs(tempDim.x), Mathf.Abs(tempDim.y));
			}
		}
		else if (_boxCollider != null)
		{
			_anchor = new Vector2(0.5f, 0.5f);

			if (!tempDim.HasZero())
			{
				// The collider keeps its own z depth.
				_boxCollider.size = tempDim.ToVector3(_boxCollider.size.z);
			}
		}
		
		__dimensions = tempDim;
	}

	public static Vector2 AnchorToVector(tk2dBaseSprite.Anchor a)
	{
		switch (a)
		{
			case tk2dBaseSprite.Anchor.LowerCenter:
				return new Vector2(0.5f, 0f);

			case tk2dBaseSprite.Anchor.LowerLeft:
				return new Vector2(0f, 0f);

			case tk2dBaseSprite.Anchor.LowerRight:
				return new Vector2(1f, 0f);

			case tk2dBaseSprite.Anchor.MiddleCenter:
				return new Vector2(0.5f, 0.5f);

			case tk2dBaseSprite.Anchor.MiddleLeft:
				return new Vector2(0f, 0.5f);

			case tk2dBaseSprite.Anchor.MiddleRight:
				return new Vector2(1f, 0.5f);

			case tk2dBaseSprite.Anchor.UpperCenter:
				return new Vector2(0.5f, 1f);

			case tk2dBaseSprite.Anchor.UpperLeft:
				return new Vector2(0f, 1f);

			case tk2dBaseSprite.Anchor.UpperRight:
				return new Vector2(1f, 1f);

			// Any other value yields (0,0).
			default:
				return Vector2.zero;
		}
	}

	public Rect GetRect()
	{
		// The rectangle's lower-left corner is the position minus the anchor fraction of the
		// dimensions. With a centred anchor, 100x40 at (10,10) gives (-40,-10).
		Vector2 r = _t.position.ToVector2() - _anchor.Multiply(_dimensions);
		return new Rect(r.x, r.y, _dimensions.x, _dimensions.y);
	}
}

/*
 * Places a transform in world space, either against the camera's screen extents or against another
 * RelativePosition's object. These links form a tree where each node positions itself and then its
 * children. A node's position is an anchor fraction of the parent's or the screen's dimensions,
 * plus an offset. It can also be shifted by its own content size through SizedObject, and by a
 * share of the gap between the current and native screen extents. Setters mark the node dirty so
 * that Update recomputes it, and camera updates recompute each root. Setting _parentObject removes
 * the node from the old parent's children list, adds it to the new parent's list, and rejects
 * cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class RelativePosition : MonoBehaviour
{
	public bool _doUpdate = true;
	
	/// <summary>
	/// A shared static camera; while it is null, UpdateAsParent changes nothing.
	/// </summary>
	public tk2dCamera _camera { get { return FlexibleUICamera._camera; } }
	public Vector2 _anchor
	{
		get { return m_anchor; }
		set
		{
			m_anchor = value;
			_isDirty = true;
		}
	}
	public Vector3 _position
	{
		get { return m_position; }
		set
		{
			m_position = value;
			_isDirty = true;
		}
	}
	public bool _isRelative
	{
		get { return m_isRelative; }
		set
		{
			// Clearing the parent before changing the flag lets the detach still see the old
			// relative state.
			this._parentObject = null;
			m_isRelative = value;
			_isDirty = true;
		}
	}
	public GameObject _parentObject
	{
		get { return m_parentObject; }
		set
		{
			//detach from prev parent
			DeatachFromParent();
			
			//set parent
			m_parentObject = value;
			// Clearing the cached lookups makes the lazy getters resolve from the new object.
			m_parent = null;
			m_parentContent = null;
			m_parentRP = null;

			//attach to new parent (can't use lazy method because otherwise method above will not be able to detach correctly anytime during runtime)
			AttachToParent();

			//notify calculations change
			_isDirty = true;
		}
	}
	public bool _respectContent
	{
		get { return m_respectContent; }
		set
		{
			m_respectContent = value;
			_isDirty = true;
		}
	}
	public bool _respectChildrenContent
	{
		get { return m_respectChildrenContent; }
		set
		{
			m_respectChildrenContent = value;
			_isDirty = true;
		}
	}
	public Vector2 _contentAnchor
	{
		get { return m_contentAnchor; }
		set
		{
			m_contentAnchor = value;
			_isDirty = true;
		}
	}
	public Vector2 _screenDeltaMultiplier
	{
		get { return m_screenDeltaMultiplier; }
		set
		{
			m_screenDeltaMultiplier = value;
			_isDirty = true;
		}
	}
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

	[SerializeField]
	private Vector2 m_anchor;
	[SerializeField]
	private Vector3 m_position;
	[SerializeField]
	private bool m_isRelative;
	[SerializeField]
	private GameObject m_parentObject;
	[SerializeField]
	private bool m_respectContent;
	[SerializeField]
	private bool m_respectChildrenContent;
	[SerializeField]
	private Vector2 m_contentAnchor;
	[SerializeField]
	private Vector2 m_screenDeltaMultiplier;

	private Transform m_t;
	private SizedObject m_content;
	/// <summary>
	/// This is null unless _respectContent is set. If the object has no SizedObject, the getter
	/// adds one.
	/// </summary>
	private SizedObject _content
	{
		get
		{
			if (!_respectContent)
			{
				return null;
			}

			if (m_content == null)
			{
				m_content = gameObject.GetOrAddComponent<SizedObject>();
			}

			return m_content;
		}
	}
	private Transform m_parent;
	private Transform _parent
	{
		get
		{
			if (!_isChild)
			{
				return null;
			}

			if (m_parent == null)
			{
				m_parent = _parentObject.transform;
			}

			return m_parent;
		}
	}
	private SizedObject m_parentContent;
	private SizedObject _parentContent
	{
		get
		{
			if (!_isChild)
			{
				return null;
			}

			if (m_parentContent == null)
			{
				m_parentContent = _parentObject.GetComponent<SizedObject>();
			}

			return m_parentContent;
		}
	}
	private RelativePosition m_parentRP;
	private RelativePosition _parentRP
	{
		get
		{
			if (!_isRelative || _parentObject == null)
			{
				return null;
			}

			if (m_parentRP == null)
			{
				// A parent object without a RelativePosition gets one added, and that component
				// then acts as a root unless it is made relative itself.
				m_parentRP = _parentObject.GetOrAddComponent<RelativePosition>();
			}

			return m_parentRP;
		}
	}

	private bool _isDirty = false;
	private bool _isChild
	{
		get
		{
			// The node counts as a child only while it is relative and has a parent object.
			return _isRelative && _parentRP != null;
		}
	}

	/// <summary>
	/// Each child fills this list through its own AttachToParent.
	/// </summary>
	protected List<RelativePosition> _children = new List<RelativePosition>();

	void Awake()
	{
		m_t = null;
		// Serialization sets only the field, so the value is reassigned through the setter to
		// register this node in its parent's children list.
		_parentObject = m_parentObject;
		FlexibleUICamera._onCameraUpdate += UpdateAllNodes;
		UpdateAllNodes();
	}
	void OnDestroy()
	{
		FlexibleUICamera._onCameraUpdate -= UpdateAllNodes;
		// Detaching removes this node from the parent's list, so the parent stops updating it.
		this._parentObject = null;
	}
	void Update()
	{
		if (_isDirty)
		{
			UpdateValues();
		}
	}

	void UpdateAsParent()
	{
		if (_camera == null)
		{
			return;
		}

		if (!_doUpdate)
		{
			UpdateChildren();

			return;
		}

		// Root example: with screen extents x=-512, y=-384, w=1024, h=768 and anchor (0.5,0.5),
		// the position is (0,0) plus _position. Child example: with parent content 200x100 at
		// scale 1, parent anchor (0.5,0.5) and own anchor (1,0.5), the child sits 100 units right
		// of the parent's position.
		var tempPos = Vector3.zero;
		var tempDimensions = Vector2.zero;

		if (_isChild)
		{
			if (_parentContent != null)
			{
				_parentContent.UpdateValues();
				tempDimensions = _parentContent._dimensions.Multiply(new Vector2(_parent.localScale.x, _parent.localScale.y));

				var tempDelta = (_anchor - _parentContent._anchor).Multiply(tempDimensions);
				tempPos += new Vector3(tempDelta.x, tempDelta.y);
			}

			tempPos += _parent.position;
		}
		else
		{
			Rect screenExtents = _camera.ScreenExtents;
			tempDimensions = new Vector2(screenExtents.width, screenExtents.height);

			tempPos += new Vector3(screenExtents.x, screenExtents.y, 0f);
			tempPos += (_anchor).Multiply(tempDimensions).ToVector3();
		}
		
		tempPos += _position;

		//that's some wierd calculation cause is getting difference of screendimension exctents
		var difGameScreen = _camera.NativeScreenExtents;
		var difScreen = _camera.ScreenExtents;
		// The difference between the current and native extents, scaled per axis. With width 1136
		// against a native 1024 and a multiplier of (0.5,0), the result is 56 in x.
		var screenDelta = new Vector2(difScreen.width - difGameScreen.width, difScreen.height - difGameScreen.height).Multiply(_screenDeltaMultiplier);

		if (_respectContent)
		{
			_content.UpdateValues();

			var dimensions = _content._dimensions;
			var anchor = _content._anchor;

			// Grows the content rect to the union with the children's rects, then re-expresses the
			// anchor as a fraction of that union so the anchor point stays fixed. For example, the
			// own rect has xMin 0, width 100 and anchor 0.5, so the point is 50. The union has
			// xMin -100 and width 200, so the new anchor is (50+100)/200 = 0.75.
			if (_respectChildrenContent && _children.Count > 0)
			{
				var dimensionsRect = _content.GetRect();
				var newAnchoredPos = anchor.Multiply(dimensions) + new Vector2(dimensionsRect.xMin, dimensionsRect.yMin);
				var childrenRects = _children.Filter(c => c._respectContent).Map(c => c._content.GetRect());
				var childrenUnionRect = HelperMethods.Union(childrenRects);
				dimensionsRect = HelperMethods.Union(dimensionsRect, childrenUnionRect);
				anchor = (newAnchoredPos - new Vector2(dimensionsRect.xMin, dimensionsRect.yMin)).Map(v => new Vector2(v.x / dimensionsRect.width, v.y / dimensionsRect.height));
				dimensions = new Vector2(dimensionsRect.width, dimensionsRect.height);
			}
			
			// Shifts the object so that the content's _contentAnchor point lands on the computed
			// position. A centred 200-wide content with a _contentAnchor of 0 moves +100, which
			// puts its left edge there.
			tempPos += (anchor - _contentAnchor).Multiply(dimensions).ToVector3();

			screenDelta = screenDelta.Multiply(anchor);
		}
		
		tempPos += new Vector3(screenDelta.x, screenDelta.y);
		
		_t.position = tempPos;
		// The early returns above leave _isDirty set, so Update tries again on each frame.
		_isDirty = false;

		// Children are placed after this node because they read this node's world position.
		UpdateChildren();
	}
	void UpdateAsChild()
	{
		if (_isChild)
		{
			// The parent's update places this node again through UpdateChildren.
			_parentRP.UpdateValues();
		}
		else
		{
			UpdateAsParent();
		}
	}
	void UpdateChildren()
	{
		_children.Map(x => x.UpdateAsParent());
	}

	public void UpdateAllNodes ()
	{
		// Every node subscribes to camera updates, but only roots act, and they reach their
		// children through UpdateChildren.
		if (_isChild)
		{
			return;
		}

		UpdateAsParent();
	}
	public void UpdateValues()
	{
		// When the parent sizes itself around its children, this node first places itself, then
		// has the parent recompute its bounds and place this node again.
		if (_isChild && _parentRP._respectChildrenContent)
		{
			UpdateAsParent();
			UpdateAsChild();
		}
		else
		{
			UpdateAsParent();
		}
	}
	
	public string childrenDescription { get { return string.Format("Children: [{0}]", string.Join(", ", _children.MapArr(x => x.name))); } }
	
	void AttachToParent()
	{
		if (_isChild)
		{
			if (IsParentAllowed(_parentRP))
			{
				_parentRP._children.Add(this);
			}
			else
			{
				FC.Debug.LogError("RelativePosition.AttachToParent: cyclic graphs are not allowed!");
				this._parentObject = null;
			}
		}
	}
	void DeatachFromParent()
	{
		if (_isChild)
		{
			_parentRP._children.Remove(this);
		}
	}
	bool IsParentAllowed(RelativePosition p)
	{
		// The candidate must be neither this node nor any of its descendants.
		return this != p && !DeepSearch(this, p);
	}
	bool DeepSearch(RelativePosition root, RelativePosition node)
	{
		// Depth-first search down the children lists.
		var pos = root._children;
		int len = pos.Count;

		if (len == 0)
		{
			return false;
		}

		for (int i = 0; i < len; i++)
		{
			if (pos[i].Equals(node))
			{
				return true;
			}

			if (DeepSearch(pos[i], node))
			{
				return true;
			}
		}
		
		return false;
	}
}

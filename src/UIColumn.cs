/*
 * A vertical-layout column that counts its direct children as items. It reports itself full when
 * reserved or at _maxItems, and it can resize its height, enabling the layout group only at height
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
[RequireComponent (typeof(VerticalLayoutGroup))]
public class UIColumn : MonoBehaviour {
	public int _maxItems = 2;
	public bool _isReserved = false;
	RectTransform _trans;
	public VerticalLayoutGroup _vGroup;

	public bool _isFull{
		get{
			return _isReserved ? true : (_childs >= _maxItems ? true : false);
		}
	}
	
	public int _childs{
		get{
			return _cachedTransform.childCount;
		}
	}
	
	public RectTransform _cachedTransform{
		get{
			if(_trans == null) _trans = transform as RectTransform;			
			return _trans;
		}
	}

	private void Awake() {
		_vGroup = GetComponent<VerticalLayoutGroup>();
	}

	public void Resize()
	{
		// Halves the current height, truncating, so 301 becomes 150.
		Resize((int) (_cachedTransform.sizeDelta.y / 2.0f));
	}
	
	public void Resize(int height)
	{
		_vGroup.enabled = height == 0; 
		Vector2 newSize = new Vector2(_cachedTransform.sizeDelta.x, height);
		_cachedTransform.sizeDelta = newSize;
	}
}

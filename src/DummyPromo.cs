/*
 * Holds inspector references to a combo text prefab and its parent root.
 */
using UnityEngine;
using UnityEngine.UI;

public class DummyPromo : MonoBehaviour
{
	public DynamicPromoText _comboPrefab;
	public RectTransform _comboRoot;
}

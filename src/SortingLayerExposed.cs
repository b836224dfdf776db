/*
 * Empty component that only adds a Sorting Layer Exposed menu entry.
 */
using UnityEngine;

[AddComponentMenu("tgLib/Utils/Sorting Layer Exposed")]
public class SortingLayerExposed : MonoBehaviour { }

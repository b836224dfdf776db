/*
 * Applies the chosen sorting layer and order to this object's Renderer once, at Start, in edit
 * mode as well; later field edits take effect only at the next Start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerModif : MonoBehaviour {
    public int sortingOrder;

    public string sortingLayerName = "Default";

    // Use this for initialization
    private void Start() {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null) {
            renderer.sortingLayerName = sortingLayerName;
            renderer.sortingOrder = sortingOrder;
        }
    }
}

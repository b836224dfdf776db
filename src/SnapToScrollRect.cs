/*
 * Every frame copies the scroll rect's world x and/or y, as the two flags select, onto this
 * RectTransform and keeps its own z; with neither flag set it stays where it is.
 */
using UnityEngine;

public class SnapToScrollRect : MonoBehaviour {
    public bool _snapHorizontal;
    public bool _snapVertical;
    public RectTransform _scrollRect;

    private RectTransform _transform;

    // Use this for initialization
    void Start() {
        _transform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update() {
        float scrollPosX = _transform.position.x;
        float scrollPosY = _transform.position.y;

        if (_snapHorizontal) {
            scrollPosX = _scrollRect.position.x;
        }

        if (_snapVertical) {
            scrollPosY = _scrollRect.position.y;
        }

        _transform.position = new Vector3(scrollPosX, scrollPosY, transform.position.z);
    }
}

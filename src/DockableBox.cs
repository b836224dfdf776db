/*
 * Places its object at one of nine screen anchor points of a camera, plus an offset, and this also
 * runs in the editor because of ExecuteInEditMode. Optional callbacks fire when the component is
 * enabled or disabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DockableBox : MonoBehaviour {

    public DockPosition _dockPosition;
    public Transform _t;
	public Camera _cam;
    public Vector3 _offset;
    public Vector3 _finalPosition;

    public System.Action _onEnabled;
    public System.Action _onDisabled;

    // Use this for initialization
    public void Start() {
        Position();
    }
	
    /// <summary>
    /// _t is cached even when there is no camera, and positioning is skipped in that case.
    /// </summary>
    public void Position() {
        _t = transform;
        if(_cam == null) return;

        Vector3 p = Vector3.zero;
        p.z = _t.position.z;
        // Left anchors give viewport x 0, right anchors give 1 and middle anchors give 0.5. Top
        // gives y 1, bottom gives 0 and center gives 0.5, so BottomRight maps to (1, 0).
        if(_dockPosition == DockPosition.TopLeft || _dockPosition == DockPosition.CenterLeft || _dockPosition == DockPosition.BottomLeft) p.x = 0;
        else if(_dockPosition == DockPosition.TopRight || _dockPosition == DockPosition.CenterRight || _dockPosition == DockPosition.BottomRight) p.x = 1;
        else p.x = 0.5f;

        if(_dockPosition == DockPosition.TopLeft || _dockPosition == DockPosition.TopMiddle || _dockPosition == DockPosition.TopRight) p.y = 1;
        else if(_dockPosition == DockPosition.BottomLeft || _dockPosition == DockPosition.BottomMiddle || _dockPosition == DockPosition.BottomRight) p.y = 0;
        else p.y = 0.5f;

        Vector3 finalP = _cam.ViewportToWorldPoint(p);
        // The object's own z is kept, so only x and y move to the anchor before the offset is
        // added.
        finalP.z = _t.position.z;
        _t.position = finalP + _offset;

        // The resulting local position is recorded for later reads.
        _finalPosition = _t.localPosition;
    }

    void OnDisable() {
        if(_onDisabled != null) {
            _onDisabled();
        }
    }

    void OnEnable() {
        if(_onEnabled != null) {
            _onEnabled();
        }
    }
}

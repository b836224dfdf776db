/*
 * Sizes and positions a canvas RectTransform to match the world-space rectangle its camera sees,
 * and resizes again whenever the letterbox state changes. Awake picks the camera, subscribes to
 * LetterboxWidescreen and calls SetSizeFromTk2dCamera. It then marks the component initialized and
 * raises _onInitialized, while OnDestroy and Reset unsubscribe. It also runs in the editor.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class uGUICanvasAutoScaler : MonoBehaviour {

    public enum CameraSelect
    {
        None,
        Ui,
        Reels
    }

    public Canvas _canvas;

    public bool _setPosition = true;
    public bool _setDimensions = true;
    public bool _setScale = true;

    public bool _setCamera = true;
    public bool _useLetterboxes = true;

    public CameraSelect _camera = CameraSelect.Ui;

    public RectTransform _rt;

    protected bool _initialized = false;
    protected Camera _cam; 

    public bool IsInitialized
    {
        get { return _initialized; }
    }

    public event Action _onInitialized;

	// Use this for initialization
	void Awake ()
    {
        if (_canvas == null)
        {
            _canvas = GetComponent<Canvas>();
        }

        if (_canvas != null && CameraLocator.instance != null)
        {
            if (_setCamera)
            {
                // CameraSelect.None leaves whatever camera the canvas already has.
                if (_camera == CameraSelect.Ui)
                {
                    _canvas.worldCamera = CameraLocator.instance._ui;
                }
                else if (_camera == CameraSelect.Reels)
                {
                    _canvas.worldCamera = CameraLocator.instance._reels.GetComponent<Camera>();
                }
            }

            _cam = _canvas.worldCamera;

            if (_cam == null)
            {
                // Falls back to the UI camera when the canvas has none.
                _cam = CameraLocator.instance._ui;
            }
            if (_cam != null)
            {

                if (_useLetterboxes && LetterboxWidescreen.IsEnabled)
                {
                    LetterboxWidescreen._instance._onChangeState += OnSetLetterboxes;
                }

                SetSizeFromTk2dCamera();
            }

            // _onInitialized fires only here during Awake, so subscribers added later never
            // receive it and can check IsInitialized instead.
            _initialized = true;
            if (_onInitialized != null)
            {
                _onInitialized();
            }
        }
        else if (_canvas != null && _canvas.worldCamera != null)
        {
            // Without a CameraLocator the canvas is sized once from its own camera, but
            // _initialized stays false, so OnSetLetterboxes returns before resizing.
            _cam = _canvas.worldCamera;
            if (_useLetterboxes && LetterboxWidescreen.IsEnabled)
            {
                LetterboxWidescreen._instance._onChangeState += OnSetLetterboxes;
            }

            SetSizeFromTk2dCamera();
        }
    }

    void OnDestroy()
    {
        if (_useLetterboxes && LetterboxWidescreen.IsEnabled)
        {
            LetterboxWidescreen._instance._onChangeState -= OnSetLetterboxes;
        }
    }

    public void OnSetLetterboxes(bool state)
    {
        if (!_initialized || _canvas == null || _cam == null)
        {
            return;
        }

        SetSizeFromTk2dCamera();
    }

    public void SetSizeFromTk2dCamera()
    {
        if (_rt == null)
        {
            _rt = _canvas.GetComponent<RectTransform>();
        }

        // The screen's corners are projected into world space; a camera showing -8 to 8 by -4.5 to
        // 4.5 gives a rect centred at (0, 0) that is 16 by 9.
        Vector3 bottomLeft = _cam.ScreenToWorldPoint(new Vector3(0, 0));
        Vector3 topRight = _cam.ScreenToWorldPoint(new Vector3(_cam.pixelWidth, _cam.pixelHeight));

        Rect visibleWorldRect = new Rect(bottomLeft.x, bottomLeft.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);

        if (_setPosition)
        {
            // Only x and y move; the RectTransform's z position is kept.
            _rt.position = new Vector3(visibleWorldRect.center.x, visibleWorldRect.center.y, _rt.position.z);
        }

        if (_setDimensions)
        {
            //if we have capwidth set then we need to use height to determine width (meaning canvas width will be bigger than screen and cut off the leftovers)
            if (LetterboxWidescreen._capWidth)
            {
                // A view 12 units tall gives a width of about 21.33, whatever the screen's aspect.
                _rt.sizeDelta = new Vector2(visibleWorldRect.height * (16f / 9), visibleWorldRect.height);
            }
            else //if we are using width as determined so we can see the view
            {
                _rt.sizeDelta = new Vector2(visibleWorldRect.width, visibleWorldRect.height);
            }
        }

        if (_setScale)
        {
            _rt.localScale = Vector3.one;
        }
    }

    void Reset()
    {
        if (LetterboxWidescreen.IsEnabled)
        {
            // Unsubscribing before running Awake again keeps the editor Reset from adding the
            // handler twice.
            LetterboxWidescreen._instance._onChangeState -= OnSetLetterboxes;
        }
        Awake();
    }
}

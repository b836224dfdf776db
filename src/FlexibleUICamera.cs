/*
 * Gives static access to the UI tk2dCamera and its screen size, and tells listeners through
 * _onCameraUpdate when that camera or its screen extents change. Each LateUpdate compares the
 * current camera and extents with the last snapshot. It raises the event only when
 * HelperMethods.IsApplicationPlaying returns true, even though the component also runs in edit
 * mode. Start sets the native resolution of the located cameras to the default 1024 by 768.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FlexibleUICamera : MonoBehaviour
{
  private tk2dCamera _prevFrameCamera;
  private Rect _prevFrameCameraSize;

  static public tk2dCamera _camera
  {
    get
    {
      if (CameraLocator.instance == null)
      {
        FC.Debug.LogError("FlexibleUICamera: CameraLocator.instance is null. Can't get ui camera, so returning null");
        return null;
      }

      return CameraLocator.instance._uiTk2d;
    }
  }

  static public float width
  {
    get
    {
      // Without a located camera, the size reads as 0 rather than failing.
      if (_camera == null) return 0f;
      return _camera.ScreenExtents.width;
    }
  }

  static public float height
  {
    get
    {
      if (_camera == null) return 0f;
      return _camera.ScreenExtents.height;
    }
  }

  static public Vector2 size
  {
    get
    {
      return new Vector2(width, height);
    }
  }

  static public event System.Action _onCameraUpdate;

  private void Start()
  {
    SetupResolution();
  }

  private void LateUpdate()
  {
    CheckCamera();
  }

  void CheckCamera()
  {
    var isUpdated = _isCameraChanged;

    if (isUpdated)
    {
      if (_onCameraUpdate != null && HelperMethods.IsApplicationPlaying())
      {
        _onCameraUpdate();
      }
    }
  }

  bool _isCameraChanged
  {
    // The getter also stores the current camera and extents, so each call compares against the
    // previous call. The first call that finds a camera reports a change.
    get
    {
      if (_camera == null) return false;

      if (_prevFrameCamera == null)
      {
        _prevFrameCamera = _camera;
        _prevFrameCameraSize = _camera.ScreenExtents;
        return true;
      }

      var camSize = _camera.ScreenExtents;

      var isChanged = !_camera.Equals(_prevFrameCamera) || !camSize.Equals(_prevFrameCameraSize);

      _prevFrameCameraSize = camSize;
      _prevFrameCamera = _camera;

      return isChanged;
    }
  }

  /// <summary>
  /// Raises the event whether or not anything changed and whatever the play state.
  /// </summary>
  static public void ForceUpdateAll()
  {
    if (_onCameraUpdate != null)
    {
      _onCameraUpdate();
    }
  }

  static void SetupResolution()
  {
    var width = FacebookCanvasConstants.defaultWidth;
    var height = FacebookCanvasConstants.defaultHeight;

    SetResolution(CameraLocator.instance._uiTk2d, width, height);
    SetResolution(CameraLocator.instance._reels, width, height);
    SetResolution(CameraLocator.instance._symbolsTk2d, width, height);
    SetResolution(CameraLocator.instance._reelsOverlay, width, height);

    if (OffScreenCameras.instance != null)
    {
      SetResolution(OffScreenCameras.instance._cameraPrefab, width, height);
    }
  }

  static void SetResolution(tk2dCamera camera, int width, int height)
  {
    if (camera == null) return;

    camera.nativeResolutionWidth = width;
    camera.nativeResolutionHeight = height;
  }
}

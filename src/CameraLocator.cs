using UnityEngine;

/// <summary>
/// The scene's cameras in one place: UI, reels, symbols, reel overlay and big-win text cameras,
/// and the root the game's screens hang under. A game mode may look at the reels through its
/// own camera (SetActiveReelsCamera); otherwise the reels camera is the active one.
/// </summary>
public class CameraLocator : MonoBehaviour
{
    public static CameraLocator instance;

    public Transform _root;
    public Camera _ui;
    public tk2dCamera _uiTk2d;
    public tk2dCamera _reels;
    public Camera _symbols;
    public tk2dCamera _symbolsTk2d;
    public tk2dCamera _reelsOverlay;
    public Camera _bigText;

    Camera _activeReelsCameraOverride;

    public Camera _activeReelsCamera
    {
        get
        {
            if (_activeReelsCameraOverride != null)
            {
                return _activeReelsCameraOverride;
            }
            return _reels != null ? _reels.GetComponent<Camera>() : null;
        }
    }

    void Awake()
    {
        instance = this;
        if (_root == null)
        {
            _root = transform;
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Uses camera to look at the reels; null goes back to the reels camera.
    /// </summary>
    public void SetActiveReelsCamera(Camera camera)
    {
        _activeReelsCameraOverride = camera;
    }

    /// <summary>
    /// Turns the cameras that draw a slot machine on or off.
    /// </summary>
    public void SetSlotMachineCameraStatus(bool status)
    {
        SetCameraEnabled(_reels, status);
        SetCameraEnabled(_symbolsTk2d, status);
        SetCameraEnabled(_reelsOverlay, status);
        if (_symbols != null)
        {
            _symbols.enabled = status;
        }
        if (_activeReelsCameraOverride != null)
        {
            _activeReelsCameraOverride.enabled = status;
        }
    }

    static void SetCameraEnabled(tk2dCamera camera, bool status)
    {
        if (camera == null)
        {
            return;
        }
        Camera cam = camera.GetComponent<Camera>();
        if (cam != null)
        {
            cam.enabled = status;
        }
    }
}

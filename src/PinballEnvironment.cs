using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// Environment for the pinball. Handles creating and positioning of objects for the game.
/// In order to run, the main game script expects the environment to be initialized. Check the _initialized property to
/// see.
/// </summary>
public class PinballEnvironment : MonoBehaviour
{
	[SerializeField] private Transform _pinballPrefab;	// actual entire pinball thingy. It will be parent of anything that is part of the same thing. The things you can interact with during the mini-game.
    [SerializeField] private Transform _pinballRoot;    // root object of the pinball.
    [SerializeField] private Light _light;				// lighting that is used during the game. Can point to a light above the pinball itself, one above the reels or simply one for the global scene.
    [SerializeField] private PinballCameraController _cam; // cameras for the mini-game.
    [SerializeField] private Transform _reelsRoot;      // an empty object that allows to hide the entire reel stuff, instead of needing to have events for every object inside.
    [SerializeField] private PinballDebugUI _debugUIPrefab; // debug UI.

    public Transform _pinball { get; private set; } // quick pointer to the pinball thingy.
    public PinballCameraController _cameras { get { return _cam; } }    // quick pointer to the camera object
    public PinballObjects _obj { get; private set; }    // pointer to the objects of the pinball that the player can interact with like flippers and mechanisms.
    public bool _initialized { get; private set; }  // determines if the environment is fully initialized. It will be set after a bit of a delay to make sure progress anims are done, like reels.

    private Vector3 _reelsDefaultPosition;  // where should the reels be?.
    private SlotMachine _slotMachine;       // pointer to the slot machine instance.
    private TransformSetup _transformSetup = new TransformSetup();

    private class TransformSetup
    {
        public Transform _parent;
        public Vector3 _localPosition;
        public Quaternion _localRotation;
        public Vector3 _localScale;
    }

    private void Awake()
    {
        _initialized = false;
        _slotMachine = SlotMachine.instance;    // get the instance
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;    // listen for the debug buttons on options screen.
        // set it to be close at the beggining.
        if (_slotMachine != null)   // null means there is no slot machine (like in test scene)
        {
            // Set the close view immediately so the first frames match the slot view, before Start
            // places the reels.
            _cam.LookClose(true);
        }
    }

    /// <summary>
    /// Event handler for when options screen adds the debug buttons.
    /// </summary>
    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        buttons.Add(debug.AddButton("Bonus", h.ForceScatters, true, OptionsScreenDebugButtons.Visiblity.Both));
    }

    /// <summary>
    /// Runs as a coroutine so that PinballGame can poll _initialized; the pinball and _obj do not
    /// exist until after the half-second wait.
    /// </summary>
    private IEnumerator Start()
    {
        // initialize the reels.
        InitReels();
        // wait a bit until the reels have been placed.
        yield return new WaitForSeconds(0.5f);
        // once the reels are set, initialize the pinball.
        InitPinball();

        // set the camera to follow the position of reels if there are any.
        if (_slotMachine != null)
        {
            _cam.LookClose(true);
            // singleton with a controller for the reels camera that needs to be updated.
            if(CameraLocator.instance != null)
            {
                CameraLocator.instance.SetActiveReelsCamera(_cam._reelsCamera);
            }
        }
        // otherwise, use the overall view.
        else
        {
            _cam.LookOverall(true);
        }

        // set the system as initialized.
        _initialized = true;
    }

    private void OnDestroy()
    {
        // The reels were moved into this object's hierarchy, so they must be put back before it is
        // destroyed or they would be destroyed with it.
        ResetReels();
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
        // The off materials are static and shared across instances, so they are released here when
        // the environment goes away.
        PinballLight.ClearMaterialCache();
        // remove reference on camera locator
        if(CameraLocator.instance != null)
        {
            CameraLocator.instance.SetActiveReelsCamera(null);
        }
    }
   
    /// <summary>
    /// Shows the reels.
    /// </summary>
    public void ShowReels()
    {
        _reelsRoot.DOMove(_reelsDefaultPosition, 0.5f);
    }

    /// <summary>
    /// Hides the reels underground.
    /// </summary>
    public void HideReels()
    {
        // Only the Y changes; ShowReels returns to the full position saved in InitReels.
        _reelsRoot.DOMoveY(-30, 0.5f);
    }

    /// <summary>
    /// Create a new pinball prefab and position it.
    /// </summary>
    private void InitPinball()
    {
        if (_pinballPrefab != null)
        {
            _pinball = Instantiate(_pinballPrefab);
            _pinball.SetParent(_pinballRoot, false);
            _pinball.localPosition = Vector3.zero;
            _pinball.localRotation = Quaternion.identity;
            _pinball.localScale = Vector3.one;
            // collect the objects.
            _obj = _pinball.GetComponent<PinballObjects>();
        }
    }

    /// <summary>
    /// Move the reels to the pinball and position it.
    /// </summary>
    private void InitReels()
    {
        if (_slotMachine == null)
        {
            FC.Debug.LogError("Slot machine is null");
            return;
        }

        // move the reels inside the ball to the reels root object.
        Transform r = _slotMachine._reelsHolder;

        // setup the old transform.
        _transformSetup._parent = r.parent;
        _transformSetup._localPosition = r.localPosition;
        _transformSetup._localRotation = r.localRotation;
        _transformSetup._localScale = r.localScale;

        r.SetParent(_reelsRoot);
        r.localPosition = Vector3.zero;
        r.localRotation = Quaternion.identity;
        r.localScale = Vector3.one;

        // Saved after reparenting; this is the world position ShowReels tweens back to.
        _reelsDefaultPosition = _reelsRoot.position;
    }

    /// <summary>
    /// Move the reels back to the slot maachine. Used to avoid breaking the stuff.
    /// </summary>
    private void ResetReels()
    {
        if (_slotMachine == null)
        {
            return;
        }

        // put the reels back to the slot machine parent object.
        Transform r = _slotMachine._reelsHolder;
        // false keeps the local values, which are then overwritten with the saved ones.
        r.SetParent(_transformSetup._parent, false);
        r.localPosition = _transformSetup._localPosition;
        r.localRotation = _transformSetup._localRotation;
        r.localScale = _transformSetup._localScale;
    }

    /// <summary>
    /// creates the debug UI for the mini-game
    /// </summary>
    private void InitDebugUI()
    {
        var d = Instantiate(_debugUIPrefab);
        d.transform.SetParent(transform, false);
        d.Init(this);
    }

}

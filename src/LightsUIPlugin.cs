/*
 * After the reel spin manager finishes setting up for the machine, passes this plugin's bonus text
 * boxes, image, particle systems and root to the lights UI manager and hides its bonus area.
 * Unplugging sets those manager fields back to null.
 */
using UnityEngine;
using UnityEngine.UI;

public class LightsUIPlugin : UIPlugin, IRequireReelSpinManager
{
	public ReelSpinManager _reelSpinManager { get; set; }
	public UiManagerLights _ui { get; private set; }

	public TextBoxProxy _bonusCredits;
    public TextBoxProxy _bonusMultiplier;
    public TextBoxProxy _bonusTotal;
    public Image _bonusImage;
    public ParticleSystem[] _bonusImageVfx;
	public GameObject _bonusRoot;

	protected override void Start()
    {
		_reelSpinManager = ReelSpinManager.instance;
		// The event handler is subscribed here and unsubscribed in OnDestroy. This keeps the
		// manager from calling into a destroyed plugin.
		_reelSpinManager.OnReelSpinManagerSetUpForMachine += OnReelSpinManagerSetUpForMachine;
	}

	protected override void OnDestroy()
    {
		_reelSpinManager.OnReelSpinManagerSetUpForMachine -= OnReelSpinManagerSetUpForMachine;
    }

	private void OnReelSpinManagerSetUpForMachine()
	{
		_ui = UiManagerLights.instance;
		// If there is no lights UI manager, this logs an error and the bonus references are not
		// passed on.
		if (_ui == null)
		{
			FC.Debug.LogError("UiManagerLights is null.");
			return;
		}

		//Workaround for using SetUp and SetDown logic
		_ui._bonusCredits = _bonusCredits;
		_ui._bonusMultiplier = _bonusMultiplier;
		_ui._bonusTotal = _bonusTotal;
		_ui._bonusImage = _bonusImage;
		_ui._bonusImageVfx = _bonusImageVfx;
		_ui._bonusRoot = _bonusRoot;
		_ui.HideBonusArea();
	}

	protected override void OnPlug()
    {
	}

	protected override void OnUnPlug()
	{
		// Depends on _ui having been set by the setup event before unplugging.
		_ui._bonusCredits = null;
		_ui._bonusMultiplier = null;
		_ui._bonusTotal = null;
		_ui._bonusImage = null;
		_ui._bonusImageVfx = null;
		_ui._bonusRoot = null;
	}

}

using UnityEngine;

/// <summary>
/// Tells the player a new version of the game is out. Update opens the store page. A required
/// update cannot be dismissed; an optional one can, and then it is not offered again until a
/// newer optional version comes out.
/// </summary>
public class UpdateDialog : WindowV2
{
    public enum Mode
    {
        Required,
        NotRequired,
        Optional
    }

    public static UpdateDialog instance;

    public TextBoxProxy _title;
    public TextBoxProxy _body;
    public GameObject _laterButton;

    public Mode _mode { get; private set; }

    bool _forceHide;

    void Awake()
    {
        instance = this;
    }

    public void SetData(Mode mode)
    {
        _mode = mode;
        bool required = mode == Mode.Required;
        if (_title != null)
        {
            _title.text = required ? "Update Required" : "Update Available";
        }
        if (_body != null)
        {
            _body.text = required
                ? "A new version is out. Please update to keep playing."
                : "A new version is out with new features. Update now?";
        }
        if (_laterButton != null)
        {
            _laterButton.SetActive(!required);
        }
    }

    public void UpdatePressed()
    {
        Application.OpenURL("market://details?id=" + Application.identifier);
    }

    public void LaterPressed()
    {
        if (_mode == Mode.Required)
        {
            return;
        }
        if (DataPersister.instance != null && DataPersister.instance._log != null && TuningDataManager._data != null)
        {
            DataPersister.instance._log.nextOptionalVersionForDialog = TuningDataManager._data._uo;
        }
        TryHide();
    }

    /// <summary>
    /// Closes the dialog whatever its mode (the update it asked for is no longer needed).
    /// </summary>
    public void ForceHide()
    {
        _forceHide = true;
        TryHide(true);
    }

    protected override bool CanHide()
    {
        return _forceHide || _mode != Mode.Required;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
        {
            instance = null;
        }
    }
}

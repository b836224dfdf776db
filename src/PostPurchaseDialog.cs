/*
 * Dialog window shown after a purchase. Set fills the coin and gem labels, then raises _OnCreate
 * with the amounts and package, which a companion component uses to build and animate prizes.
 * Showing starts a coin fountain and a delayed big-win sound, and raises the credits canvas
 * sorting when this is the only open window. Hiding tears these down again. DisableCloseButton
 * swaps the close button for a one-shot callback and blocks hiding.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class PostPurchaseDialog : WindowV2
{
    [System.Serializable]
    public class VIPLevelView
    {
        public Image _image;
        public TextBoxProxy _name;
    }

    /// <summary>
    /// The flag is passed through to decide whether prizes fly when the dialog closes.
    /// </summary>
    public delegate void CreateDelegate(double coins, float vip, IapPackageData package, bool animatePrizesOnClose = true);
    
    public event CreateDelegate _OnCreate;

    public event Action _OnButtonClicked;

    public bool _showCoinFountain = true;
    public bool _playCoinSpew = true;

    public bool _playCoinPile;
    public float _coinPileWind = -300;
    public int _coinPileCoinAMount = 25;
    
    public float _autoCloseDelay = 1f;

    public TextBoxProxy _title;
    public TextBoxProxy _buttonLabel;
    public GameObject _closeButton;

    [Header("Coins")]
    public TextBoxProxy _coinAmount;

    public TextBoxProxy _gemAmount;

    [SerializeField] private GameObject _vfx;

    private GameObject _coinRainPrefab;
    private GameObject _coinRain;
    private AudioSource _bigWinAudioSource;
    private Coroutine _bigWinDelayCor;
    private bool _showCardScreen;

    /// <summary>
    /// Returned by CanHide; DisableCloseButton turns it off.
    /// </summary>
    [HideInInspector]
    public bool _canClose = true;
    
    /// <summary>
    /// Set when OnBeforeShow raised the credits canvas, so OnAfterHide resets only what it changed.
    /// </summary>
    private bool _changedCreditsLayer;

    /// <summary>
    /// A label is hidden when its amount is zero; 1500 coins shows as "&lt;sprite=0&gt; 1,500". Gem
    /// text is touched only when a package is given. Listeners receive the same totals after the
    /// labels are set.
    /// </summary>
    public void Set(double finalCoinAmount, float finalVipPoints = 0f, IapPackageData package = null,
        bool animatePrizesOnClose = true)
    {
        double coinsTotal = finalCoinAmount;
        VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;
        float vipTotal = finalVipPoints;
        FCUtils.SafeSetStatus(_coinAmount, coinsTotal > 0);
        TextBoxProxy.SafeSetText(_coinAmount, string.Format("<sprite=0> {0:N0}", coinsTotal));


        if (package != null)
        {
            _showCardScreen = package.numCards > 0;
            
            FCUtils.SafeSetStatus(_gemAmount, package.gemAmount > 0 );
            TextBoxProxy.SafeSetText(_gemAmount, string.Format("<sprite=0> {0:N0}", package.gemAmount));
        }

        if (_OnCreate != null)
        {
            _OnCreate(coinsTotal, vipTotal, package, animatePrizesOnClose);
        }
    }

    /// <summary>
    /// Hides the close button and blocks hiding. The given callback runs on the next
    /// OnButtonClicked.
    /// </summary>
    public void DisableCloseButton(System.Action onButtonClicked)
    {
        _OnButtonClicked = onButtonClicked;
        _closeButton.SetActive(false);
        _canClose = false;
    }

    /// <summary>
    /// Runs the stored callback at most once, then clears it, so later clicks do nothing until a
    /// new one is set.
    /// </summary>
    public void OnButtonClicked()
    {
        if (_OnButtonClicked != null)
        {
            _OnButtonClicked();
            _OnButtonClicked = null;
        }
    }

    protected override bool CanHide()
    {
        return _canClose;
    }

    protected override void OnBeforeShow()
    {
        // The big-win sound starts 1.5 s after the fountain. Its coroutine handle is kept so
        // hiding can cancel it.
        if (_showCoinFountain)
        {
            ShowCoinFountain();
            _bigWinDelayCor = StartCoroutine(PlayBigWinSoundWithDelay(1.5f));
        }

        // If this is the only open window, move it up above all the lobby elements
        if (WindowManager.instance._currentWindows.Count == 1)
        {
            _changedCreditsLayer = true;
            LobbyTopBar.instance.SetCreditsCanvasSorting(_root.GetComponent<Canvas>(), 1);
        }
    }

    protected override void OnAfterShow()
    {
        base.OnAfterShow();
    }

    /// <summary>
    /// Fades out a big-win sound that is still playing and stops one that is still waiting to
    /// start.
    /// </summary>
    protected override void OnBeforeHide()
    {
        base.OnBeforeHide();
        HideCoinFountain();

        if (_bigWinAudioSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_bigWinAudioSource, 0.1f, 0, 0, false, true);
        }

        if (_bigWinDelayCor != null)
        {
            StopCoroutine(_bigWinDelayCor);
        }
    }

    protected override void OnAfterHide()
    {
        base.OnAfterHide();
        
        // Move credits back under the dialog
        if (_changedCreditsLayer)
        {
            LobbyTopBar.instance.ResetCreditsCanvasSorting();
        }
    }

    /// <summary>
    /// The audio callbacks track the playing source so OnBeforeHide can fade it. The handle is
    /// cleared at the end so hiding does not stop a finished coroutine; with no valid clip the
    /// coroutine ends at once.
    /// </summary>
    private IEnumerator PlayBigWinSoundWithDelay(float delay)
    {
        if (FCSoundClip.IsValid(AudioPlayer.instance._globalAudio._bigWinSound))
        {
            yield return new WaitForSeconds(delay);
            AudioPlayer.instance.PlaySoundEffect(clip: AudioPlayer.instance._globalAudio._bigWinSound, onPlayConfigure: (aSrc) => _bigWinAudioSource = aSrc, onPlayFinished: (a) => _bigWinAudioSource = null);
        }

        _bigWinDelayCor = null;
    }

    /// <summary>
    /// Loads the fountain prefab from the resource path in game settings and places it at this
    /// dialog's x, with y and z at zero. If the prefab is missing, no fountain appears.
    /// </summary>
    private void ShowCoinFountain()
    {
        _coinRainPrefab =
            Resources.Load(GameSettings.instance._footprint.coinFountain) as GameObject;

        if (_coinRainPrefab != null)
        {
            _coinRain = Instantiate(_coinRainPrefab);
            _coinRain.transform.position = new Vector3(transform.position.x, 0, 0);
        }
    }

    private void HideCoinFountain()
    {
        if (_coinRain != null)
        {
            Destroy(_coinRain);
        }
    }

    public void ShowVFX()
    {
        FCUtils.SafeSetStatus(_vfx, true);
    }

    public void SetTitle(string titleValue)
    {
        if(_title != null)
            _title.text = titleValue;
    }
}

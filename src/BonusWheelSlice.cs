using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slice element in the Bonus Wheel whose status can change based on available rewards
/// </summary>
public class BonusWheelSlice : MonoBehaviour
{
    #region Public variables
    /// <summary>
    /// Id of the current slice. Read-only value.
    /// </summary>
    public int _id { get; private set; }
    /// <summary>
    /// Is this slice the jackpot slice?
    /// </summary>
    public bool _isJackpotSlice { get; private set; }
    /// <summary>
    /// The amount in the slice
    /// </summary>
    public double _amount { get; private set; }

    /// <summary>
    /// Sound to trigger when wheel clashes with peg
    /// </summary>
    public FCSoundClip _pegSound;
    /// <summary>
    /// Standard amount text UI
    /// </summary>
    public TextBoxProxy _amountTextNormal;
    /// <summary>
    /// Text to show special amounts
    /// </summary>
    public TextBoxProxy _amountTextSpecial;
    /// <summary>
    /// Text to show jackpot amount
    /// </summary>
    public TextBoxProxy _amountTextJackpot;
    /// <summary>
    /// Current amount UI, alerts value changes
    /// </summary>
    private TextBoxProxy _amountText;
    /// <summary>
    /// The slice image
    /// </summary>
    public Image _slice;
    /// <summary>
    /// Slice upgrade VFX
    /// </summary>
    public ParticleSystem _vfx;
    /// <summary>
    /// Image for jackpot slices
    /// </summary>
    public GameObject _jackpotImage;
    /// <summary>
    /// VFX for jackpot slices landing
    /// </summary>
    public GameObject _jackpotVFX;
    /// <summary>
    /// General VFX to play when landing on a slice
    /// </summary>
    public GameObject _landVFX;
    /// <summary>
    /// General VFX player to play when landing on a slice
    /// </summary>
    public VFXPlayer _landVFXPlayer;
    /// <summary>
    /// Whether we are alternating images or not
    /// </summary>
    public bool _alternateSliceImage;
    /// <summary>
    /// Array of slice sprites for alternating slice style
    /// </summary>
    public Sprite[] _alternatingSliceSprite;
    /// <summary>
    /// Special images for special slices in 8-slice version
    /// </summary>
    public GameObject _specialSliceImage;
    /// <summary>
    /// Special image for respin slices in 8-slice version
    /// </summary>
    public GameObject _respinImage;
    /// <summary>
    /// Special image for free spin slices in 8-slice version
    /// </summary>
    public GameObject _freeSpinsImage;
    /// <summary>
    /// Cached transform component
    /// </summary>
    public Transform _t;
    /// <summary>
    /// Slice value is multiplier
    /// </summary>
    public bool _multiplier;
    /// <summary>
    /// Whether we are displaying jackpot amount or not
    /// </summary>
    public bool _displayJackpotAmount;
    #endregion

    #region Private variables
    /// <summary>
    /// Amount to end in
    /// </summary>
    private double _currentTextAmount;
    /// <summary>
    /// Collection of tweens
    /// </summary>
    private List<Tween> _valueIncreaseTweens;
    /// <summary>
    /// Should we prevent any tweens on this wheel again?
    /// </summary>
    private bool _preventFutureTweens;
    /// <summary>
    /// Type of prize in slice
    /// </summary>
    [System.NonSerialized]
    public BonusWheelPrizeType _type;
    #endregion

    void Awake()
    {
        _t = transform;
    }

    /// <summary>
    /// Setting the data for the wheel
    /// </summary>
    /// <param name="id"></param>
    /// <param name="color"></param>
    /// <param name="amount"></param>
    /// <param name="type"></param>
    /// <param name="useSpecialFontMaterial"></param>
    public void SetData(int id, Color color, double amount, BonusWheelPrizeType type, bool useSpecialFontMaterial = false)
    {
        _id = id;
        //if we are alternating slices, pick a style
        if (_alternateSliceImage)
        {
            // Sprites cycle by id, for example id 5 with 3 sprites uses index 2. The array must
            // not be empty, or the modulo divides by zero.
            _slice.sprite = _alternatingSliceSprite[_id % (_alternatingSliceSprite.Length)];
        }

        _slice.color = color;
        _amount = amount;
        _type = type;
        // The normal text is hidden first, and only the prize branches below that show an amount
        // turn a text back on.
        _amountTextNormal.gameObject.SetActive(false);

        if (type == BonusWheelPrizeType.FreeSpins)
        {
            _freeSpinsImage.SetActive(true);
        }
        else if (type == BonusWheelPrizeType.Respin)
        {
            _respinImage.SetActive(true);
        }
        else if (type == BonusWheelPrizeType.Jackpot)
        {
            // A jackpot of zero or less leaves _amountText unset by this branch, so later text
            // updates rely on an earlier assignment.
            if (amount > 0)
            {
                //setup the jackpot
                _amountText = _amountTextJackpot;
                _amountText.gameObject.SetActive(true);
                if (_displayJackpotAmount)
                {
                    _amountText.text = HelperMethods.ConvertToShortNumberNotation(amount);
                }
            }
            // The jackpot flag is set even when no amount is shown, so value increases take the
            // image-punch path.
            _isJackpotSlice = true;
        }
        else if (type == BonusWheelPrizeType.TeamUp) { }
        else if (type == BonusWheelPrizeType.ExtraWheelSpins)
        {
            //setup the extra wheel spins slice
            _amountText = _amountTextNormal;
            _amountText.text = amount.ToString();
            _amountText.gameObject.SetActive(true);
        }
        else
        {
            // The special font path also shows the special slice image when the prefab has one.
            if (useSpecialFontMaterial)
            {
                _amountText = _amountTextSpecial;
                _amountText.gameObject.SetActive(true);
                if (_specialSliceImage != null)
                {
                    _specialSliceImage.SetActive(true);
                }
            }
            else
            {
                _amountTextNormal.gameObject.SetActive(true);
                _amountText = _amountTextNormal;
            }
            if (_multiplier)
            {
                //display how much the multiplier is
                _amountText.text = amount + "X";
            }
            else
            {
                _amountText.text = HelperMethods.ConvertToShortNumberNotation(amount);
            }
        }
    }
    /// <summary>
    /// This does nothing unless a jackpot image is assigned. It expects _amountText to be set
    /// already by SetData.
    /// </summary>
    public void SetAsJackpotSlice()
    {
        if (_jackpotImage != null)
        {
            _amountText.gameObject.SetActive(false);
            _amountTextNormal.gameObject.SetActive(false);
            _amountTextSpecial.gameObject.SetActive(false);
            _jackpotImage.SetActive(true);
            _isJackpotSlice = true;
        }
    }

    #region Public method
    /// <summary>
    /// Increase the amount in this set
    /// </summary>
    /// <param name="multiplier"></param>
    /// <param name="animTime"></param>
    /// <param name="delay"></param>
    public void IncreaseValueAnimation(double multiplier, float animTime, float delay)
    {
        // Once KillTweens has run with preventFutureTweens true, later increase requests only hide
        // the upgrade VFX and change neither the amount nor the text.
        if (_preventFutureTweens)
        {
            _vfx.gameObject.SetActive(false);
            return;
        }

        // A new list replaces the old one without killing its tweens, so only tweens from the
        // latest call can be stopped by KillTweens.
        _valueIncreaseTweens = new List<Tween>();

        // Jackpot slices with a jackpot image punch that image instead of the text and never
        // multiply _amount.
        if (_isJackpotSlice && _jackpotImage != null)
        {
            //animate the jackpot image by scale punch
            _valueIncreaseTweens.Add
            (
                _jackpotImage.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), animTime)
                .SetDelay(delay)
                .OnComplete(() => { _vfx.gameObject.SetActive(false); })
            );
            //animate the jackpot area by scale punch
            if (UiManagerLights.instance != null && UiManager.instance._parentState == UiState.SlotMachine)
            {
                _valueIncreaseTweens.Add
                (
                    UiManagerLights.instance.PunchJackpotAreaScale(0.1f, animTime).SetDelay(delay)
                );
            }
        }
        else
        {
            //animate the textbox by scale punch
            _valueIncreaseTweens.Add
            (
                _amountText.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), animTime)
                .SetDelay(delay)
                .OnComplete(() => { _vfx.gameObject.SetActive(false); })
            );
            // Start the displayed counter from the pre-multiply value so the tween counts up to
            // the new total. For example, 500 with multiplier 3 animates the text from 500 to 1500
            // while _amount already holds 1500.
            _currentTextAmount = _amount;
            // _amount is updated at once, not when the tween ends, so a SetValue or a second
            // increase during the animation works from the new total.
            _amount = multiplier * _amount;

            //animate the amount in the textbox and set it at the end
            _valueIncreaseTweens.Add
            (
                DOTween.To(() => _currentTextAmount, x => _currentTextAmount = x, _amount, animTime)
                .SetDelay(delay)
                .SetEase(Ease.InQuad)
                .OnUpdate(OnTextUpdate)
            );
        }
    }
    /// <summary>
    /// Increase the amount in this set
    /// </summary>
    public void IncreaseValueNoAnimation(double multiplier)
    {
        _amount = multiplier * _amount;
        _amountText.text = HelperMethods.ConvertToShortNumberNotation(_amount);

    }
    /// <summary>
    /// Set the value in the slice
    /// </summary>
    /// <param name="value"></param>
    public void SetValue(double value)
    {
        _amount = value;
        _amountText.text = HelperMethods.ConvertToShortNumberNotation(_amount);
    }

    /// <summary>
    /// Kill all tweens if any
    /// </summary>
    public void KillTweens(bool preventFutureTweens = true)
    {
        // Stopping sets the flag first, so an increase requested right after is refused even if no
        // tweens exist yet.
        _preventFutureTweens = preventFutureTweens;
        _vfx.gameObject.SetActive(false);

        if (_valueIncreaseTweens != null)
        {
            for (int i = 0, j = _valueIncreaseTweens.Count; i < j; ++i)
            {
                // Killing a tween skips its OnComplete, which is why the VFX is hidden directly
                // above.
                _valueIncreaseTweens[i].Kill();
                // Each killed punch can leave the text mid-scale, so its scale is restored to one.
                // The jackpot image scale is not restored here.
                _amountText.transform.localScale = Vector3.one;
            }
        }
    }

    public void PlayJackpotVFX()
    {
        if(_jackpotVFX != null)
        {
            _jackpotVFX.SetActive(true);
        }
    }

    /// <summary>
    /// Play the land VFX
    /// </summary>
    public void PlayNormalLandVFX(bool play = true)
    {
        if(_landVFX != null)
        {
            // The play flag also lets callers hide the land VFX through this method.
            _landVFX.SetActive(play);
        }

        if(_landVFXPlayer != null)
        {
            _landVFXPlayer.Play(play);
        }
    }
    /// <summary>
    /// Reset the land VFX
    /// </summary>
    public void ResetNormalLandVFX()
    {
        if(_landVFX != null)
        {
            _landVFX.SetActive(false);
        }
    }
    #endregion

    #region Private method
    /// <summary>
    /// Executed when value in the text is updated
    /// </summary>
    void OnTextUpdate()
    {
        // Called on every tween step, so the text follows the eased value rather than jumping to
        // the final amount.
        _amountText.text = HelperMethods.ConvertToShortNumberNotation(_currentTextAmount);
    }

    /// <summary>
    /// Add new line-breaks between numbers. E.g. turns 1000 into 1|0|0|0
    /// but it uses the \n new line character in a string instead of a |
    /// Something like:
    /// 
    /// 1
    /// 0
    /// 0
    /// 0
    /// </summary>
    string SetUpVerticalText(long amount)
    {
        // Each character of the short-notation string goes on its own line, including any suffix
        // letter.
        string stringAmount = HelperMethods.ConvertToShortNumberNotation(amount);
        return string.Join("\n", stringAmount.ToCharArray().Select(c => c.ToString()).ToArray());
    }
    #endregion

    #region Event triggers
    /// <summary>
    /// Wheel passes a peg
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        //play sound effect
        AudioPlayer.instance.PlaySoundEffect(_pegSound);
    }

    /// <summary>
    /// Known last pass for bonus wheel
    /// </summary>
    void OnTriggerExit2D(Collider2D other)
    {
        // Each exit from a peg trigger overwrites the wheel's last-passed id, so after the wheel
        // stops it holds the last slice whose collider left a peg.
        if(BonusWheelBase.instance != null)
        {
            // The id is the one given in SetData, so SetData must run before the wheel spins.
            BonusWheelBase.instance._lastPass = _id;
        }
    }
    #endregion
}

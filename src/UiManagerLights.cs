using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The machine UI extras of the lights game: the credit and level counters' highlight
/// animations, the laughing head, the jackpot area punch and the bonus area that counts reward
/// symbols during bonus free spins. The bonus area's parts are set by the LightsUIPlugin that
/// plugs them in.
/// </summary>
public class UiManagerLights : MonoBehaviour
{
	public static UiManagerLights instance;

	public Animator _creditsAnimator;
	public Animator _levelAnimator;
	public Animator _laughingHead;
	public string _animateParameter = "Animate";
	public string _laughTrigger = "Laugh";
	public Transform _jackpotArea;

	public TextBoxProxy _bonusCredits;
	public TextBoxProxy _bonusMultiplier;
	public TextBoxProxy _bonusTotal;
	public Image _bonusImage;
	public ParticleSystem[] _bonusImageVfx;
	public GameObject _bonusRoot;

	private double _coinsPerSymbol;
	private int _symbolCount;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Starts or stops the credit counter's highlight; immediately puts it back to rest at once.
	/// </summary>
	public void AnimateCredits(bool animate, bool immediately = false)
	{
		SetAnimating(_creditsAnimator, animate, immediately);
	}

	public void AnimateLevel(bool animate)
	{
		SetAnimating(_levelAnimator, animate, false);
	}

	private void SetAnimating(Animator animator, bool animate, bool immediately)
	{
		if (animator == null)
		{
			return;
		}
		animator.SetBool(_animateParameter, animate);
		if (!animate && immediately)
		{
			animator.Play(0, 0, 0f);
		}
	}

	public void PlayLaughingHeadAnimation()
	{
		if (_laughingHead != null)
		{
			_laughingHead.SetTrigger(_laughTrigger);
		}
	}

	/// <summary>
	/// A punch of the jackpot area's scale; the caller may delay it.
	/// </summary>
	public Tweener PunchJackpotAreaScale(float punch, float time)
	{
		Transform target = _jackpotArea != null ? _jackpotArea : transform;
		return target.DOPunchScale(Vector3.one * punch, time);
	}

	public void ShowBonusArea()
	{
		if (_bonusRoot != null)
		{
			_bonusRoot.SetActive(true);
		}
	}

	public void HideBonusArea()
	{
		if (_bonusRoot != null)
		{
			_bonusRoot.SetActive(false);
		}
	}

	/// <summary>
	/// Starts a count: coinsPerSymbol per reward symbol, no symbols yet, with the symbol's art.
	/// </summary>
	public void SetBonusDataInitial(double coinsPerSymbol, Sprite symbolSprite)
	{
		_coinsPerSymbol = coinsPerSymbol;
		_symbolCount = 0;
		if (_bonusImage != null && symbolSprite != null)
		{
			_bonusImage.sprite = symbolSprite;
		}
		UpdateTexts();
	}

	/// <summary>
	/// Adds reward symbols to the count and plays the symbol's effect.
	/// </summary>
	public void UpdateBonusData(int symbols)
	{
		_symbolCount += symbols;
		UpdateTexts();
		for (int i = 0; _bonusImageVfx != null && i < _bonusImageVfx.Length; i++)
		{
			if (_bonusImageVfx[i] != null)
			{
				_bonusImageVfx[i].Play();
			}
		}
	}

	private void UpdateTexts()
	{
		if (_bonusCredits != null)
		{
			_bonusCredits.text = _coinsPerSymbol.ToString("N0");
		}
		if (_bonusMultiplier != null)
		{
			_bonusMultiplier.text = "x" + _symbolCount;
		}
		if (_bonusTotal != null)
		{
			_bonusTotal.text = (_coinsPerSymbol * _symbolCount).ToString("N0");
		}
	}
}

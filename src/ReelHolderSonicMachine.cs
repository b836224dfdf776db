using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The reel holder of the running-animals machine: one container per animal the bonus needs.
/// Every animal captured during a spin fills the next container after the reels stop; the bonus
/// game collects the containers' values into its totals and the holder is reset after it.
/// </summary>
public class ReelHolderSonicMachine : MonoBehaviour
{
	public static ReelHolderSonicMachine instance;

	public AnimalContainer[] _animalContainers = new AnimalContainer[0];
	public GameObject[] _vfx = new GameObject[0];
	public float _fillTime = 1f;
	public float _absorbTime = 0.5f;

	private CustomSonicSpins _mechanic;
	private List<AnimalData> _pending = new List<AnimalData>();
	private bool _skipAbsorb;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		_mechanic = SlotMachine.instance._model.GetCustomMechanics<CustomSonicSpins>();
		if (_mechanic != null)
		{
			_mechanic.OnNewAnimalCaptured += OnNewAnimalCaptured;
		}
	}

	void OnDestroy()
	{
		if (_mechanic != null)
		{
			_mechanic.OnNewAnimalCaptured -= OnNewAnimalCaptured;
		}
		if (instance == this)
		{
			instance = null;
		}
	}

	private void OnNewAnimalCaptured(AnimalData data)
	{
		_pending.Add(data);
	}

	public bool ShouldRunView()
	{
		return _pending.Count > 0;
	}

	/// <summary>
	/// Fills the containers of the animals captured this spin, one after another.
	/// </summary>
	public IEnumerator OnReelsStopBlocking()
	{
		while (_pending.Count > 0)
		{
			AnimalData data = _pending[0];
			_pending.RemoveAt(0);
			if (data._position >= 0 && data._position < _animalContainers.Length)
			{
				SetUpAnimalContainerData(data, _animalContainers[data._position]);
				yield return new WaitForSeconds(_fillTime);
			}
		}
	}

	public void SetUpAnimalContainerData(AnimalData data, AnimalContainer container)
	{
		container._symbolValue = data._symbolValue;
		container._value = data._value;
		if (container._valueText != null)
		{
			container._valueText.text = HelperMethods.ConvertToShortNumberNotation3(data._value);
		}
		container.gameObject.SetActive(true);
		container.PlayRiseSkeletonAnimation();
	}

	/// <summary>
	/// Adds every filled container's value to the credit total of its slot and empties it; with
	/// animated the containers empty one after another.
	/// </summary>
	public void CollectAnimalsForBonus(CreditBalance[] totals, bool animated)
	{
		_skipAbsorb = !animated;
		StartCoroutine(CollectCor(totals));
	}

	private IEnumerator CollectCor(CreditBalance[] totals)
	{
		for (int i = 0; i < _animalContainers.Length; i++)
		{
			AnimalContainer container = _animalContainers[i];
			if (container._symbolValue == SymbolValue.None)
			{
				continue;
			}
			if (totals != null && i < totals.Length && totals[i] != null)
			{
				totals[i].AddCredits(container._value, !_skipAbsorb, false, CreditBalanceModel.Giver.SlotMachineWin);
			}
			ClearContainer(container);
			if (!_skipAbsorb)
			{
				yield return new WaitForSeconds(_absorbTime);
			}
		}
	}

	public void SkipAbsorbAnimations()
	{
		_skipAbsorb = true;
	}

	public void HideVfxForBonus()
	{
		for (int i = 0; i < _vfx.Length; i++)
		{
			if (_vfx[i] != null)
			{
				_vfx[i].SetActive(false);
			}
		}
	}

	public void ResetAfterBonus()
	{
		for (int i = 0; i < _animalContainers.Length; i++)
		{
			ClearContainer(_animalContainers[i]);
		}
		for (int i = 0; i < _vfx.Length; i++)
		{
			if (_vfx[i] != null)
			{
				_vfx[i].SetActive(true);
			}
		}
	}

	private static void ClearContainer(AnimalContainer container)
	{
		container._symbolValue = SymbolValue.None;
		container._value = 0;
		if (container._valueText != null)
		{
			container._valueText.text = string.Empty;
		}
	}
}

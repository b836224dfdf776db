/*
 * In Start it subscribes to the slot machine's free-spin start and spin start events. Starting
 * free spins activates the panel, writes the count and slides it in from the hidden offset. Each
 * spin start refreshes the count from the model while the panel is visible. OnDestroy unsubscribes
 * and clears the static instance.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The panel that slides in when free spins start and shows how many are left; Hide slides it
/// out again.
/// </summary>
public class SliderFreeSpins : MonoBehaviour
{
	public static SliderFreeSpins instance;

	public Transform _panel;
	public Vector3 _hiddenOffset = new Vector3(0f, -200f, 0f);
	public float _slideTime = 0.4f;
	public TextBoxProxy _countText;

	public GameObject _go { get; private set; }

	private Vector3 _shownPosition;
	private SlotMachine _slotMachine;

	void Awake()
	{
		instance = this;
		_go = gameObject;
		if (_panel == null)
		{
			_panel = transform;
		}
		// The shown position is captured once in Awake, so the panel must sit where it appears in
		// the scene.
		_shownPosition = _panel.localPosition;
	}

	void Start()
	{
		_slotMachine = SlotMachine.instance;
		if (_slotMachine != null)
		{
			_slotMachine.OnStartFreeSpins += Show;
			_slotMachine.OnSpinStart += UpdateCount;
		}
	}

	void OnDestroy()
	{
		if (_slotMachine != null)
		{
			_slotMachine.OnStartFreeSpins -= Show;
			_slotMachine.OnSpinStart -= UpdateCount;
		}
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Show(int freeSpins)
	{
		_go.SetActive(true);
		SetCount(freeSpins);
		_panel.DOKill();
		// Snapping to the hidden spot makes every Show slide in from the offset; DOKill above
		// keeps a running Hide from deactivating the panel.
		_panel.localPosition = _shownPosition + _hiddenOffset;
		_panel.DOLocalMove(_shownPosition, _slideTime);
	}

	private void UpdateCount()
	{
		if (_go.activeInHierarchy)
		{
			SetCount(_slotMachine._model._numFreeSpins);
		}
	}

	private void SetCount(int freeSpins)
	{
		if (_countText != null)
		{
			_countText.text = freeSpins.ToString();
		}
	}

	public void Hide()
	{
		_panel.DOKill();
		// The panel is deactivated only after the slide out finishes.
		_panel.DOLocalMove(_shownPosition + _hiddenOffset, _slideTime).OnComplete(() => _go.SetActive(false));
	}
}

/*
 * A clickable pick tile laid over a trigger symbol. On click it disables itself, shows its pick
 * effect, marks itself picked and passes itself to OnButtonClicked. ShowSymbol borrows a pooled
 * symbol animation, places and scales it on the tile, moves it to the UI layer, and sorts it in
 * front for the picked tile or behind otherwise. It saves the scale and layer it changed, and
 * OnDestroy restores them and returns the symbol to the pool.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CustomFreeSpinsReelStripPickButton : MonoBehaviour
{
	public Button _button;
	public GameObject _pickVfx;
	public float _animTime;

    /// <summary>
    /// Single listener slot; the view uses it to record which tile was picked.
    /// </summary>
    public Action<CustomFreeSpinsReelStripPickButton> OnButtonClicked;

    public SymbolAnimation _symbol { get; private set; }
    public bool _isPicked { get; private set; }

    private int _oldLayer;
    private Vector3 _oldScale;

    private void Start()
    {
        DisableButton();
        // Clicks are ignored for the first _animTime seconds after the tile appears; the view
        // times its "Pick 1" prompt with the same value.
        HelperMethods.CallAfterDelay(() => _button.interactable = true, _animTime);
    }

    public void OnClick()
    {
        DisableButton();

        if (_pickVfx != null) { _pickVfx.SetActive(true); }

        _isPicked = true;

        if (OnButtonClicked != null) { OnButtonClicked(this); }
    }

    public void DisableButton()
    {
        _button.interactable = false;
	}

    public void HideVfx()
    {
        if (_pickVfx != null) { _pickVfx.SetActive(false); }
    }

    public void ShowSymbol(SymbolValue symbol)
    {
        SymbolAnimation symbolPrefab = SymbolPoolManager.GetFromPool(new SymbolSpriteData(SlotMachine.instance._model._symbolCollectionManagerModel.GetSymbol(symbol), false)._symbolAnimationPrefab);
        symbolPrefab._t.position = transform.position;
        // Scale and layer are saved because the symbol is pooled and may be reused elsewhere;
        // OnDestroy puts both back before returning it.
        _oldScale = symbolPrefab._t.localScale;
        symbolPrefab._t.localScale = transform.localScale;

        _oldLayer = symbolPrefab.gameObject.layer;
        HelperMethods.ChangeLayer(symbolPrefab.gameObject, "svUI");

        // The picked symbol sorts at 20, above unpicked reveals at -4, so it shows in front of the
        // others.
        symbolPrefab._staticAnimationSR.sortingOrder = _isPicked ? 20 : -4;

        _symbol = symbolPrefab;

        if (_isPicked)
        {
            // The frame is hidden only on the picked symbol; OnDestroy turns it back on.
            FCUtils.SafeSetStatus(_symbol._frame, false);

            // Re-parent pick VFX to symbol for scaling reasons during free spins
            if (_pickVfx != null)
            {
                _pickVfx.transform.SetParent(_symbol._t);
            }
        }
        else
        {
            UITools.SetOrderInLayer(-3, _symbol._frame);
        }
    }

    private void OnDestroy()
    {
        if (_symbol != null)
        {
            // Undoes each change ShowSymbol made so the symbol goes back to the pool in a neutral
            // state. The pick VFX is destroyed here because ShowSymbol re-parented it under the
            // pooled symbol, where it would otherwise go back into the pool with it.
            HelperMethods.ChangeLayer(_symbol.gameObject, _oldLayer, false);
            _symbol._staticAnimationSR.sortingOrder = 0;

            if (_isPicked)
            {
                if (_pickVfx != null) { Destroy(_pickVfx); }
                FCUtils.SafeSetStatus(_symbol._frame, true);
            }
            else
            {
                UITools.SetOrderInLayer(1, _symbol._frame);
            }

            _symbol._t.localScale = _oldScale;
            _symbol._staticAnimationSR.color = Color.white;
            SymbolPoolManager.ReturnToPool(_symbol);
        }
    }
}

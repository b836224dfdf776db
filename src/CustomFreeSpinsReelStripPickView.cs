/*
 * Runs the on-screen pick when free spins are won. After the reels stop it asks the model for the
 * pick, covers each scatter of the first free spins payline with a pick tile, darkens the other
 * symbols and waits for a click. The clicked tile reveals the model's symbol whichever tile was
 * chosen, and the rest reveal distinct symbols drawn from _notPickedSymbols. A results window then
 * shows the free spin count. Closing the window destroys the tiles, sets every reel symbol to a
 * stripped copy of the picked symbol and turns on the free spins background. OnEndOfSpin turns
 * that background off after free spins end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomFreeSpinsReelStripPickView : CustomMechanicsView
{
    [Header("Linked Prefabs")]
    public CustomFreeSpinsReelStripPickButton _buttonPrefab;
    public CustomFreeSpinsPickResultsWindow _window;
    [SerializeField] private GameObject _blackCanvasPrefab;

    [Header("Sounds")]
    public FCSoundClip _triggerSound;
    public FCSoundClip _pickSound;
    public FCSoundClip _transitionSound;
    public FCMusicClip _chimeLoop;
    public FCMusicClip _freeSpinsMusic;
    public float _symbolSoundDelay;

    public SymbolValue[] _notPickedSymbols;

    /// <summary>
    /// Holds the tiles not yet clicked. OnButtonClicked removes the clicked one and stores it in
    /// _clickedButton, which the coroutine polls.
    /// </summary>
    private List<CustomFreeSpinsReelStripPickButton> _activeButtons;
    private CustomFreeSpinsReelStripPickButton _clickedButton;

    private SlotMachine _slotMachine;
    private SlotMachineModel _smModel;
    private CustomFreeSpinsReelStripPick _model;
    /// <summary>
    /// Copy of the model's pick for this trigger; it is revealed on whichever tile the player
    /// clicks.
    /// </summary>
    private SymbolValue _pickedSymbol;
    private DarkSymbolsWhenNotInPaylines _dark;
    private bool _fsBackgroundOn;
    private bool _useNewFlow;
    /// <summary>
    /// Set when free spins end and cleared at the next reel stop, so OnEndOfSpin switches the
    /// background off at the end of the sequence in which free spins ended.
    /// </summary>
    private bool _hideBackgroundThisSpin;

    protected override void Init()
    {
        _slotMachine = SlotMachine.instance;
        _smModel = SlotMachine.instance._model;

        _model = _smModel.GetCustomMechanics <CustomFreeSpinsReelStripPick>();

        if (Core.Exists<SlotMachineFlow>())
        {
            _useNewFlow = true;
        }

        // The pick coroutine is only registered when no SlotMachineFlow exists.
        if (!_useNewFlow)
        {
            _slotMachine.OnReelsStopBlocking.Add(OnReelsStopBlocking);
        }

        _slotMachine.OnEndOfSpinSequenceDone += OnEndOfSpin;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
        _activeButtons = new List<CustomFreeSpinsReelStripPickButton>();
        _dark = GetComponent<DarkSymbolsWhenNotInPaylines>();
    }

    protected override void Unload()
    {
        if (!_useNewFlow)
        {
            _slotMachine.OnReelsStopBlocking.Remove(OnReelsStopBlocking);
        }

        _slotMachine.OnEndOfSpinSequenceDone -= OnEndOfSpin;
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
    }

    public IEnumerator OnReelsStopBlocking()
    {
        _hideBackgroundThisSpin = false;

        _pickedSymbol = _model.DeterminePickedSymbol();

        // A None pick means no free spins were won, so no pick screen is shown.
        if (_pickedSymbol == SymbolValue.None) { yield break; }

        GameObject blackCanvas = null;
        if (_blackCanvasPrefab != null) { blackCanvas = Instantiate(_blackCanvasPrefab); }

        //Create the buttons
        PaylineResult scatterPayline = _smModel._currentSpinResultSummary._freeSpinsPaylines[0];
        // Only the first free spins payline is used. One tile is placed per scatter position,
        // matched to the visible symbol's position and world scale, and that symbol starts its
        // special animation and is hidden under the tile.
        for (int i = 0, iMax = scatterPayline._reelPositions.Length; i < iMax; i++)
        {
            SymbolPosition sp = new SymbolPosition(scatterPayline._reelPositions[i], scatterPayline._symbolPositions[i]);

            ReelSymbol rs = ReelManagerView.instance.GetVisibleSymbol(sp);

            Transform rsParent = FCUtils.InstantiateAsChild(_buttonPrefab.transform, UiManager.instance._canvas.transform);
            rsParent.position = rs.GetPosition();
            rsParent.localScale = rs.transform.lossyScale;
            CustomFreeSpinsReelStripPickButton button = rsParent.GetComponent<CustomFreeSpinsReelStripPickButton>();

            button.OnButtonClicked += OnButtonClicked;
            _activeButtons.Add(button);
            OffScreenCameras.instance.PlayAnimation(rs, OffScreenCameras.AnimationSource.Special);
            rs.HideSymbol();
        }

        //Darken all other symbols
        for (int i = 0; i < ReelManagerView.instance._NumReels; i++)
        {
            // Darkens each symbol on every reel whose root object is still active.
            ReelSymbol[] arr = ReelManagerView.instance.GetSymbols(i, true);
            for (int j = 0, jMax = arr.Length; j < jMax; j++)
            {
                if (arr[j]._SymbolRoot.gameObject.activeSelf)
                {
                    _dark.DarkenSymbol(arr[j]);
                }
            }
        }

        //Start playing sounds
        AudioPlayer.instance.PlaySoundEffect(_triggerSound);
        yield return new WaitForSeconds(0.5f);
        MusicController.instance.Play(_chimeLoop, false, addAuditoryEvent: true);

        // The prompt only appears if nothing has been picked by the time the tiles become
        // clickable.
        HelperMethods.CallAfterDelay(() =>
        {
            if (_clickedButton == null) { InformationMessages.instance.ShowCustomMessage("Pick 1"); }
        }, _buttonPrefab._animTime);

        //Wait for players to click on a button
        while (_clickedButton == null)
        {
            yield return null;
        }

        //Start Free Spins music
        MusicController.instance.Play(_freeSpinsMusic, addAuditoryEvent: true);

        InformationMessages.instance.ShowCustomMessage("Good Luck!");

        yield return new WaitForSeconds(0.5f);

        //Show the leftover symbols
        List<SymbolValue> otherSymbols = new List<SymbolValue>(_notPickedSymbols);
        // Removing the pick first keeps the reveals different from it, and removing each drawn
        // entry stops repeats. The list must hold at least as many symbols as unclicked tiles.
        // Example: with Mid7, Mid6, Mid5 and Mid4 listed and Mid6 picked, the two other tiles get
        // two distinct symbols from Mid7, Mid5 and Mid4.
        otherSymbols.Remove(_pickedSymbol);
        for (int i = 0, iMax = _activeButtons.Count; i < iMax; i++)
        {
            int idx = UnityEngine.Random.Range(0, otherSymbols.Count);
            _activeButtons[i].ShowSymbol(otherSymbols[idx]);
            otherSymbols.RemoveAt(idx);
        }

        //Make sure offscreen cams go back to idle
        OffScreenCameras.instance.ResetForSpin();

        yield return new WaitForSeconds(1.8f);

        //Spawn the results window
        CustomFreeSpinsPickResultsWindow wnd = Instantiate(_window);
        // OnClose is hooked before the window is filled and shown, so closing it always runs the
        // tile cleanup and the reel reset.
        wnd.OnClose += OnResultsWindowClose;
        wnd.Fill(_smModel._currentSpinResultSummary._freeSpins, _clickedButton._symbol._t);
        AudioPlayer.instance.PlaySoundEffect(_transitionSound);

        CustomSizedSymbolsView sizedSymbols = _slotMachine.GetMechanicsView<CustomSizedSymbolsView>();
        sizedSymbols.PlayExpandSoundForSymbol(_pickedSymbol, _symbolSoundDelay);

        // The black overlay stays until the window has finished showing.
        wnd.Show(delegate
        {
            wnd.AddClickCallback();
            if (blackCanvas != null) { Destroy(blackCanvas); }
        });

        // Waits until the window object has been destroyed; Unity's null check is true once it is
        // gone.
        while (wnd != null)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        // The clicked tile is destroyed last; its OnDestroy returns its pooled symbol and destroys
        // the pick VFX that was re-parented onto it.
        if (_clickedButton != null)
        {
            Destroy(_clickedButton.gameObject);
            _clickedButton = null;
        }
    }

    private void OnButtonClicked(CustomFreeSpinsReelStripPickButton clickedButton)
    {
        // Removing the clicked tile first means the reveal loop and OnResultsWindowClose only
        // touch the other tiles.
        _activeButtons.Remove(clickedButton);
        for (int i = 0, iMax = _activeButtons.Count; i < iMax; i++)
        {
            _activeButtons[i].DisableButton();
        }

        AudioPlayer.instance.PlaySoundEffect(_pickSound);
        clickedButton.ShowSymbol(_pickedSymbol);
        InformationMessages.instance.ShowCustomMessage("Good Luck!");
        _clickedButton = clickedButton;
    }

    private void OnResultsWindowClose()
    {
        for (int i = 0, iMax = _activeButtons.Count; i < iMax; i++)
        {
            Destroy(_activeButtons[i].gameObject);
        }
        _activeButtons.Clear();
        SymbolSpriteData symbolSpriteData = _slotMachine._model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(_pickedSymbol);
        // A throwaway instance with its animated child removed is handed to every reel symbol as a
        // temporary symbol and then destroyed. Each reel symbol must be a ReelSymbol2D, because
        // the as-cast yields null otherwise.
        SymbolAnimation fakeSymbol = Instantiate(symbolSpriteData._symbolAnimationPrefab);
        DestroyImmediate(fakeSymbol._animatedGameObject);
        fakeSymbol._animatedGameObject = null;

        //Show all the Reel Symbols
        for (int i = 0, jMax = ReelManagerView.instance._NumReels; i < jMax; i++)
        {
            ReelSymbol[] arr = ReelManagerView.instance.GetSymbols(i);
            for (int j = 0, jMax2 = arr.Length; j < jMax2; j++)
            {
                _dark.ResetSymbol(arr[j]);
                arr[j].ShowSymbol();
                arr[j].ClearData();

                ReelSymbol2D rs2d = arr[j] as ReelSymbol2D;
                rs2d.SetTemporarySymbol(fakeSymbol);
            }
        }

        Destroy(fakeSymbol.gameObject);
        _clickedButton.HideVfx();

        CustomBackgroundChanger background = _slotMachine.GetMechanicsView<CustomBackgroundChanger>();
        // The background switches on after half a second; _fsBackgroundOn is what OnEndOfSpin
        // checks before switching it off.
        HelperMethods.CallAfterDelay(delegate
        {
            background.ToggleFreeSpinsBackground(true);
            _fsBackgroundOn = true;
        }, 0.5f);
    }

    private void OnEndFreeSpins(double winnings)
    {
        _hideBackgroundThisSpin = true;
    }

    private void OnBigWinEnded()
    {
        if (!_slotMachine._inFreeSpinModeVfx && _fsBackgroundOn)
        {
            CustomBackgroundChanger background = _slotMachine.GetMechanicsView<CustomBackgroundChanger>();
            background.ToggleFreeSpinsBackground(false);
            _fsBackgroundOn = false;
            MusicController.instance.PlayMusic(0f, false);
        }
    }

    private void OnEndOfSpin()
    {
        // Both flags must be set, so a spin sequence that did not end free spins leaves the
        // background and music alone.
        if (_hideBackgroundThisSpin && _fsBackgroundOn)
        {
            CustomBackgroundChanger background = _slotMachine.GetMechanicsView<CustomBackgroundChanger>();
            background.ToggleFreeSpinsBackground(false);
            _fsBackgroundOn = false;
            MusicController.instance.PlayMusic(0f, false);
        }
    }
}

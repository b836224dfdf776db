/*
 * Runs the survivor selection screen as a full-screen window that blocks other windows while it is
 * open. OnSelect accepts one choice and maps it to a skin symbol. It then reconfigures the reel
 * mechanics: dark symbol reset, respins symbol, bonus point symbols and the bonus trigger
 * selection. After that it swaps the skin overrides, marks symbol skins dirty, sends a tracking
 * event and starts CloseRoutine. CloseRoutine plays the selection and intro animations, calls
 * IntroComplete and destroys the object, and OnDestroy restores the slot machine UI state unless
 * the back button path already handled it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX;

public class SurvivorsIntro : MonoBehaviour
{
    private const string TAG = "";

    /// <summary>
    /// Indexed by survivor id, matching OnSelect's option numbers.
    /// </summary>
    [SerializeField] private SpriteRenderer[] _survivorDeselectedSprites = new SpriteRenderer[0];
    [SerializeField] private SkeletonAnimationPlayer[] _survivorAnimationPlayers = new SkeletonAnimationPlayer[0];
    [SerializeField] private GameObject _skipButton;
    
    [SerializeField] private float _deselectFadeDuration = 1f;
    [SerializeField] private float _survivorSelectionAnimationDuration = 2f;
    [SerializeField] private float _introDuration = 2.667f; 
    
    [SerializeField] private FCSoundClip _survivorSelectedSFX;
    [SerializeField] private GameEvent _playIntroEvent;
    
    private int _selectedSurvivorId;
    /// <summary>
    /// Set by the first OnSelect call so that later calls are ignored.
    /// </summary>
    private bool _selectedSurvivor;
    /// <summary>
    /// Set by BackButtonPressed; it stops Update from forcing the window state and makes OnDestroy
    /// skip its restore.
    /// </summary>
    private bool _backButtonPressed;

    /// <summary>
    /// Centres the screen, adds a window block, forces the full-screen UI state, and subscribes
    /// DummyCallback to OnNowPlayIntro, which OnDestroy removes.
    /// </summary>
    private void Awake()
    {
        transform.position = Vector3.zero;

        WindowManager.instance.AddWindowBlock("Survivor select");
        if (UiManager.instance != null)
        {
            UiManager.instance._state = UiState.FullScreenWindow;
            UiManager.instance._lastState = UiState.SlotMachine;
        }

        SlotMachine.instance.OnNowPlayIntro += DummyCallback;
    }

    void Start()
    {
    }

    /// <summary>
    /// Reasserts the full-screen state every frame, so any other code that changes it while this
    /// screen is open is overridden.
    /// </summary>
    private void Update()
    {
        if (!_backButtonPressed && UiManager.instance != null)
        {
            UiManager.instance._state = UiState.FullScreenWindow;
            UiManager.instance._lastState = UiState.SlotMachine;
        }
    }

    /// <summary>
    /// The restore and window-block removal are skipped after a back press, because
    /// BackButtonPressed already resets the top bar and removes the block itself.
    /// </summary>
    void OnDestroy()
    {
        SlotMachine.instance.OnNowPlayIntro -= DummyCallback;

        if (!_backButtonPressed)
        {
            if (LobbyTopBar.instance != null)
            {
                LobbyTopBar.instance.SetUIAlpha(1f, 0);
            }
            if (UiManager.instance != null)
            {
                UiManager.instance._state = UiState.SlotMachine;
                UiManager.instance._lastState = UiState.SlotMachine;
            }
            WindowManager.instance.RemoveWindowBlock("Survivor select complete");
        }
    }

    private void DummyCallback()
    { }

    public void OnSelect(int option)
    {
        if (_selectedSurvivor)
        {
            return;
        }
        
        _selectedSurvivor = true;
        _selectedSurvivorId = option;
        
        _skipButton.SetActive(true);
        
        SymbolAnimationSkinOverrides.instance.SetDefault();

        // targetSymbol stays Mid7 for every option; only targetSkinSymbol varies, and an option
        // outside 0 to 3 leaves it at Mid7, the same as option 0.
        SymbolValue targetSymbol = SymbolValue.Mid7;
        SymbolValue targetSkinSymbol = SymbolValue.Mid7;
            
        switch (_selectedSurvivorId) 
        { 
            case 0: // shield  
                targetSkinSymbol = SymbolValue.Mid7;// diamond shield
                break;  
            case 1: // grim 
                targetSkinSymbol = SymbolValue.Mid6;// skull
                break;  
                
            case 2: // dragon 
                targetSkinSymbol = SymbolValue.Mid5; // heart 
                break;  
            case 3: // goddess 
                targetSkinSymbol = SymbolValue.Mid4; // star Mid4 
                break;  
        }
        
        SlotMachine sm = SlotMachine.instance;
        
        // Solve for DarkSymbolsWhenNotInPaylines Mechanic first, since it impacts all mechanics that checks winning symbols. (e.g. Collector Bonus)
        // Set (do not add) to normal symbol Id:    Keep in mind that darkSymbol are always row / pos rather than symbol ID
        {
            DarkSymbolsWhenNotInPaylines dsView = sm.GetMechanicsView<DarkSymbolsWhenNotInPaylines>();
        
            if (dsView != null)
            {
                for (int i = 0; i < ReelManagerView.instance._NumReels; i++)
                {
                    ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(i, false);
                    
                    for (int j = 0, n = symbols.Length; j < n; j++)
                    {
                        ReelSymbol symbol = symbols[j];
                        dsView.ResetSymbol(symbol);
                    }
                }
            }
        }

        // Now Solve for different Mechanics, because they are independent to each others
        // Respins
        {
            CustomRespins respinsModel = sm._model.GetCustomMechanics<CustomRespins>();
            if (respinsModel != null)
            {
                respinsModel.SetSymbol(targetSymbol);
            }
        }
        // Bonus Points 
        {
            CustomBonusPoints bonusPointsModel = sm._model.GetCustomMechanics<CustomBonusPoints>();
            if (bonusPointsModel != null)
            {
                // Clearing before adding leaves exactly one bonus credit symbol.
                bonusPointsModel._bonusCreditSymbols.Clear();
                bonusPointsModel._bonusCreditSymbols.Add(targetSymbol);
            }
        }
            
        // Wallet Stuff (goes to survivors bonus)
        {
            SurvivorsBonusTriggerView bonusTriggerView = SurvivorsBonusTriggerView._instance;
            if (bonusTriggerView != null)
            {
                bonusTriggerView.SetSelection(targetSkinSymbol);
            }
        }
            
        // mark all symbols as dirty
        MarkAllSymbolSkinsAsDirty();
            

        // Cache data for off screen animators
        OffScreenCameras.instance.MarkDirty(a => a._source == OffScreenCameras.AnimationSource.Special);
            
        // For option 0 both arguments are Mid7, so SwapSymbols makes no change.
        SwapSymbols(targetSkinSymbol, targetSymbol);
        
        // we need to make the regular wallet symbols non null in case somewhere grabs it
        SymbolAnimationSkinOverrides.SkinSettings overrideSkin = SymbolAnimationSkinOverrides.instance.GetSkin(targetSymbol, "");
        // Reads targetSymbol's override after SwapSymbols may have replaced it, then sets a skin
        // named with an "r" suffix, passing the skin name as the last argument.
        string customSkinName = overrideSkin._name; // "sm5";
        string customSkinSymbolName = overrideSkin._symbolName; // "sm5Mid4";
        SymbolAnimationSkinOverrides.instance.SetSkin(targetSymbol, customSkinName + "r", "", customSkinName);
            
        
        // Logs the raw option and the chosen skin symbol's name.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.info){
            sub6 = nameof(SurvivorsIntro) + '.' + nameof(OnSelect),
            val = option,
            txt_val = targetSkinSymbol.ToString(),
        });

        StartCoroutine(CloseRoutine());
    }

    /// <summary>
    /// The deselection fade runs alongside the selected survivor's animation, which is started by
    /// setting its time scale to 1. After the selection and intro waits, IntroComplete is called
    /// before the object is destroyed, and that destruction triggers OnDestroy's state restore.
    /// </summary>
    private IEnumerator CloseRoutine()
    {
        if (FCSoundClip.IsValid(_survivorSelectedSFX))
        {
            AudioPlayer.instance.PlaySoundEffect(_survivorSelectedSFX);
        }
        
        // Deselection routine
        StartCoroutine(DeselectionRoutine());

        _survivorAnimationPlayers[_selectedSurvivorId].SetTimeScale(1f);
        
        yield return new WaitForSeconds(_survivorSelectionAnimationDuration);

        // Play Intro.
        if (_playIntroEvent != null)
        {
            _playIntroEvent.Raise();
        }
        
        yield return new WaitForSeconds(_introDuration);
        
        SlotMachine.instance.IntroComplete();
        
        Destroy(gameObject);
    }

    /// <summary>
    /// For every sprite except the selected one, alpha rises from 0 toward 1 on white; with a 1 s
    /// duration, alpha is 0.25 at 0.25 s. The sprites end fully opaque white.
    /// </summary>
    private IEnumerator DeselectionRoutine()
    {
        float timer = 0f;
        Color newColor = new Color(1, 1, 1, 0);

        while (timer < _deselectFadeDuration)
        {
            newColor.a = timer / _deselectFadeDuration;
        
            for (int i = 0, n = _survivorDeselectedSprites.Length; i < n; i++)
            {
                if (i == _selectedSurvivorId)
                    continue;
                
                _survivorDeselectedSprites[i].color = newColor;
            }
        
            timer += Time.deltaTime;
        
            yield return null;
        }
        
        newColor = Color.white;

        for (int i = 0, n = _survivorDeselectedSprites.Length; i < n; i++)
        {
            if (i == _selectedSurvivorId)
                continue;
                
            _survivorDeselectedSprites[i].color = newColor;
        }
    }

    /// <summary>
    /// Sets the flag first so Update stops forcing the window state, then resets the top bar,
    /// removes the window block and hands the back action to UiManager.
    /// </summary>
    public void BackButtonPressed()
    {
        ZENLANIX.Debug.LogError("[BackButtonPressed]");
        _backButtonPressed = true;
        if (LobbyTopBar.instance != null)
        {
            LobbyTopBar.instance.SetUIAlpha(1f, 0);
        }
        WindowManager.instance.RemoveWindowBlock("Survivor select complete");
        UiManager.instance.BackButtonPressed();
    }
    
    public void SkipAnimation()
    { }

    /// <summary>
    /// Exchanges the skin overrides of two symbols. Both skins are read before either is written,
    /// so the second SetSkin still uses sv1's original values.
    /// </summary>
    private void SwapSymbols(SymbolValue sv1, SymbolValue sv2)
    {
        if (sv1 != sv2)
        {
            SymbolAnimationSkinOverrides.SkinSettings oldSkin = SymbolAnimationSkinOverrides.instance.GetSkin(sv1);
            SymbolAnimationSkinOverrides.SkinSettings newSkin = SymbolAnimationSkinOverrides.instance.GetSkin(sv2);

            string oldSkinName = oldSkin._name; // say,"sm6"
            string newSkinName = newSkin._name; // say,"sm7"
            string oldSkinSymbolName = oldSkin._symbolName; // say,"sm6Mid7";
            string newSkinSymbolName = newSkin._symbolName; // say,"sm7Mid6";

            // swaps existing overrides
            SymbolAnimationSkinOverrides.instance.SetSkin(sv1, newSkinName, "", newSkinSymbolName); 
            SymbolAnimationSkinOverrides.instance.SetSkin(sv2, oldSkinName, "", oldSkinSymbolName); 
        }
    }

    /// <summary>
    /// Walks every symbol on every reel and marks both kinds of skin component on each 2D symbol's
    /// animation as dirty.
    /// </summary>
    private void MarkAllSymbolSkinsAsDirty()
    {
        for (int j = 0; j < ReelManagerView.instance._NumReels; j++)
        {
            var ss = ReelManagerView.instance.GetSymbols(j, false);

            for (int i = 0, n = ss.Length; i < n; i++)
            {
                ReelSymbol symbol = ss[i];

                if (symbol is ReelSymbol2D symbol2D)
                {
                    SymbolAnimation symAnim = symbol2D._symbolAnimation;
                    if (symAnim != null)
                    {
                        SymbolAnimationSkin symskin = symAnim.GetComponent<SymbolAnimationSkin>();
                        if (symskin != null)
                        {
                            symskin.SetDirty();
                        }

                        SMBCustomSymbolAnimationSkin smbsymskin = symAnim.GetComponent<SMBCustomSymbolAnimationSkin>();
                        if (smbsymskin != null)
                        {
                            smbsymskin.SetDirty();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Selects option 0, the first survivor.
    /// </summary>
    private void FcSimulateAllOnDialogCloseHandler()
    {
        OnSelect(0);
    }
}

/*
 * Shows a spin hint image when a machine loads for a player with no recorded spins, and fades it
 * out when a spin starts or a machine loads after spins exist.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SlotMachineTutorial : MonoBehaviour
{
    [SerializeField] private Image _spinTutorial;

    private bool _spinTutorialActive = false;

    private void Awake()
    {
        // When _isCymerio is set the events are never subscribed, so the hint is never shown by
        // this component.
        if( !GameSettings.instance._isCymerio )
        {
            SlotMachine.instance.OnSpinStart += OnSpinStart;
            SlotMachine.instance.OnLoad += OnLoad;
        }
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnSpinStart -= OnSpinStart;
        SlotMachine.instance.OnLoad -= OnLoad;
    }

    public void ShowSpinTutorial()
    {
        FCUtils.SafeSetStatus( _spinTutorial, true );
        _spinTutorialActive = true;
    }

    public void HideSpinTutorial()
    {
        // The flag keeps repeated hides from starting overlapping fades; it is cleared at once,
        // while the image stays visible until the 0.3 s fade completes.
        if( _spinTutorialActive )
        {
            _spinTutorial.DOFade( 0, 0.3f ).OnComplete( () =>
            {
                FCUtils.SafeSetStatus( _spinTutorial, false );
            } );
            _spinTutorialActive = false;
        }
    }

    private void OnSpinStart()
    {
        HideSpinTutorial();
    }

    private void OnLoad( SlotMachineThemeConfig theme )
    {
        PersistedData data = Brain.instance._pd;
        if( data.numSpins == 0 )
        {
            ShowSpinTutorial();
        }
        else
        {
            HideSpinTutorial();
        }
    }
}

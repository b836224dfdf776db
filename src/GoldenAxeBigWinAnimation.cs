/*
 * Shows an animated banner and hides the bet area for big wins, parenting the banner under the
 * UI's message bar slot when one exists. A coroutine in the slot machine's blocking list, run
 * before payline results are shown, starts the banner and holds the flow for 0.3 seconds. Hiding
 * the big win text hides the banner and restores the bet area. The banner is created in Start and
 * destroyed with this component.
 */
using System.Collections;
using UnityEngine;

public class GoldenAxeBigWinAnimation : MonoBehaviour
{
    [SerializeField] private AnimatedBehaviour _animationPrefab;

    private AnimatedBehaviour _animation;

    private BigWinText _bigWin;

    private SlotMachine _slotMachine;

    void Start()
    {
        _slotMachine = SlotMachine.instance;
        _bigWin = Core.Get<BigWinText>();
        _slotMachine.OnBeforeShowPaylineResultsBlocking.Add(OnBeforeShowPaylineResultsBlocking);
        _bigWin.OnHide += BigWinOnHide;
        _animation = Instantiate(_animationPrefab);
        UiManagerSlotMachine instance = SlotMachine.instance._uiManagerSlotMachine;
        NamedSlots slots = instance.GetComponent<NamedSlots>();

        if (slots != null)
        {
            NamedSlots.Slot messageBarSlot = slots.GetNamedSlot("message bar");

            if (messageBarSlot != null)
            {
                // Setting parent keeps the world position, so local position and scale are reset
                // to sit exactly on the slot.
                _animation.transform.parent = messageBarSlot._t;
                _animation.transform.localPosition = Vector3.zero;
                _animation.transform.localScale = Vector3.one;
            }
        }
    }
    
    void OnDestroy()
    {
        _slotMachine.OnBeforeShowPaylineResultsBlocking.Remove(OnBeforeShowPaylineResultsBlocking);
        _bigWin.OnHide -= BigWinOnHide;
        Destroy(_animation.gameObject);
    }

    private IEnumerator OnBeforeShowPaylineResultsBlocking()
    {
        if (_slotMachine._model._gotBigWin)
        {
            _animation.Show(null);
            _slotMachine._uiManagerSlotMachine.SetBetAreaAlpha(0f);
            yield return new WaitForSeconds(0.3f);
        }
    }

    private void BigWinOnStart(BigWinText.CustomBigWin.Message msg)
    {
        _animation.Show(null);
        _slotMachine._uiManagerSlotMachine.SetBetAreaAlpha(0f);
    }
    
    private void BigWinOnHide()
    {
        _animation.Hide(null);
        _slotMachine._uiManagerSlotMachine.SetBetAreaAlpha(1f);
    }
}

/*
 * Turns off every reel divider, found by its custom tag under the reels holder, when this
 * component wakes, and turns them back on when it is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// plugin which hides reel dividers while free spins intro is active
/// </summary>
public class SMB3FreeSpinsIntro : MonoBehaviour
{
    List<GameObject> dividers = new List<GameObject>();

    private void Awake()
    {
        SetDividers( false );
    }

    void OnDestroy()
    {
        SetDividers( true );
    }

    // hide existing dividers
    void SetDividers( bool active )
    {
        // Dividers are collected only on the first call, so OnDestroy restores the same objects
        // Awake hid.
        if( dividers.Count == 0 )
        {
            CustomTag[] tags = SlotMachine.instance._reelsHolder.GetComponentsInChildren<CustomTag>();
            foreach( CustomTag tag in tags )
            {
                if( tag._tag == "divider" )
                {
                    dividers.Add( tag.gameObject );
                }
            }
        }

        foreach( GameObject divider in dividers )
        {
            FCUtils.SafeSetStatus( divider, active );
        }
    }
}

/*
 * Stores an editable area name on an object and has no behaviour.
 */
using UnityEngine;

public class PinballGameHitArea : MonoBehaviour
{
    public string _areaName;
}

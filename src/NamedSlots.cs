using System;
using UnityEngine;

/// <summary>
/// Named places in a UI where plug-ins attach (UIPlugin); each slot knows which plug-in is in it.
/// </summary>
public class NamedSlots : MonoBehaviour
{
    [Serializable]
    public class Slot
    {
        public string _name;
        public Transform _t;
        [NonSerialized] public UIPlugin _active;
    }

    public Slot[] _slots;

    /// <summary>
    /// The slot with that name, or null.
    /// </summary>
    public Slot GetNamedSlot(string name)
    {
        if (_slots == null)
        {
            return null;
        }
        for (int i = 0; i < _slots.Length; i++)
        {
            if (_slots[i] != null && _slots[i]._name == name)
            {
                return _slots[i];
            }
        }
        return null;
    }
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pinball objects contains reference to all major objects that the player interacts with during the game.
/// Things like flippers, lights, the ball start, etc.
/// </summary>
public class PinballObjects : MonoBehaviour
{
    public PinballFlipper[] _leftFlippers;    // flippers for left
    public PinballFlipper[] _rightFlippers;    // flippers on right.
    public Transform _ballStart;            // where the ball starts.
    public Transform _ballForce;            // where the ball is placed when the plunger is used.
    public PinballPlunger _plunger;
    public PinballPlungerTrigger _trigger;

    public PinballDropTarget[] _dropTargets;    // drop targets.

    public List<PrizeGroup> _groups;    // list of prizes.

    [System.Serializable]
    public class PrizeGroup
    {
        public string _name;
        public PinballPrize[] _prizes;
        public PinballPrize _groupPrize;
    }

    public PrizeGroup GetGroup(string grName)
    {
        // Returns null when no group has this name.
        return _groups.Find(g => g._name == grName);
    }
}

/*
 * Moves this GameObject under a named slot transform on a chosen UI holder and records itself as
 * that slot's active occupant. Plug uses GetSlots to resolve the holder from _targetUI and asks
 * its NamedSlots component for the slot named _slotName. The private Plug overload then runs the
 * one-shot OnBeforePlugTrigger callback, reparents through Parent using _plugBehaviour, calls the
 * OnPlug hook and writes itself into slot._active. UnPlug and OnDestroy clear that _active field
 * so the slot can be taken again. Subclasses customise the process through OnPlug, OnUnPlug and
 * CustomPlugBehavoiur.
 */
using UnityEngine;
using System;

public class UIPlugin : MonoBehaviour
{
    /// <summary>
    /// Chooses how GetSlots finds the GameObject that carries the NamedSlots component; only the
    /// last two cases read _targetUIParam.
    /// </summary>
    public enum TargetUI
    {
        SlotMachineUI,
        TopBar,
        BottomBar,
        NamedGameObject,
        GameObjectWithMonoBehaviour
    }

    /// <summary>
    /// Reparenting modes applied by Parent; Custom hands the whole job to CustomPlugBehavoiur.
    /// </summary>
    public enum PlugBehaviour
    {
        ResetTransform,
        ResetTransformStretched,
        KeepWorldPosition,
        Custom,
    }


    /// <summary>
    /// Invoked with the chosen slot on the first plug that passes the null and occupancy checks,
    /// then set to null, so a subscriber has to register again for the next plug.
    /// </summary>
    public Action<NamedSlots.Slot> OnBeforePlugTrigger;

    /// <summary>
    /// Remains set after UnPlug, which clears only the slot's _active back-reference.
    /// </summary>
    public NamedSlots.Slot _slot { get; private set; }

    [SerializeField]
    private TargetUI _targetUI;
    /// <summary>
    /// Read only by NamedGameObject, as a name for GameObject.Find, and by
    /// GameObjectWithMonoBehaviour, as a type name for Type.GetType.
    /// </summary>
    [SerializeField]
    private string _targetUIParam;
    [SerializeField]
    private PlugBehaviour _plugBehaviour;

    [SerializeField]
    private string _slotName;
    /// <summary>
    /// When true, Start plugs automatically, and the private Plug refuses a slot that already has
    /// an active occupant.
    /// </summary>
    [SerializeField]
    private bool _autoPlug;

    protected virtual void Start()
    {
        // A failed automatic plug hides the object instead of leaving it at its authored place in
        // the scene.
        if (_autoPlug && Plug() == false)
        {
            gameObject.SetActive(false);
        }
    }

    protected virtual void OnDestroy()
    {
        if (_slot != null)
        {
            // Frees the slot so that an auto-plugging instance can occupy it later.
            _slot._active = null;
        }
    }

    public bool Plug()
    {
        NamedSlots slots = GetSlots();

        if (slots != null)
        {
            NamedSlots.Slot slot = slots.GetNamedSlot(_slotName);
            return Plug(slot);
        }

        return false;
    }

    bool Plug(NamedSlots.Slot slot)
    {
        if (slot == null)
        {
            FC.Debug.LogError("Slot not found: " + _slotName, this);
            return false;
        }

        // Occupancy is checked only for auto-plugging; a manual Plug call replaces the current
        // occupant, and this code does not notify that occupant.
        if (_autoPlug && slot._active != null)
        {
            return false;
        }

        if (OnBeforePlugTrigger != null)
        {
            OnBeforePlugTrigger(slot);
            OnBeforePlugTrigger = null;
        }

        _slot = slot;

        // Reparenting happens before OnPlug, so the hook already sees the final transform.
        Parent(transform, _slot._t);

        OnPlug();

        // Assigned after OnPlug, so while the hook runs the slot still reports its previous
        // occupant.
        _slot._active = this;
        

        return true;
    }

    /// <summary>
    /// Does not reparent; the object stays under the slot transform and only the occupancy marker
    /// is cleared before OnUnPlug runs.
    /// </summary>
    public void UnPlug()
    {
        if (_slot != null)
        {
            _slot._active = null;
        }

        OnUnPlug();
    }

    protected virtual void OnPlug()
    {
    }

    protected virtual void OnUnPlug()
    {
    }

    /// <summary>
    /// Called by Parent only in Custom mode; the base version does nothing, which leaves the child
    /// under its current parent.
    /// </summary>
    protected virtual void CustomPlugBehavoiur(Transform child, Transform parent)
    {
    }

    /// <summary>
    /// Logs and returns null when no holder is found; a holder without a NamedSlots component also
    /// yields null, but without a log.
    /// </summary>
    protected NamedSlots GetSlots()
    {
        GameObject target = null;

        switch (_targetUI)
        {
            case TargetUI.SlotMachineUI:
                target = SlotMachine.instance._uiManagerSlotMachine.gameObject;
                break;
            case TargetUI.TopBar:
                target = LobbyTopBar.instance.gameObject;
                break;
            case TargetUI.BottomBar:
                target = LobbyBottomBar.instance.gameObject;
                break;
            case TargetUI.NamedGameObject:
                target = GameObject.Find(_targetUIParam);
                break;
            case TargetUI.GameObjectWithMonoBehaviour:
                // Resolves the type from its name, takes the first loaded object of that type, and
                // accepts it only if it is a MonoBehaviour.
                UnityEngine.Object mono = FindObjectOfType(Type.GetType(_targetUIParam));
                if (mono != null)
                {
                    MonoBehaviour myMono = mono as MonoBehaviour;
                    if (myMono != null)
                    {
                        target = myMono.gameObject;
                    }
                }
                break;
        }

        if (target != null)
        {
            return target.GetComponent<NamedSlots>();
        }
        else
        {
            FC.Debug.LogError("Couldn't find holder GameObject: " + _targetUI, this);
        }

        return null;
    }

    protected void Parent(Transform child, Transform parent)
    {
        switch (_plugBehaviour)
        {
            case PlugBehaviour.ResetTransform:
                {
                    // With worldPositionStays false the local values are kept as they are, and the
                    // next lines reset them so the child sits at the parent's origin with unit
                    // scale and no rotation.
                    child.SetParent(parent, false);
                    child.localPosition = Vector3.zero;
                    child.localScale = Vector3.one;
                    child.localRotation = Quaternion.identity;
                }
                break;
            case PlugBehaviour.ResetTransformStretched:
                {
                    child.SetParent(parent, false);
                    child.localPosition = Vector3.zero;
                    child.localScale = Vector3.one;
                    child.localRotation = Quaternion.identity;

                    // For UI elements, anchors from 0 to 1 with zero offsets make the child fill
                    // the parent's rect; a plain Transform receives only the reset above.
                    RectTransform myRecTransform = child as RectTransform;
                    if (myRecTransform != null)
                    {
                        myRecTransform.anchoredPosition = Vector2.zero;
                        myRecTransform.anchorMin = Vector2.zero;
                        myRecTransform.anchorMax = Vector2.one;
                        myRecTransform.offsetMin = Vector2.zero;
                        myRecTransform.offsetMax = Vector2.zero;
                    }
                }
                break;
            case PlugBehaviour.KeepWorldPosition:
                {
                    // worldPositionStays true makes Unity recompute the local values so the child
                    // keeps its world pose.
                    child.SetParent(parent, true);
                }
                break;
            case PlugBehaviour.Custom:
                {
                    CustomPlugBehavoiur(child, parent);
                }
                break;
        }
    }

}

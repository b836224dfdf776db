/*
 * Base map screen with empty virtual Init and Hide for subclasses to override.
 */
using UnityEngine;

public class MapProgressBonusMap : MonoBehaviour
{
    public virtual void Init(int currentStep, bool doRevealAnim)
    {

    }

    public virtual void Hide()
    {

    }
}

/*
 * Base for show and hide animators: both default to calling the completion callback at once,
 * ignoring the element and data.
 */
using UnityEngine;

public abstract class CustomAnimator : MonoBehaviour
{
    public virtual void Show( AnimatedBehaviour ui, System.Action completeCb, params object[] data )
    {
        if( completeCb != null ) completeCb() ;
    }

    public virtual void Hide( AnimatedBehaviour ui, System.Action completeCb, params object[] data )
    {
        if( completeCb != null ) completeCb() ;
    }
}

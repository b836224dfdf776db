using System;
using UnityEngine;

/// <summary>
/// The open and close animation of a window, put on the window's object. Show and Hide start the
/// animation, call cb when it has finished and return something to yield on until then (null
/// when there is nothing to wait for).
/// </summary>
public abstract class FullScreenWindowAnimator : MonoBehaviour
{
    public abstract YieldInstruction Show(object sender, Action cb = null);

    public abstract YieldInstruction Hide(object sender, Action cb = null);
}

using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Helpers for drawing order, layers and the slide-in/slide-out of texts.
/// </summary>
public static class UITools
{
    /// <summary>
    /// World positions just outside the screen where texts slide out to and in from.
    /// </summary>
    public static Vector3 _offScreenTextPosLeft = new Vector3(-2000f, 0f, 0f);
    public static Vector3 _offScreenTextPosRight = new Vector3(2000f, 0f, 0f);

    const float DEFAULT_TEXT_TWEEN_TIME = 0.5f;

    // Where each sliding text rests on screen, recorded the first time it slides.
    static readonly Dictionary<Transform, float> _restingX = new Dictionary<Transform, float>();

    /// <summary>
    /// Sets the sorting layer of every renderer and canvas in go's hierarchy.
    /// </summary>
    public static void SetSortingLayer(string sortingLayer, GameObject go)
    {
        if (go == null)
        {
            return;
        }
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            r.sortingLayerName = sortingLayer;
        }
        foreach (Canvas c in go.GetComponentsInChildren<Canvas>(true))
        {
            c.sortingLayerName = sortingLayer;
        }
    }

    /// <summary>
    /// Sets the order in layer of every renderer and canvas in go's hierarchy.
    /// </summary>
    public static void SetOrderInLayer(int order, GameObject go)
    {
        if (go == null)
        {
            return;
        }
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            r.sortingOrder = order;
        }
        foreach (Canvas c in go.GetComponentsInChildren<Canvas>(true))
        {
            c.sortingOrder = order;
        }
    }

    /// <summary>
    /// Puts go and its whole hierarchy on a layer.
    /// </summary>
    public static void SetLayer(GameObject go, int layer)
    {
        HelperMethods.ChangeLayer(go, layer, true);
    }

    /// <summary>
    /// The first T on t or one of its parents.
    /// </summary>
    public static T FindInParents<T>(Transform t) where T : Component
    {
        while (t != null)
        {
            T c = t.GetComponent<T>();
            if (c != null)
            {
                return c;
            }
            t = t.parent;
        }
        return null;
    }

    /// <summary>
    /// Slides t in from the right edge to where it rests on screen.
    /// </summary>
    public static Tweener TweenTextInFromRight(Transform t, float time = DEFAULT_TEXT_TWEEN_TIME)
    {
        float restX = GetRestingX(t);
        Vector3 p = t.position;
        p.x = _offScreenTextPosRight.x;
        t.position = p;
        return t.DOMoveX(restX, time).SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// Slides t out past the left edge after delay, then calls onComplete.
    /// </summary>
    public static Tweener TweenTextOutLeft(Transform t, float time = DEFAULT_TEXT_TWEEN_TIME, float delay = 0f, Action onComplete = null)
    {
        GetRestingX(t);
        Tweener tween = t.DOMoveX(_offScreenTextPosLeft.x, time).SetEase(Ease.InCubic).SetDelay(delay);
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        return tween;
    }

    static float GetRestingX(Transform t)
    {
        float x;
        if (!_restingX.TryGetValue(t, out x))
        {
            x = t.position.x;
            _restingX[t] = x;
        }
        return x;
    }
}

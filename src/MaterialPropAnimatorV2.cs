/*
 * Fades a float shader property on one or more renderers between zero and the value each material
 * had when the component woke. Awake builds the entry list, optionally from every child renderer
 * using one property name, and falls back to a backup property when the first is missing. It
 * stores each usable material's starting value; entries with neither property are left out and
 * never animated. Fade then tweens all stored entries out to zero or in from zero, and can switch
 * the object's active state around the fade.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialPropAnimatorV2 : MonoBehaviour
{
    public Entry[] _entries;
    [Header("Override Entries")]
    public bool _createEntriesFromChildren;
    public string _fromChildrenPropName;
    public string _backupPropName;
    [Header("Settings")]
    public float _duration;
    /// <summary>
    /// When set, Fade activates the object before fading in and deactivates it after fading out.
    /// </summary>
    public bool _controlActive = true;

    /// <summary>
    /// Keyed by Entry reference; holds the full value each entry fades back to.
    /// </summary>
    private Dictionary<Entry, float> _startingValueDict;
    private Tween _tween;

    [Serializable]
    public class Entry
    {
        public Renderer _rend;
        public string _prop;

        public Entry(Renderer rend, string prop)
        {
            _rend = rend;
            _prop = prop;
        }
    }

    private void Awake()
    {
        _startingValueDict = new Dictionary<Entry, float>();

        if (_createEntriesFromChildren)
        {
            // Replaces any entries set in the inspector.
            var rends = GetComponentsInChildren<Renderer>();
            _entries = new Entry[rends.Length];
            for (int i = 0; i < rends.Length; i++)
            {
                _entries[i] = new Entry(rends[i], _fromChildrenPropName);
            }
        }

        for (int i = 0; i < _entries.Length; i++)
        {
            var mat = _entries[i]._rend.material;

            if (!mat.HasProperty(_entries[i]._prop))
            {
                FC.Debug.LogWarning("MaterialPropAnimatorV2.Awake(): Material on " + _entries[i]._rend.gameObject.name + " does not contain a property " + _entries[i]._prop + ". Trying backup Property.");

                if (_backupPropName.IsNotEmpty())
                {
                    if (mat.HasProperty(_backupPropName))
                    {
                        _entries[i]._prop = _backupPropName;
                    }
                    else
                    {
                        FC.Debug.LogWarning("MaterialPropAnimatorV2.Awake(): Material on " + _entries[i]._rend.gameObject.name + " does not contain either properties. Skipping Entry.");
                        continue;
                    }
                }
                else
                {
                    continue;
                }
            }

            // Read once here, so this is the value treated as fully visible; fades never change
            // it.
            float startvalue = mat.GetFloat(_entries[i]._prop);

            _startingValueDict.Add(_entries[i], startvalue);
        }
    }

    public void Fade(bool dirOut, float overrideDuration = 0f, Action onCompleteCb = null)
    {
        float durationToUse = _duration;
        // Zero means use _duration, so a zero-length override can't be requested.
        if (overrideDuration != 0f)
        {
            durationToUse = overrideDuration;
        }

        // Fading in on an inactive object activates it first so the fade can be seen; an object
        // that started inactive runs Awake here.
        if (_controlActive && !gameObject.activeSelf && !dirOut)
        {
            gameObject.SetActive(true);
        }

        // Null when Awake has never run, such as when fading out an object that was never active;
        // nothing is animated then.
        if (_startingValueDict == null)
            return;

        // A fade still running is stopped without its completion, so it neither fights this one
        // nor hides the object afterwards.
        DOTween.Kill(GetInstanceID());
        _tween = null;

        foreach (var e in _startingValueDict)
        {
            var rend = e.Key._rend;
            var prop = e.Key._prop;

            var mat = rend.material;

            // A fade out goes from the stored value to 0, and a fade in from 0 back to it.
            // Example: a stored value of 0.8 fading in is set to 0 and tweens to 0.8.
            float start = dirOut ? e.Value : 0f;
            float end = dirOut ? 0f : e.Value;

            mat.SetFloat(prop, start);

            var tween = mat.DOFloat(end, prop, durationToUse).SetId(GetInstanceID());

            if (_tween == null)
            {
                _tween = tween;
            }
        }

        // Only a fade out with _controlActive deactivates the object and then calls onCompleteCb;
        // in every other case the callback is not invoked.
        if (_controlActive && dirOut && _tween != null)
        {
            _tween.OnComplete(() =>
            {
                gameObject.SetActive(false);
                if (onCompleteCb != null)
                    onCompleteCb();
            });
        }
    }

    private void OnDestroy()
    {
        // _tween is the first tween of the latest fade; killing it without completion keeps its
        // deactivation and callback from running.
        if (_tween != null)
            _tween.Kill(false);
    }
}

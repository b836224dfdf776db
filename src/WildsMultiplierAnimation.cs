/*
 * Pops up a multiplier label and then removes its own GameObject. AnimateX formats the value as
 * "x" plus the number and shows it through Animate when a TextBoxProxy is assigned, or through
 * AnimateByName, which activates the child root with that name. Both paths scale up from zero with
 * an overshoot ease over 0.5 s, start a 2 s position tween after a 0.5 s delay, play _sound when
 * it has a clip, and schedule Destroy.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;


public class WildsMultiplierAnimation : MonoBehaviour {

    public TextBoxProxy text;

    public Transform[] _animationRoots;

    public FCSoundClip _sound;
    [HideInInspector]
    public Transform _t;

    public bool _autoDestruct = true;

    void Awake()
    {
        _t = transform;
    }

    /// <summary>
    /// Without text, a value of 5 needs a child root named "x5"; if none matches, nothing is shown
    /// and nothing is destroyed.
    /// </summary>
    public void AnimateX(int multiplier, bool modifyPosition = true)
    {
        string multText = string.Format("x{0}", multiplier);

        if(text != null)
        {
            Animate(multText, modifyPosition);
        }
        else
        {
            AnimateByName(multText);
        }
    }

    public void Animate(string str, bool modifyPosition = true)
    {
        if (text != null)
        {
            text.gameObject.SetActive(true);
            text.text = str;
        }

        // Text mode hides all the alternative roots so only the label is visible.
        for (int i = 0; i < _animationRoots.Length; i++)
        {
             _animationRoots[i].gameObject.SetActive(false);
        }

        

        HOTween.From(_t,
            0.5f,
            new TweenParms()
            .Prop("localScale", Vector3.zero)
            .Ease(EaseType.EaseOutBack));

        if (modifyPosition)
        {
            // The position tween is relative, moving the object 50 units up; the destroy comes 0.2
            // s after it ends, about 2.7 s in total, which matches the fixed delay used when the
            // position is not changed.
            HOTween.To(_t,
                2f,
                new TweenParms()
                .Prop("localPosition", new Vector3(0f, 50f, 0f), true)
                .Delay(0.5f)
                .OnComplete(() => {
                    if (_autoDestruct)
                    {
                        Destroy(gameObject, 0.2f);
                    }
                    return;
                }));
        }
        else if (_autoDestruct)
        {
            Destroy(gameObject, 2.7f);
        }

        if (_sound._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(_sound, 0, 1, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        }
        
    }

    /// <summary>
    /// Deactivates every root whose name differs; if several share the name, the last one wins. It
    /// destroys the GameObject whatever _autoDestruct is set to, and the zero relative move serves
    /// only to time that destroy at about 2.7 s.
    /// </summary>
    public void AnimateByName(string name)
    {
        if (text != null)
        {
            text.gameObject.SetActive(false);
        }

        Transform tr = null;
        for (int i = 0; i < _animationRoots.Length; i++)
        {
            if (_animationRoots[i].name == name)
            {
                tr = _animationRoots[i];
            }
            else
            {
                _animationRoots[i].gameObject.SetActive(false);
            }
        }

        if (tr != null)
        {

            if (_sound._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(_sound, 0, 1, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
            }

            tr.gameObject.SetActive(true);

            HOTween.From(tr.transform,
              0.5f,
              new TweenParms()
                  .Prop("localScale", Vector3.zero)
                  .Ease(EaseType.EaseOutBack));

            HOTween.To(tr.transform,
            2f,
            new TweenParms()
                .Prop("localPosition", new Vector3(0f, 0f, 0f), true)
                .Delay(0.5f)
                .OnComplete(() => {
                    Destroy(gameObject, 0.2f);
                    return;
                }));

            HOTween.To(tr,
                0.5f,
                new TweenParms()
                .Prop("color", new Color(0,0,0,0))
                .Delay(2f));
        }
    }
}

/*
 * Keeps an optional image hidden until the SkeletonAnimation on this object completes an
 * animation, then shows it.
 */
using Spine;
using UnityEngine;

public class PersistantSymbolImage : MonoBehaviour
{
    public GameObject _image;
    private SkeletonAnimation _anim;

    // Use this for initialization
    void Start()
    {
        if (_image != null)
        {
            _image.SetActive(false);
        }        
        _anim = GetComponent<SkeletonAnimation>();
        // Complete fires on each completion, including loops; reactivating an already active image
        // changes nothing.
        _anim.state.Complete += ActivateStatic;
    }

    public void ActivateStatic(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (_image != null)
        {
            _image.SetActive(true);
        }
    }
}

/*
 * Configures a prize banner. A wheel step shows the normal background with the wheel or respins
 * text; a big bonus shows the multiplier background and only the text for its bonus index. Hide
 * starts the Close animation, and the object is destroyed either by OnAnimComplete or after
 * _destroyDelay when _animDestroys is false.
 */
using UnityEngine;

public class MapProgressBonusBanner : MonoBehaviour
{
    public GameObject _normalBg;
    public GameObject _bigBonusBg; // all mutliplier backgrounds are one object, this decides colors

    public GameObject _respinsText;
    public GameObject _wheelText;

    public GameObject _bigBonusTextsRoot;
    public GameObject[] _bigBonusMultiplierTexts;

    public Animator _animator;

    public bool _animDestroys = true;
    public float _destroyDelay = 1.0f;

    public void Init(MapProgressBonus.MapProgressBonusType type, BonusWheelPrizeType prizeType)
    {
        if (type == MapProgressBonus.MapProgressBonusType.Wheel)
        {
            _normalBg.SetActive(true);
            _bigBonusBg.SetActive(false);
            _bigBonusTextsRoot.SetActive(false);

            // END_ENUM stands for the plain wheel; other prize types leave both texts as they
            // were.
            if (prizeType == BonusWheelPrizeType.END_ENUM)
            {
                _respinsText.SetActive(false);
                _wheelText.SetActive(true);
            }
            else if (prizeType == BonusWheelPrizeType.Respin)
            {
                _respinsText.SetActive(true);
                _wheelText.SetActive(false);
            }
        }
        else
        {
            _normalBg.SetActive(false);
            _bigBonusBg.SetActive(true);
            _bigBonusTextsRoot.SetActive(true);

            _respinsText.SetActive(false);
            _wheelText.SetActive(false);

            // BigBonus0 maps to index 0, matching the order of _bigBonusMultiplierTexts.
            int index = (int)type - 1;

            for (int i = 0, count = _bigBonusMultiplierTexts.Length; i < count; i++)
            {
                _bigBonusMultiplierTexts[i].SetActive(i == index);
            }
        }
    }

    public void Hide()
    {
        _animator.SetTrigger("Close");

        // When the animation does not destroy the object, a timed Destroy does.
        if (!_animDestroys)
        {
            Destroy(gameObject, _destroyDelay);
        }
    }

    public void OnAnimComplete()
    {
        Destroy(gameObject);
    }
}

/*
 * Shows a bonus win on a Spine-animated banner: it counts the amount up, then plays a hide
 * animation and reports that it has closed. Awake queues the idle animation and starts the opening
 * sound. When _autoClose is set, Awake also schedules the hide animation and the close sound for
 * _idleAnimTime later. Show turns on the skeleton and counts the amount up on the credit balance,
 * then reveals the close button and the optional coin fountain after _closeButtonDelay. A Close
 * call made while the count-up is still updating only stops that count-up, so a second call is
 * needed to hide the banner and reach _onClose.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using System;

public class BonusGameSpineBanner : MonoBehaviour {

    public SkeletonAnimation _skeleton;
    public string _idleAnimName;
    public string _hideAnimName;
    public CreditBalance _countUp;
    public float _countUpTime = 5f;
    public GameObject _closeButton;
    public FCSoundClip _sound;
    public FCSoundClip _closeSound;

    [Header("Config")]
    public float _closeButtonDelay;
    public bool _showCoinFountain;
    public bool _scaleCountUp;
    public bool _autoClose;
    public float _idleAnimTime;
    public float _closeSoundDelay;

    public Action _onClose;
    private GameObject _coinFountain;
    private AudioSource _source;
    
    void Awake()
    {
        if (_skeleton.state != null)
            _skeleton.state.AddAnimation(0, _idleAnimName, !(_autoClose), 0);
        if (_autoClose)
        {
            HelperMethods.CallAfterDelay(() =>
            {
                if (_skeleton.state != null)
                    _skeleton.state.SetAnimation(0, _hideAnimName, false);
                if (FCSoundClip.IsValid(_closeSound))
                    AudioPlayer.instance.PlaySoundEffect(_closeSound, _closeSoundDelay, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
            }, _idleAnimTime);
        }
        if (FCSoundClip.IsValid(_sound))
            AudioPlayer.instance.PlaySoundEffect(_sound, 0f, 1f, (source) => { _source = source; }, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
    }

    public void Show(double amount)
    {
        _skeleton.gameObject.SetActive(true);
        if (_countUp != null)
        {
            _countUp.gameObject.SetActive(true);
            if (_scaleCountUp)
            {
                // The count-up starts at 1% scale. After one second it starts counting, grows to
                // full size over 1.5 s and fades in, because From() tweens the alpha from 0 to its
                // current value.
                _countUp.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f); ;
                HelperMethods.CallAfterDelay(() =>
                {
                    _countUp.AddCredits(amount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0.0, _countUpTime);
                    _countUp.transform.DOScale(1, 1.5f);
                    _countUp._textBox.DOFade(0, 0.5f).From();
                }, 1f);
            }
            else
            {
                // The text is made transparent at once, and counting plus a half-second fade-in
                // begin 0.1 s later.
                _countUp._textBox.FadeColor(0, 0.0f);
                HelperMethods.CallAfterDelay(() =>
                {
                    _countUp.AddCredits(amount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0.0, _countUpTime);
                    _countUp._textBox.DOFade(1, 0.5f);
                }, 0.1f);                
            }
        }
        // This timer runs separately from the count-up, so the close button can appear before
        // counting has finished.
        HelperMethods.CallAfterDelay(() =>
        {
            if (_closeButton != null)
                _closeButton.SetActive(true);
            if (_showCoinFountain)
                ShowCoinFountain();
        }, _closeButtonDelay);
    }

    public void Close()
    {
        if (_countUp != null && _countUp._uiIsUpdating)
        {
            _countUp.StopCreditsAnimation(false);
        }
        else
        {
            if (_closeButton != null)
                _closeButton.SetActive(false);
            if (_countUp != null)
                _countUp._textBox.DOFade(0, 0.5f);
            HideCoinFountain();
            if (_skeleton.state != null)
            {
                _skeleton.state.SetAnimation(0, _hideAnimName, false);
                // _onClose waits for the hide animation to complete. When there is no skeleton
                // state it is called at once instead.
                _skeleton.state.Complete += delegate
                {
                    if (_onClose != null)
                        _onClose();
                };
            }
            else if (_onClose != null)
                _onClose();
            if (_source != null && _source.isPlaying)
                AudioPlayer.instance.FadeAudioSource(_source, 0.1f, 0f);
            if (FCSoundClip.IsValid(_closeSound))
                AudioPlayer.instance.PlaySoundEffect(_closeSound, _closeSoundDelay, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
        }
    }

    void ShowCoinFountain()
    {
        // If the prefab at the configured path does not load, no fountain is made and
        // HideCoinFountain does nothing.
        GameObject particlesToInstantiate = Resources.Load(GameSettings.instance._footprint.coinFountain) as GameObject;
        if (particlesToInstantiate != null)
        {
            _coinFountain = Instantiate(particlesToInstantiate);
            // The fountain takes the banner's x position, with y and z set to zero in world space.
            _coinFountain.transform.position = new Vector3(transform.position.x, 0, 0);            
            UITools.SetSortingLayer("Minigame", _coinFountain);
            UITools.SetOrderInLayer(200, _coinFountain);
        }        
    }

    void HideCoinFountain()
    {
        if (_coinFountain != null)
            Destroy(_coinFountain);
    }
}

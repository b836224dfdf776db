/*
 * Starts or stops a set of particle and material effect players together after configurable
 * delays. Coroutines run on Brain.instance rather than on this component, so a pending delay keeps
 * running even if this object is disabled.
 */
using UnityEngine;
public class VFXPlayer : MonoBehaviour
{
    [Header("Effect Settings")]
    [SerializeField] private float _playDelay = 0f;
    [SerializeField] private float _stopDelay = 0f;
    [Header("Auto Play")]
    [SerializeField] private bool _autoPlay = false;
    [SerializeField] private float _autoPlayDelay = 0f;
    [Header("Auto Stop")]
    [SerializeField] private bool _autoStop = false;
    [SerializeField] private float _autoStopDelay = 0f;
    [Header("Effect Players")]
    [SerializeField] private ParticlePlayer[] _particlePlayers = new ParticlePlayer[0];
    [SerializeField] private MaterialPlayer[] _materialPlayers = new MaterialPlayer[0];

    private void OnEnable()
    {
        // Auto-play fires on every enable, not just the first.
        if (_autoPlay) Brain.instance.StartCoroutine(PlayRoutine(true, _autoPlayDelay));
    }

    public void Play(bool play) => Brain.instance.StartCoroutine(PlayRoutine(play, play ? _playDelay : _stopDelay));
    private System.Collections.IEnumerator PlayRoutine(bool play, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayVFX(play);

        // Auto-stop applies only to play requests: with a delay of 0.5 and _autoStopDelay of 2,
        // effects start at 0.5s and stop at 2.5s.
        if (play && _autoStop)
        {
            yield return new WaitForSeconds(_autoStopDelay);
            PlayVFX(false);
        }
    }

    private void PlayVFX(bool play)
    {
        for (int i = 0, iLen = _particlePlayers.Length; i < iLen; i++) _particlePlayers[i].PlayEffect(play);
        for (int i = 0, iLen = _materialPlayers.Length; i < iLen; i++) _materialPlayers[i].Play(play);
    }
}

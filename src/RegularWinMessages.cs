/*
 * Spawns a floating "+amount" label for a win. The label fades in, and usually back out, while it
 * drifts by a delta, and its child particle effects are stretched to the text width. The shorter
 * ShowWinAmount overloads fill in defaults and hand off down a chain: the credit balance position,
 * then a 200-unit upward delta, then _winAmountPrefab, then a fresh instance of that prefab. The
 * last step is the TextBoxProxy overload, which does the animation. Awake publishes the component
 * as a static instance.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class RegularWinMessages : MonoBehaviour
{
    public const float _magicTextMultiplier = 0.075f;
    public TextBoxProxy _text;

    public Transform _winAmountPrefab;

    public static RegularWinMessages instance;

    void Awake()
    {
        // If several of these components exist, the one whose Awake runs last becomes the
        // instance.
        instance = this;
        // Disable winMessage text
        if (_text != null)
            _text.gameObject.SetActive(false);
    }

    public void ShowWinAmount(double amount, float particleDestroyTime = 1.6f, float destroyTime = 1.0f)
    {
        // This overload requires LobbyTopBar.instance and its credit balance text to exist; the
        // label spawns 550 units along negative z from that text.
        CreditBalance balance = LobbyTopBar.instance._creditBalance;
        var position = balance._textBox.transform.position + (new Vector3(0, 0, -550));
        ShowWinAmount(amount, position, particleDestroyTime, destroyTime);
    }

    public void ShowWinAmount(double amount, Vector3 spawnPosition, float particleDestroyTime = 1.6f, float destroyTime = 1.0f, float fadeTime = 1.0f)
    {
        ShowWinAmount(amount, spawnPosition, new Vector3(0, 200, 0), particleDestroyTime, destroyTime, fadeTime);
    }
    public void ShowWinAmount(double amount, Vector3 spawnPosition, Vector3 delta, float particleDestroyTime = 1.6f, float destroyTime = 1.0f, float fadeTime = 1.0f)
    {
        ShowWinAmount(_winAmountPrefab, amount, spawnPosition, delta, particleDestroyTime, destroyTime, false, fadeTime);
    }
    public void ShowWinAmount(Transform prefab, double amount, Vector3 spawnPosition, Vector3 delta, float particleDestroyTime = 1.6f, float destroyTime = 1.0f, bool shorten = false, float fadeTime = 1f)
    {
        if (prefab == null)
            return;

        // The clone is owned here and destroyed through the onComplete callback below.
        Transform winAmount = Instantiate(prefab, spawnPosition, Quaternion.identity);
        if (winAmount == null)
        {
            return;
        }

        TextBoxProxy text = winAmount.GetComponent<TextBoxProxy>();
        // The clone is destroyed destroyTime seconds after the 2-second move tween ends, not after
        // the fade, so with the defaults it lives about 3 seconds.
        ShowWinAmount(text, amount, spawnPosition, delta, particleDestroyTime, shorten, onComplete: () => {
            Destroy(winAmount.gameObject, destroyTime);
            }, fadeTime);
    }

    public void ShowWinAmount(TextBoxProxy text, double amount, Vector3 spawnPosition, Vector3 delta, float particleDestroyTime = 1.6f, bool shorten = false, TweenCallback onComplete = null, float fadeTime = 1.0f, float animDelay = 0, bool fadeOut = true)
    {
        if (text == null)
            return;
        
        text.transform.position = spawnPosition;
        // The N0 format adds group separators and rounds away decimals; in an en-US culture
        // 12345.6 becomes "+12,346". When shorten is set, the short-notation helper is used
        // instead.
        text.text = "+" + (shorten ? HelperMethods.ConvertToShortNumberNotation(amount) : amount.ToString("N0"));
        // The width estimate is the character count times half of fontSize*0.075. For example,
        // "+1,000" (6 characters) at font size 40 gives 6 * 1.5 = 9.
        float scaleX = text.text.Length * (text._tmpro.fontSize * _magicTextMultiplier/2);//think it might be 0.075f a off number but produces a correct result
        
        ParticleSystem[] particles = text.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particles.Length; i++)
        {
            // Only x is scaled, so the effects span the text without growing taller.
            particles[i].transform.localScale = new Vector3(scaleX, 1, 1);
        }
        // The particles stop emitting after particleDestroyTime, which is independent of the fade
        // and move timings.
        StartCoroutine(StopParticleTimer(particles, particleDestroyTime));

        // Loop twice for fade in -> fade out
        // Default fadeTime = 1.0f
        Color start_color = text.color;
        // Only the alpha is tweened, from 0 to 1, and the text's RGB is kept. With fadeOut, the
        // second Yoyo loop runs back from 1 to 0, so the full fade takes 2*fadeTime.
        Color end_color = text.color;
        start_color.a = 0.0f;
        end_color.a = 1.0f;
        DOTween.To(()=> start_color, (c)=> text.color = c, end_color, fadeTime)
            .SetLoops(fadeOut ? 2:1, LoopType.Yoyo)
            .SetEase(Ease.InOutQuint)
            .SetDelay(animDelay);

        // The text moves by delta relative to its current local position over a fixed 2 seconds,
        // and onComplete fires when this move ends.
        text.transform.DOLocalMove(text.transform.localPosition + delta, 2f)
            .SetEase(Ease.OutCubic)
            .OnComplete(onComplete)
            .SetDelay(animDelay);
    }

    /// <summary>
    /// Waits the given number of seconds, then stops every system that still exists; the null check
    /// covers systems whose object was destroyed while the coroutine waited.
    /// </summary>
    public IEnumerator StopParticleTimer(ParticleSystem[] particles, float time)
    {
        yield return new WaitForSeconds(time);
        for (int i = 0; i < particles.Length; i++)
        {
            if(particles[i] != null)
                particles[i].Stop();
        }
    }
}

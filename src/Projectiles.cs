/*
 * Fires copies of a projectile template from one point to another along an arc. Emit picks a
 * template and starts EmitCor. EmitCor waits the delay, calls OnStart and launches _count copies
 * spaced by 1/_rate seconds. It waits until every copy reports arrival, then calls OnComplete and
 * OnLastHit. Launch flies each copy along a quadratic curve, destroys it and calls OnHit through
 * the arrival callback.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Emits copies of its projectile art that fly from one point to another: _count of them at
/// _rate per second after a delay. OnStart runs as emitting begins, OnHit as each one arrives,
/// OnLastHit when the last one has arrived, OnComplete after that.
/// </summary>
public class Projectiles : MonoBehaviour
{
    public class EmitParams
    {
        public float _delay;
        public int _count = 1;
        public float _rate = 10f;
        public Action _onStart;
        public Action _onHit;
        public Action _onLastHit;
        public Action _onComplete;

        public EmitParams SetDelay(float delay) { _delay = delay; return this; }
        /// <summary>
        /// At least one projectile is always emitted through this setter.
        /// </summary>
        public EmitParams SetEmitCount(int count) { _count = Mathf.Max(1, count); return this; }
        public EmitParams SetEmitRate(float rate) { _rate = rate; return this; }
        public EmitParams OnStart(Action cb) { _onStart = cb; return this; }
        public EmitParams OnHit(Action cb) { _onHit = cb; return this; }
        public EmitParams OnLastHit(Action cb) { _onLastHit = cb; return this; }
        public EmitParams OnComplete(Action cb) { _onComplete = cb; return this; }
    }

    public GameObject _projectile;
    public float _flightTime = 0.5f;
    public float _arcHeight = 100f;

    public void Emit(Vector3 from, Vector3 to, EmitParams p)
    {
        if (_projectile == null)
        {
            // Without an assigned template, the first SpriteRenderer below this object, including
            // inactive ones, becomes the template.
            SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>(true);
            _projectile = sr != null ? sr.gameObject : null;
        }
        // A null parameter set means defaults: one projectile, no delay, no callbacks.
        StartCoroutine(EmitCor(from, to, p ?? new EmitParams()));
    }

    IEnumerator EmitCor(Vector3 from, Vector3 to, EmitParams p)
    {
        if (p._delay > 0f)
        {
            yield return new WaitForSeconds(p._delay);
        }
        if (p._onStart != null)
        {
            p._onStart();
        }

        int landed = 0;
        // The spacing between launches is the inverse of the rate. At 10 per second launches are
        // 0.1 s apart; a rate of 0 or less launches all in the same frame.
        float interval = p._rate > 0f ? 1f / p._rate : 0f;
        for (int i = 0; i < p._count; i++)
        {
            Launch(from, to, () =>
            {
                landed++;
                if (p._onHit != null)
                {
                    p._onHit();
                }
            });
            // No wait follows the last launch, so the arrival wait begins right away.
            if (interval > 0f && i < p._count - 1)
            {
                yield return new WaitForSeconds(interval);
            }
        }

        // Arrivals are counted by the launch callbacks; this loop waits one frame at a time until
        // all have landed.
        while (landed < p._count)
        {
            yield return null;
        }
        // The last hit may destroy this object, so the completion runs first.
        if (p._onComplete != null)
        {
            p._onComplete();
        }
        if (p._onLastHit != null)
        {
            p._onLastHit();
        }
    }

    void Launch(Vector3 from, Vector3 to, Action onArrive)
    {
        // Without a template the arrival is reported at once, so hits and completion still fire
        // with nothing shown.
        if (_projectile == null)
        {
            onArrive();
            return;
        }
        // Copies are parented to this object but keep their world placement, and are activated
        // because the template may be inactive.
        GameObject copy = Instantiate(_projectile, transform, true);
        copy.SetActive(true);
        Transform t = copy.transform;
        t.position = from;
        // The curve's control point is the midpoint raised by _arcHeight. At halfway the copy sits
        // at the midpoint plus half the arc height, 50 units with the default 100.
        Vector3 control = (from + to) * 0.5f + Vector3.up * _arcHeight;
        DOTween.To(() => 0f, x =>
        {
            // Skips the update if the copy was destroyed during the flight.
            if (t != null)
            {
                float u = 1f - x;
                t.position = from * (u * u) + control * (2f * u * x) + to * (x * x);
            }
        }, 1f, _flightTime).SetTarget(t).OnComplete(() =>
        {
            if (copy != null)
            {
                Destroy(copy);
            }
            onArrive();
        });
    }
}

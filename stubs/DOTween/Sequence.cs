// Stand-in for the DOTween tweening library (DG.Tweening): Sequence, a timeline of tweens, intervals and callbacks.
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            internal Tween tween;
            internal TweenCallback callback;
            internal float start;
            internal float length;
            internal bool fired;
        }

        // Kept sorted by start time (stable), so later items with the same start run after earlier ones.
        private readonly List<Item> _items = new List<Item>();
        private float _lastInsertTime;
        private float _appliedTime;
        private int _appliedLoop;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void DoInsert(float atPosition, Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null || t == this) return;
            atPosition += t.delay;
            _lastInsertTime = atPosition;
            t.sequenceParent = this;
            t.autoKill = false;
            t.delay = 0f;
            t.elapsedDelay = 0f;
            t.delayComplete = true;
            t.isPlaying = true;
            if (t.loops < 0) t.loops = 1;
            Item item = new Item { tween = t, start = atPosition, length = t.duration * t.loops };
            Add(item);
            if (atPosition + item.length > duration) duration = atPosition + item.length;
        }

        internal void DoAppend(Tween t)
        {
            DoInsert(duration, t);
        }

        internal void DoJoin(Tween t)
        {
            DoInsert(_lastInsertTime, t);
        }

        internal void DoAppendInterval(float interval)
        {
            _lastInsertTime = duration;
            duration += interval;
        }

        internal void DoInsertCallback(float atPosition, TweenCallback callback)
        {
            if (callback == null) return;
            _lastInsertTime = atPosition;
            Add(new Item { callback = callback, start = atPosition });
            if (atPosition > duration) duration = atPosition;
        }

        private void Add(Item item)
        {
            int i = _items.Count;
            while (i > 0 && _items[i - 1].start > item.start) i--;
            _items.Insert(i, item);
        }

        internal override bool Startup()
        {
            _appliedTime = 0f;
            _appliedLoop = 0;
            return true;
        }

        internal override void Apply(float loopTime, int loopIndex, bool silent)
        {
            if (loopIndex != _appliedLoop)
            {
                if (loopIndex > _appliedLoop && !silent)
                {
                    // Finishes the loop that was running before the next one begins.
                    bool wasBack = loopType == LoopType.Yoyo && _appliedLoop % 2 == 1;
                    MoveTo(wasBack ? 0f : duration, silent);
                    if (!active) return;
                }
                if (loopType != LoopType.Yoyo)
                {
                    MoveTo(0f, true);
                    for (int i = 0; i < _items.Count; i++) _items[i].fired = false;
                }
                _appliedLoop = loopIndex;
            }
            float eased = EaseManager.Evaluate(easeType, easeCurve, loopTime, duration, easeOvershoot);
            MoveTo(eased * duration, silent);
        }

        private void MoveTo(float time, bool silent)
        {
            float from = _appliedTime;
            _appliedTime = time;
            if (time >= from)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    Item item = _items[i];
                    if (item.start > time) break;
                    if (item.callback != null)
                    {
                        if (!item.fired)
                        {
                            item.fired = true;
                            if (!silent) Fire(item.callback);
                        }
                    }
                    else
                    {
                        Tween t = item.tween;
                        float local = time - item.start;
                        if (local > item.length) local = item.length;
                        if (!t.active || (t.isComplete && local >= item.length)) continue;
                        t.Goto(local, !silent, silent);
                    }
                    if (!active) return;
                }
            }
            else
            {
                for (int i = _items.Count - 1; i >= 0; i--)
                {
                    Item item = _items[i];
                    if (item.start > from) continue;
                    if (item.callback != null)
                    {
                        if (item.start > time || time <= 0f) item.fired = false;
                    }
                    else if (item.tween.active && item.tween.startupDone)
                    {
                        float local = time - item.start;
                        if (local < 0f) local = 0f;
                        if (local > item.length) local = item.length;
                        item.tween.Goto(local, false, silent);
                    }
                    if (!active) return;
                }
            }
        }

        internal override void OnKilled()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                Tween t = _items[i].tween;
                if (t != null && t.active)
                {
                    t.active = false;
                    t.isPlaying = false;
                    t.OnKilled();
                }
            }
        }
    }
}

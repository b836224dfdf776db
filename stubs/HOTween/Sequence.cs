// Stand-in for the HOTween tweening library (Holoville.HOTween): Sequence, tweeners played one after the other.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    public class Sequence : ABSTweenComponent
    {
        private sealed class Item
        {
            internal ABSTweenComponent tween;
            internal float start;
            internal float length;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _appliedTime;
        private int _appliedLoop;

        /// <summary>A sequence is made paused: Play starts it.</summary>
        public Sequence(SequenceParms parms)
        {
            if (parms != null) parms.ApplyTo(this);
            isPaused = true;
            HOTween.AddTween(this);
        }

        /// <summary>Adds the tween (which leaves HOTween's own list) after the ones already in; returns the new length.</summary>
        public float Append(ABSTweenComponent twMember)
        {
            if (twMember == null || twMember.destroyed || twMember.parent != null || twMember == this) return duration;
            twMember.parent = this;
            twMember.autoKill = false;
            twMember.isPaused = false;
            if (twMember.loops < 0) twMember.loops = 1;
            Item item = new Item { tween = twMember, start = duration + twMember.delay, length = twMember.duration * twMember.loops };
            twMember.delay = 0f;
            twMember.delayDone = true;
            _items.Add(item);
            duration = item.start + item.length;
            return duration;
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
                    MoveTo(wasBack ? 0f : duration, false);
                    if (destroyed) return;
                }
                if (loopType != LoopType.Yoyo) MoveTo(0f, true);
                _appliedLoop = loopIndex;
            }
            MoveTo(loopTime, silent);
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
                    ABSTweenComponent t = item.tween;
                    float local = time - item.start;
                    if (local > item.length) local = item.length;
                    if (t.destroyed || (t.complete && local >= item.length)) continue;
                    t.Goto(local, !silent, silent);
                    if (destroyed) return;
                }
            }
            else
            {
                for (int i = _items.Count - 1; i >= 0; i--)
                {
                    Item item = _items[i];
                    ABSTweenComponent t = item.tween;
                    if (item.start > from || t.destroyed || !t.startupDone) continue;
                    float local = time - item.start;
                    if (local < 0f) local = 0f;
                    if (local > item.length) local = item.length;
                    t.Goto(local, false, silent);
                    if (destroyed) return;
                }
            }
        }

        internal override void OnKilled()
        {
            foreach (Item item in _items) item.tween.Kill();
        }
    }
}

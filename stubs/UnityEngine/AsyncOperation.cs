// Stand-in for Unity's engine (UnityEngine): AsyncOperation, work the frame loop finishes over frames (a coroutine can wait on it).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool _isDone;
        float _progress;
        Action<AsyncOperation> _completed;

        public bool isDone { get { return _isDone; } }
        public float progress { get { return _progress; } }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (_isDone) value(this);
                else _completed += value;
            }
            remove { _completed -= value; }
        }

        internal void SetProgress(float value) { _progress = value; }

        internal virtual bool Tick() { return true; }

        internal void Finish()
        {
            if (_isDone) return;
            _progress = 1f;
            _isDone = true;
            Action<AsyncOperation> cb = _completed;
            _completed = null;
            if (cb != null) cb(this);
        }
    }
}

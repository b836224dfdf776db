// Stand-in for Unity's engine (UnityEngine): Transform, the position, rotation, scale and hierarchy of a GameObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition = Vector3.zero;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        // ---- local values ----

        public virtual Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = _localScale;
                // The scales are multiplied axis by axis with parent rotations ignored; Unity's
                // lossyScale comes from the world matrix, so the two differ when a rotated parent
                // is scaled unevenly.
                for (Transform t = _parent; t != null; t = t._parent) s = Vector3.Scale(s, t._localScale);
                return s;
            }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 position)
        {
            for (Transform t = this; t != null; t = t._parent)
                position = t._localRotation * Vector3.Scale(t._localScale, position) + t.localPosition;
            return position;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            List<Transform> chain = Chain();
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                Transform t = chain[i];
                position = Unscale(Quaternion.Inverse(t._localRotation) * (position - t.localPosition), t._localScale);
            }
            return position;
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            List<Transform> chain = Chain();
            for (int i = chain.Count - 1; i >= 0; i--)
                vector = Unscale(Quaternion.Inverse(chain[i]._localRotation) * vector, chain[i]._localScale);
            return vector;
        }

        List<Transform> Chain()
        {
            List<Transform> chain = new List<Transform>();
            for (Transform t = this; t != null; t = t._parent) chain.Add(t);
            return chain;
        }

        static Vector3 Unscale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            SetParentRaw(parent, worldPositionStays);
            EngineLoop.RefreshActivation(_gameObject);
        }

        internal void SetParentRaw(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            for (Transform t = parent; t != null; t = t._parent)
                if (t == this) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            Vector2 anchored = Vector2.zero;
            RectTransform rt = this as RectTransform;
            if (rt != null) anchored = rt.anchoredPosition;
            if (_parent != null) _parent._children.Remove(this);
            _parent = parent;
            if (parent != null) parent._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = Unscale(scale, ps);
            }
            else if (rt != null)
            {
                rt.anchoredPosition = anchored;
            }
        }

        internal virtual void CopyLocal(Transform source)
        {
            _localPosition = source._localPosition;
            _localRotation = source._localRotation;
            _localScale = source._localScale;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent != null) t = t._parent;
                return t;
            }
        }

        public int childCount { get { return _children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
            return _children[index];
        }

        // As Unity's: a path goes down every child of the name until the whole path is found.
        public Transform Find(string n)
        {
            if (n == null) return null;
            n = n.Trim('/');
            if (n.Length == 0) return this;
            int slash = n.IndexOf('/');
            string part = slash < 0 ? n : n.Substring(0, slash);
            foreach (Transform c in _children)
            {
                if (c.name != part) continue;
                if (slash < 0) return c;
                Transform found = c.Find(n.Substring(slash + 1));
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// A root transform always gives 0 here, unlike Unity, where a root object's sibling index
        /// is its place among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return _parent == null ? 0 : _parent._children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            // Root transforms are left where they are here, unlike Unity, which reorders them
            // among the scene's root objects.
            if (_parent == null) return;
            List<Transform> list = _parent._children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return new List<Transform>(_children).GetEnumerator(); }
    }

}

// Stand-in for Unity's engine (UnityEngine): Input; no keyboard or mouse is attached, and a touch is one the host makes (EngineLoop.Touch), lifted within a frame; as on a phone, the touch also acts as the mouse's left button.
using System;

namespace UnityEngine
{
    public static class Input
    {
        internal static Touch[] _touches = new Touch[0];

        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _touches.Length > 0; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && _touches.Length > 0; }
        public static Vector3 mousePosition { get { return _touches.Length > 0 ? (Vector3)_touches[0].position : Vector3.zero; } }
        public static int touchCount { get { return _touches.Length; } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= _touches.Length) throw new ArgumentException("Index out of bounds.");
            return _touches[index];
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        A = 97,
        R = 114,
        RightArrow = 275,
        LeftArrow = 276,
    }
}

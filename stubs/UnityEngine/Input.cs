// Stand-in for Unity's engine API (UnityEngine.Input): the host feeds the mouse and keys; no touch device.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum KeyCode { None, Escape }

    public static class Input
    {
        static readonly Queue<(Vector3 pos, bool pressed)> _mouseQueue = new Queue<(Vector3, bool)>();
        static bool _pressed, _down, _up;
        static HashSet<KeyCode> _keysNext = new HashSet<KeyCode>(), _keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => touches[index];

        public static bool GetMouseButton(int button) => button == 0 && _pressed;
        public static bool GetMouseButtonDown(int button) => button == 0 && _down;
        public static bool GetMouseButtonUp(int button) => button == 0 && _up;
        public static float GetAxis(string axisName) => 0f;
        public static bool GetKeyDown(KeyCode key) => _keys.Contains(key);

        // Host side: each call is one mouse state, taken by the next frame that has none yet
        // (a press and a release given between two frames reach two frames).
        public static void SetMouse(Vector3 screenPosition, bool pressed) => _mouseQueue.Enqueue((screenPosition, pressed));
        // Host side: the key is down during the next frame only.
        public static void PressKey(KeyCode key) => _keysNext.Add(key);

        internal static void BeginFrame()
        {
            _down = _up = false;
            if (_mouseQueue.Count > 0) {
                var (pos, pressed) = _mouseQueue.Dequeue();
                mousePosition = pos;
                _down = pressed && !_pressed;
                _up = !pressed && _pressed;
                _pressed = pressed;
            }
            _keys = _keysNext;
            _keysNext = new HashSet<KeyCode>();
        }

        internal static void Reset()
        {
            _mouseQueue.Clear(); _keysNext.Clear(); _keys.Clear();
            _pressed = _down = _up = false;
            mousePosition = Vector3.zero;
        }
    }
}

// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase, KeyCode): holds pointer, key, axis and
// touch state. Nothing is pressed unless code or a test sets it with the Set* methods below (not in Unity).
// A "Down"/"Up" query is true from the change until the end of the next frame (Time.frameCount), so a test
// that sets a press and then steps the frame loop once is seen by that frame's Update.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        G = 103,
        S = 115,
        T = 116
    }

    public struct Touch
    {
        public Touch(Vector2 position, Vector2 deltaPosition, TouchPhase phase)
        {
            this.position = position;
            this.deltaPosition = deltaPosition;
            this.phase = phase;
        }

        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // One pressed state with the frames in which it last went down and up.
        class ButtonState
        {
            public bool Pressed;
            public int DownFrame = int.MinValue;
            public int UpFrame = int.MinValue;

            public void Set(bool pressed)
            {
                if (pressed == Pressed)
                {
                    return;
                }
                Pressed = pressed;
                if (pressed)
                {
                    DownFrame = Time.frameCount;
                }
                else
                {
                    UpFrame = Time.frameCount;
                }
            }

            public bool Down { get { return InWindow(DownFrame); } }
            public bool Up { get { return InWindow(UpFrame); } }

            static bool InWindow(int frame)
            {
                return frame != int.MinValue && Time.frameCount >= frame && Time.frameCount <= frame + 1;
            }
        }

        static Vector3 ms_MousePosition;
        static readonly Dictionary<int, ButtonState> ms_MouseButtons = new Dictionary<int, ButtonState>();
        static readonly Dictionary<KeyCode, ButtonState> ms_Keys = new Dictionary<KeyCode, ButtonState>();
        static readonly Dictionary<string, float> ms_Axes = new Dictionary<string, float>();
        static Touch[] ms_Touches = new Touch[0];

        public static Vector3 mousePosition { get { return ms_MousePosition; } }

        public static int touchCount { get { return ms_Touches.Length; } }

        public static Touch GetTouch(int index)
        {
            return ms_Touches[index];
        }

        public static bool GetMouseButton(int button) { return Mouse(button).Pressed; }
        public static bool GetMouseButtonDown(int button) { return Mouse(button).Down; }
        public static bool GetMouseButtonUp(int button) { return Mouse(button).Up; }

        public static bool GetKeyUp(KeyCode key) { return Key(key).Up; }

        // Axes are 0 unless set (e.g. "Mouse ScrollWheel").
        public static float GetAxis(string axisName)
        {
            float value;
            return ms_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        // --- Not in Unity: for tests and drivers. ---

        public static void SetMouse(Vector3 position, bool down)
        {
            ms_MousePosition = position;
            Mouse(0).Set(down);
        }

        public static void SetMousePosition(Vector3 position)
        {
            ms_MousePosition = position;
        }

        public static void SetMouseButton(int button, bool down)
        {
            Mouse(button).Set(down);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            Key(key).Set(down);
        }

        public static void SetAxis(string axisName, float value)
        {
            ms_Axes[axisName] = value;
        }

        public static void SetTouches(params Touch[] touches)
        {
            ms_Touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        // Nothing pressed, no touches, axes 0, pointer at the origin.
        public static void ResetState()
        {
            ms_MousePosition = Vector3.zero;
            ms_MouseButtons.Clear();
            ms_Keys.Clear();
            ms_Axes.Clear();
            ms_Touches = new Touch[0];
        }

        static ButtonState Mouse(int button)
        {
            ButtonState state;
            if (!ms_MouseButtons.TryGetValue(button, out state))
            {
                state = new ButtonState();
                ms_MouseButtons[button] = state;
            }
            return state;
        }

        static ButtonState Key(KeyCode key)
        {
            ButtonState state;
            if (!ms_Keys.TryGetValue(key, out state))
            {
                state = new ButtonState();
                ms_Keys[key] = state;
            }
            return state;
        }
    }
}

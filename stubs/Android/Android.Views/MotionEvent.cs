// Stands in for Android.Views.MotionEvent and KeyEvent: a touch or key event with its action and position.
using System;

namespace Android.Views
{
    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Del = 67,
        Enter = 66
    }

    public class MotionEvent : Java.Lang.Object
    {
        float x, y;

        MotionEvent() { }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, x = x, y = y };
        }

        public MotionEventActions Action { get; private set; }
        public MotionEventActions ActionMasked => Action;
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        /// <summary>
        /// Raw coordinates equal GetX and GetY here; in Android they are screen positions, while
        /// GetX and GetY are relative to the view.
        /// </summary>
        public float RawX => x;
        public float RawY => y;

        public float GetX() => x;

        public float GetY() => y;

        public void Recycle() { }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
}

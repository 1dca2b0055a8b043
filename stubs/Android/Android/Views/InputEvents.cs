// Stand-in for Android.Views' input events: key events with their key code, action and character,
// motion events with their pointers, and the input device that sent them. The host makes them as
// a device's input system would; a test or a stand-in host can make them the same way.
using System;
using Android.Runtime;

namespace Android.Views
{
    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        DpadUp = 19,
        DpadDown = 20,
        DpadLeft = 21,
        DpadRight = 22,
        A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, G = 35, H = 36, I = 37, J = 38, K = 39, L = 40, M = 41,
        N = 42, O = 43, P = 44, Q = 45, R = 46, S = 47, T = 48, U = 49, V = 50, W = 51, X = 52, Y = 53, Z = 54,
        Tab = 61,
        Space = 62,
        Enter = 66,
        Del = 67,
        Minus = 69,
        Plus = 81,
        PageUp = 92,
        PageDown = 93,
        Escape = 111,
        ForwardDel = 112,
        MoveHome = 122,
        MoveEnd = 123,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2,
    }

    [Register("android/view/KeyEvent", DoNotGenerateAcw = true)]
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
            UnicodeChar = CharacterOf(code);
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        /// <summary>The character that the key types on a plain keyboard without modifiers, or 0.</summary>
        public int UnicodeChar { get; }

        static int CharacterOf(Keycode code)
        {
            if (code >= Keycode.A && code <= Keycode.Z)
                return 'a' + (code - Keycode.A);
            if (code >= Keycode.Num0 && code <= Keycode.Num9)
                return '0' + (code - Keycode.Num0);
            switch (code) {
                case Keycode.Space: return ' ';
                case Keycode.Tab: return '\t';
                case Keycode.Enter: return '\n';
                case Keycode.Minus: return '-';
                case Keycode.Plus: return '+';
                default: return 0;
            }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        HoverMove = 7,
        Scroll = 8,
        HoverEnter = 9,
        HoverExit = 10,
        Pointer2Down = 261,
        Pointer2Up = 262,
        Pointer3Down = 517,
        Pointer3Up = 518,
        Mask = 255,
        PointerIndexMask = 65280,
        PointerIndexShift = 8,
    }

    public enum Axis
    {
        X = 0,
        Y = 1,
        Vscroll = 9,
        Hscroll = 10,
    }

    [Flags]
    public enum InputSourceType
    {
        Unknown = 0,
        Keyboard = 257,
        Touchscreen = 4098,
        Mouse = 8194,
        Stylus = 16386,
        BluetoothStylus = 49154,
        Trackball = 65540,
        Touchpad = 1048584,
        TouchNavigation = 2097152,
    }

    [Register("android/view/InputDevice", DoNotGenerateAcw = true)]
    public sealed class InputDevice : Java.Lang.Object
    {
        public InputDevice(InputSourceType sources) { Sources = sources; }
        public InputSourceType Sources { get; }
    }

    /// <summary>A motion event: the action (with the index of the pointer it concerns, as the
    /// host packs it), each pointer's id and position (no scroll wheel on the stand-in device), the time and the device.</summary>
    [Register("android/view/MotionEvent", DoNotGenerateAcw = true)]
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly int[] pointerIds;
        readonly float[] xs;
        readonly float[] ys;

        MotionEvent(long eventTime, MotionEventActions action, int[] pointerIds, float[] xs, float[] ys, InputDevice device)
        {
            EventTime = eventTime;
            Action = action;
            this.pointerIds = pointerIds;
            this.xs = xs;
            this.ys = ys;
            Device = device;
        }

        /// <summary>One pointer's event; actionIndex is packed into the action as the host does.</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent(eventTime, action, new[] { 0 }, new[] { x }, new[] { y }, new InputDevice(InputSourceType.Touchscreen));

        /// <summary>A several-pointer event from a device.</summary>
        public static MotionEvent Obtain(long eventTime, MotionEventActions action, int actionIndex, int[] pointerIds, float[] xs, float[] ys, InputDevice device)
        {
            var masked = (int)action & (int)MotionEventActions.Mask;
            var packed = (MotionEventActions)(masked | actionIndex << (int)MotionEventActions.PointerIndexShift);
            return new MotionEvent(eventTime, packed, pointerIds, xs, ys, device);
        }

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => (MotionEventActions)((int)Action & (int)MotionEventActions.Mask);
        public int ActionIndex => ((int)Action & (int)MotionEventActions.PointerIndexMask) >> (int)MotionEventActions.PointerIndexShift;
        public long EventTime { get; }
        public InputDevice Device { get; }
        public int PointerCount => pointerIds.Length;

        public int GetPointerId(int pointerIndex) => pointerIds[pointerIndex];
        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];

        public float GetAxisValue(Axis axis) => GetAxisValue(axis, 0);

        public float GetAxisValue(Axis axis, int pointerIndex)
        {
            switch (axis) {
                case Axis.X: return xs[pointerIndex];
                case Axis.Y: return ys[pointerIndex];
                default: return 0;
            }
        }
    }
}

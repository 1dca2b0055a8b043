namespace Evtero.Scene.V1.Widgets
{
    /// <summary>
    /// The visual states a stacked layout shows a component for, as the state numbers that
    /// AbstractButtonExtension.GetState gives: bit 0 pressed, bit 1 enabled. Up | Enabled is 2,
    /// Down | Enabled 3, Up | Disabled 0, Down | Disabled 1.
    /// </summary>
    public static class VisualState
    {
        public static class UpDownState
        {
            public const int Up = 0;
            public const int Down = (int)AbstractButtonExtension.States.Pressed;
            public const int Disabled = 0;
            public const int Enabled = (int)AbstractButtonExtension.States.Enable;
        }
    }
}

/*
 * Packs a button's Down and Enable flags into an int laid out like States, bit 0 for pressed and
 * bit 1 for enabled, so enabled and down gives 3.
 */
using System;

namespace Evtero.Scene.V1.Widgets
{
    public static class AbstractButtonExtension
    {
        [Flags]
        public enum States
        {
            Pressed = 1,
            Enable = 1 << 1,
            Invalid = 255
        }

        public static int GetState(this AbstractButton button)
        {
            return Convert.ToInt32(button.Down) | Convert.ToInt32(button.Enable) << 1;
        }
    }
}

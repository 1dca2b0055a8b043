/*
 * Runtime button resources built on WidgetResource. Every button carries a sprite, a font, text
 * and a Down flag. ComplicatedButtonResource adds an id and an action id for each of four states:
 * enabled, pressed enabled, disabled and pressed disabled. The stacked button and check box types
 * reuse that set without changes.
 */
namespace Evtero.Resource.Scene.V1
{
    public abstract class AbstractButtonResource : WidgetResource
    {
        public bool Down { get; set; }
        public string SpriteName { get; set; }
        public string FontName { get; set; }
        public string Text { get; set; }
    }

    public class ButtonResource : AbstractButtonResource
    {
    }

    public class CheckBoxResource : AbstractButtonResource
    {
    }

    public class ComplicatedButtonResource : AbstractButtonResource
    {
        /// <summary>
        /// Filled from NormalId on the description, where the Normal names pair with the Enabled
        /// names used here.
        /// </summary>
        public string EnabledId { get; set; }
        public string EnabledActionId { get; set; }
        public string PressedEnabledId { get; set; }
        public string PressedEnabledActionId { get; set; }
        public string DisabledId { get; set; }
        public string DisabledActionId { get; set; }
        public string PressedDisabledId { get; set; }
        public string PressedDisabledActionId { get; set; }
    }

    public class StackedButtonResource : ComplicatedButtonResource
    {
    }

    public class StackedCheckBoxResource : ComplicatedButtonResource
    {
    }
}

/*
 * Describes a button with separate ids and action ids for its enabled, pressed, disabled and
 * pressed-disabled states. The stacked button and check box descriptions add nothing to it.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class ComplicatedButtonDescription : AbstractButtonSceneObjectDescription
    {
        /// <summary>
        /// The keys use the names enabled and pressedEnabled, while the fields use Normal and
        /// Pressed. TypesExtensions maps them back to the Enabled names on
        /// ComplicatedButtonResource.
        /// </summary>
        [JSONValue(Name = "enabledId")]
        public string NormalId;

        [JSONValue(Name = "enabledActionId")]
        public string NormalActionId;

        [JSONValue(Name = "pressedEnabledId")]
        public string PressedId;

        [JSONValue(Name = "pressedEnabledActionId")]
        public string PressedActionId;

        [JSONValue(Name = "disabledId")]
        public string DisabledId;

        [JSONValue(Name = "disabledActionId")]
        public string DisabledActionId;

        [JSONValue(Name = "pressedDisabledId")]
        public string PressedDisabledId;

        [JSONValue(Name = "pressedDisabledActionId")]
        public string PressedDisabledActionId;
    }

    public class StackedButtonDescription : ComplicatedButtonDescription
    {
    }

    public class StackedCheckBoxDescription : ComplicatedButtonDescription
    {
    }
}

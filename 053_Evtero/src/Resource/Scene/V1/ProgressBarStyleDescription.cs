/*
 * A style of three colours for a progress bar, for its minimum, middle and maximum.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class ProgressBarStyleDescription : SceneObjectDescription
    {
        [JSONValue(Name = "minColor")]
        public ColorDescription MinColor;

        [JSONValue(Name = "middleColor")]
        public ColorDescription MiddleColor;

        [JSONValue(Name = "maxColor")]
        public ColorDescription MaxColor;

        /// <summary>
        /// All three colours start as opaque white, so each one exists before any values are read
        /// into it.
        /// </summary>
        public ProgressBarStyleDescription()
        {
            MinColor = new ColorDescription();
            MiddleColor = new ColorDescription();
            MaxColor = new ColorDescription();
        }
    }
}

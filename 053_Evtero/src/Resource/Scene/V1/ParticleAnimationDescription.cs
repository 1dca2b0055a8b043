/*
 * Parsed time and duration pair, tagged with the JSON names time and duration.
 */
namespace Evtero.Resource.Scene.V1
{
    public class ParticleAnimationDescription
    {
        [Evtero.Json.Legacy.JSONValue(Name = "time")]
        public float Time;

        [Evtero.Json.Legacy.JSONValue(Name = "duration")]
        public float Duration;
    }
}

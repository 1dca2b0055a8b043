/*
 * Parsed time and duration pair with the same shape as ParticleAnimationDescription.
 */
namespace Evtero.Resource.Scene.V1
{
    public class VideoAnimationDescription
    {
        [Evtero.Json.Legacy.JSONValue(Name = "time")]
        public float Time;

        [Evtero.Json.Legacy.JSONValue(Name = "duration")]
        public float Duration;
    }
}

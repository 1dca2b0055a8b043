/*
 * Runtime time and duration pair; the empty constructor leaves both at 0.
 */
namespace Evtero.Resource.Scene.V1
{
    public class ParticleAnimation
    {
        public ParticleAnimation()
        {

        }

        public float Time { get; set; }
        public float Duration { get; set; }
    }
}

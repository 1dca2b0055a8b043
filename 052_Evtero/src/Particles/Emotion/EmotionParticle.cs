/*
 * Owns an array of layers. An explicit dispose disposes every layer before the base class runs its
 * own disposal, while a finalizer-style call skips the layers.
 */
namespace Evtero.Particles.Emotion
{
    public class EmotionParticle : DisposableResource
    {
        public readonly EmotionParticleLayer[] Layers;

        public EmotionParticle(EmotionParticleLayer[] layers)
        {
            Layers = layers;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                for (int i = 0; i < Layers.Length; i++)
                {
                    Layers[i].Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}

/*
 * Data holder for a displacement texture marked with the Asset attribute, plus a strength value
 * that defaults to zero.
 */
using Evtero.Annotations;
using Evtero.Graphics;

namespace Evtero.Models {
    public class DisplacementModel : BaseTransformModel {
        [Asset]
        public Texture2D DisplacementTexture;
        public float Strength = 0;
    }
}

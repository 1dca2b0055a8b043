/*
 * Data holder for a mask texture marked with the Asset attribute, plus edge and smooth-step values
 * that both default to zero.
 */
using Evtero.Annotations;
using Evtero.Graphics;

namespace Evtero.Models {
    public class EdgeMaskModel : BaseTransformModel {
        [Asset]
        public Texture2D MaskTexture;
        public float Edge = 0;
        public float SmoothStep = 0;
    }
}

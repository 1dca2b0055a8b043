/*
 * Holds a local scissor rectangle and computes its bounding rectangle in world space from a
 * TransformModel. Setting Scissor, or a general change in the transform's world state, marks the
 * model dirty, and Calculate recomputes WorldScissor only then.
 */
namespace Evtero.Models
{
    public class RasterizerModel
    {
        internal Rectangle _scissor;
        public RectangleF WorldScissor;
        public bool ScissorEnable;
        public bool Dirty;
        
        public RasterizerModel()
        {
            // Starts dirty, so the first Calculate always fills WorldScissor.
            Dirty = true;
        }

        public Rectangle Scissor
        {
            get { return _scissor; }
            set
            {
                _scissor = value;
                Dirty = true;
            }
        }

        public void Calculate(TransformModel model)
        {
            // A general world change of the transform forces a recompute even when the scissor
            // itself is unchanged; writes made straight to _scissor do not set Dirty.
            Dirty |= (model.WorldDirty & TransformModel.DirtyFlags.General) != 0;
            if (!Dirty) return;
            RectangleF.BoundingRectangle(ref model.WorldTransform.Position, ref model.WorldTransform.Origin, ref _scissor, ref model.WorldTransform.Transform, out WorldScissor);
            Dirty = false;
        }
    }
}

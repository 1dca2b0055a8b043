/*
 * A transform model whose flags choose what it takes from its parent: rotation, scale, both or
 * neither for the matrix, and optionally the colour. Position always goes through the full parent
 * matrix. These methods hide rather than override the base ones, so a call through a
 * TransformModel reference runs the base version and ignores the flags.
 */
using System;
using Evtero.Utils;

namespace Evtero.Models
{
    [Flags]
    public enum TransformInheritance
    {
        Rotate = 1 << 0,
        Scale = 1 << 1,
        Color = 1 << 2,
    }

    public class TransformInheritanceModel : TransformModel
    {
        private TransformInheritance _flags;

        public TransformInheritance Flags
        {
            get => _flags;
            // Marking General and Color recomputes world position, matrix and colour next pass;
            // the local matrix is not rebuilt, since Transform stays clear.
            set { _flags = value; Dirty |= DirtyFlags.General | DirtyFlags.Color; }
        }

        public void CalculateWorldParams(TransformModel parentModel)
        {
            // The parent's bits are merged in, so a parent change reaches this model and, through
            // WorldDirty, its own children.
            WorldDirty = (byte)(Dirty | parentModel.WorldDirty);

            if (WorldDirty != 0)
            {
                if ((Dirty & DirtyFlags.Transform) != 0)
                {
                    Matrix2D.CreateSkew(ref skew, out transform);
                    Matrix2D.Scale(ref transform, ref scale, out transform);
                    // A rebuilt local matrix forces the world position and matrix to be
                    // recomputed.
                    WorldDirty |= DirtyFlags.General;
                }

                if ((WorldDirty & DirtyFlags.Color) != 0)
                {
                    // Without the Color flag the local colour is used as it is, ignoring the
                    // parent's tint.
                    if ((_flags & TransformInheritance.Color) != 0)
                        Color.Multiply(ref color, ref parentModel.WorldColor, out WorldColor);
                    else
                        WorldColor = color;
                }

                if ((WorldDirty & DirtyFlags.General) != 0)
                {
                    // The world position uses the whole parent matrix whatever the flags are; they
                    // affect only the world matrix below.
                    Vector2D.Subtract(ref position, ref parentModel.WorldTransform.Origin, out WorldTransform.Position);
                    Matrix2D.Multiply(ref parentModel.WorldTransform.Transform, ref WorldTransform.Position, out WorldTransform.Position);
                    Vector2D.Add(ref WorldTransform.Position, ref parentModel.WorldTransform.Position, out WorldTransform.Position);

                    switch (_flags & (TransformInheritance.Rotate | TransformInheritance.Scale))
                    {
                        case TransformInheritance.Rotate:
                            // The parent matrix is scaled by the reciprocals of the extracted A
                            // and D entries, e.g. an A of 2 scales X by 0.5, and then multiplied
                            // with the local matrix.
                            Matrix2D.ExtractScale(ref parentModel.WorldTransform.Transform, out Matrix2D parentTransformInverseScale);
                            Matrix2D.Scale(ref parentModel.WorldTransform.Transform, 1.0f / parentTransformInverseScale.A, 1.0f / parentTransformInverseScale.D, out parentTransformInverseScale);
                            Matrix2D.Multiply(ref parentTransformInverseScale, ref transform, out WorldTransform.Transform);
                            break;

                        case TransformInheritance.Scale:
                            Matrix2D.ExtractScale(ref parentModel.WorldTransform.Transform, out Matrix2D parentTransformScale);
                            // Only the extracted parent scale is combined with the local matrix.
                            Matrix2D.Multiply(ref parentTransformScale, ref transform, out WorldTransform.Transform);
                            break;

                        case TransformInheritance.Rotate | TransformInheritance.Scale:
                            Matrix2D.Multiply(ref parentModel.WorldTransform.Transform, ref transform, out WorldTransform.Transform);
                            break;

                        default:
                            // With neither flag the local matrix is the world matrix, while the
                            // position still follows the parent.
                            WorldTransform.Transform = transform;
                            break;
                    }
                }

                // Dirty is cleared only when something was recalculated, and WorldDirty keeps this
                // pass's bits for the children.
                Dirty = DirtyFlags.None;
            }
        }

        public new void CalculateWorldParams(uint frameId, TransformModel parentModel)
        {
            // Stamps the frame before recalculating.
            FrameId = frameId;
            CalculateWorldParams(parentModel);
        }
    }
}

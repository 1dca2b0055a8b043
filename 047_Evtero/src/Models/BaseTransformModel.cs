/*
 * A lighter transform model with one dirty bit and an enable bit, holding position, scale and skew
 * in radians. Setters mark it dirty; CalculateWorldParams rebuilds the local skew-scale matrix and
 * combines it with a parent TransformModel's world values, so the parent must be calculated first
 * in each pass.
 */
using System;
using Evtero.Utils;

namespace Evtero.Models
{
    [Flags]
    public enum BaseModelFlags
    {
        None = 0,
        /// <summary>
        /// Set when any local value changes and cleared once world values are recalculated.
        /// </summary>
        Dirty = 1 << 0,
        Enable = 1 << 1,
        User = 1 << 2,
        // The names the mask objects and nodes use for "work the world values out again".
        Invalidated = Dirty,
        Recalculate = Dirty,
        RecalculateWorldParams = Dirty
    }

    public class BaseTransformModel : AbstractModel
    {
        /// <summary>
        /// Skew is stored in radians; the public properties read and write degrees.
        /// </summary>
        internal Vector2D position;
        internal Vector2D scale;
        internal Vector2D skew;

        public TransformOrigin2D WorldTransform;
        public BaseModelFlags Flags;

        public BaseTransformModel()
        {
            scale = Vector2D.One;
            // Starting dirty makes the first CalculateWorldParams call compute the world values.
            Flags = BaseModelFlags.Dirty | BaseModelFlags.Enable;
        }

        public bool Dirty
        {
            get => (Flags & BaseModelFlags.Dirty) != 0;
            set
            {
                if (value)
                    Flags |= BaseModelFlags.Dirty;
                else
                    Flags &= ~BaseModelFlags.Dirty;
            }
        }

        public bool Enable
        {
            get => (Flags & BaseModelFlags.Enable) != 0;
            set
            {
                if (value)
                    Flags |= BaseModelFlags.Enable;
                else
                    Flags &= ~BaseModelFlags.Enable;
            }
        }

        public Vector2D Position { get => position; set { position = value; Flags |= BaseModelFlags.Dirty; } }
        public Vector2D Origin { get => WorldTransform.Origin; set { WorldTransform.Origin = value; Flags |= BaseModelFlags.Dirty; } }
        public Vector2D Scale { get => scale; set { scale = value; Flags |= BaseModelFlags.Dirty; } }

        public float Angle
        {
            // An angle exists only when both skew values match: skew (0.5, 0.5) radians reads
            // about 28.65 degrees, (0.1, 0.2) reads 0.
            get => skew.X != skew.Y ? 0.0f : MathHelper.ToDegrees(skew.X);
            set { float a = MathHelper.ToRadians(value); skew.X = a; skew.Y = a; Flags |= BaseModelFlags.Dirty; }
        }
        public Vector2D Skew
        {
            get { Vector2D skewInDegrees; Vector2D.ToDegrees(ref skew, out skewInDegrees); return skewInDegrees; }
            set { Vector2D.ToRadians(ref value, out skew); Flags |= BaseModelFlags.Dirty; }
        }

        public void CalculateWorldParams(TransformModel parentModel)
        {
            // The non-short-circuit or evaluates both tests; a parent whose last pass changed
            // anything forces this model to recalculate.
            if ((Flags & BaseModelFlags.Dirty) != 0 | parentModel.WorldDirty != 0)
            {
                Flags &= ~BaseModelFlags.Dirty;
                Matrix2D.CreateSkew(skew.X, skew.Y, out WorldTransform.Transform);
                Matrix2D.Scale(ref WorldTransform.Transform, ref scale, out WorldTransform.Transform);
                // Position is taken relative to the parent's origin, run through the parent
                // matrix, then offset by the parent's world position: with origin (10, 0), a
                // parent scale of 2 and world position (100, 100), a local (15, 5) becomes (5, 5),
                // (10, 10), then (110, 110).
                Vector2D.Subtract(ref position, ref parentModel.WorldTransform.Origin, out WorldTransform.Position);
                Matrix2D.Multiply(ref parentModel.WorldTransform.Transform, ref WorldTransform.Position, out WorldTransform.Position);
                Vector2D.Add(ref WorldTransform.Position, ref parentModel.WorldTransform.Position, out WorldTransform.Position);
                // The world matrix is the parent's world matrix times the local one.
                Matrix2D.Multiply(ref parentModel.WorldTransform.Transform, ref WorldTransform.Transform, out WorldTransform.Transform);
            }
        }
    }
}

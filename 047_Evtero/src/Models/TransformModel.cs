/*
 * A node in a 2D transform hierarchy: setters change local position, scale, skew in radians and
 * colour and set Dirty bits, and a CalculateWorldParams call turns them into world position,
 * matrix and colour. WorldDirty records what changed in that pass and is merged into each child's
 * check, so parents must be calculated before their children. Origin lives in WorldTransform and
 * is subtracted from each child's position. Identity serves as a neutral parent.
 */
using Evtero.Utils;

namespace Evtero.Models
{
    public class TransformModel : AbstractModel
    {
        /// <summary>
        /// General covers position and origin, Transform the local skew and scale matrix, and Color
        /// the tint; All is 7.
        /// </summary>
        public static class DirtyFlags
        {
            public const byte None = 0;
            public const byte General = 1;
            public const byte Transform = 2;
            public const byte Color = 4;
            public const byte All = General | Transform | Color;
        }

        /// <summary>
        /// The Transform dirty bit under the name the IK bone code tests.
        /// </summary>
        public const byte FlagTransform = DirtyFlags.Transform;

        /// <summary>
        /// Built once with both dirty bytes cleared, so as a parent it never makes a child
        /// recalculate.
        /// </summary>
        public static readonly TransformModel Identity = CreateIdentityModel();

        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.TransformModelTypeInt;

        internal Vector2D position;
        internal Vector2D scale;
        internal Vector2D skew;
        internal Color color;
        /// <summary>
        /// Cached local matrix made from skew then scale; rebuilt only when the Transform bit is
        /// set.
        /// </summary>
        internal Matrix2D transform;

        public TransformOrigin2D WorldTransform;
        public Vector2D WorldPosition => WorldTransform.Position;
        public Color WorldColor;
        /// <summary>
        /// Dirty holds local changes since the last calculation; WorldDirty holds what the last
        /// calculation changed, for children to read.
        /// </summary>
        public byte Dirty, WorldDirty;

        protected static TransformModel CreateIdentityModel()
        {
            TransformModel model = new TransformModel();
            // The root calculation copies the defaults to world values, giving an identity world
            // transform.
            model.CalculateWorldParams();
            model.Dirty = 0;
            model.WorldDirty = 0;

            return model;
        }

        public TransformModel()
        {
            color = Color.White;
            scale = Vector2D.One;
            Dirty = DirtyFlags.All;
        }

        /// <summary>
        /// Local and world values are copied, but everything is marked dirty so the copy
        /// recalculates on its next pass.
        /// </summary>
        public TransformModel(TransformModel model)
        {
            position = model.position;
            scale = model.scale;
            skew = model.skew;
            color = model.color;
            transform = model.transform;

            WorldTransform = model.WorldTransform;
            WorldColor = model.WorldColor;

            Dirty = DirtyFlags.All;
        }

        public Vector2D Position { get => position; set { position = value; Dirty |= DirtyFlags.General; } }
        public float PositionX { get => position.X; set { position.X = value; Dirty |= DirtyFlags.General; } }
        public float PositionY { get => position.Y; set { position.Y = value; Dirty |= DirtyFlags.General; } }
        /// <summary>
        /// Moving the origin shifts where children are placed, so it marks General, not Transform.
        /// </summary>
        public Vector2D Origin { get => WorldTransform.Origin; set { WorldTransform.Origin = value; Dirty |= DirtyFlags.General; } }

        public Vector2D Scale { get => scale; set { scale = value; Dirty |= DirtyFlags.Transform; } }
        public float ScaleX { get => scale.X; set { scale.X = value; Dirty |= DirtyFlags.Transform; } }
        public float ScaleY { get => scale.Y; set { scale.Y = value; Dirty |= DirtyFlags.Transform; } }

        public Color Color { get => color; set { color = value; Dirty |= DirtyFlags.Color; } }
        public byte ColorR { get => color.R; set { color.R = value; Dirty |= DirtyFlags.Color; } }
        public byte ColorG { get => color.G; set { color.G = value; Dirty |= DirtyFlags.Color; } }
        public byte ColorB { get => color.B; set { color.B = value; Dirty |= DirtyFlags.Color; } }
        public byte ColorA { get => color.A; set { color.A = value; Dirty |= DirtyFlags.Color; } }

        public float Angle
        {
            // Reads 0 unless both skew angles match, so after SkewX and SkewY differ the angle is
            // not recoverable here.
            get => skew.X != skew.Y ? 0.0f : MathHelper.ToDegrees(skew.X);
            set { float a = MathHelper.ToRadians(value); skew.X = a; skew.Y = a; Dirty |= DirtyFlags.Transform; }
        }
        public float AngleInRadians
        {
            get => skew.X != skew.Y ? 0.0f : skew.X;
            set { skew.X = value; skew.Y = value; Dirty |= DirtyFlags.Transform; }
        }
        public Vector2D Skew
        {
            get { Vector2D skewInDegrees; Vector2D.ToDegrees(ref skew, out skewInDegrees); return skewInDegrees; }
            set { Vector2D.ToRadians(ref value, out skew); Dirty |= DirtyFlags.Transform; }
        }
        public float SkewX { get => MathHelper.ToDegrees(skew.X); set { skew.X = MathHelper.ToRadians(value); Dirty |= DirtyFlags.Transform; } }
        public float SkewY { get => MathHelper.ToDegrees(skew.Y); set { skew.Y = MathHelper.ToRadians(value); Dirty |= DirtyFlags.Transform; } }

        /// <summary>
        /// Uses the world transform from the last calculation, so results lag until
        /// CalculateWorldParams runs.
        /// </summary>
        public Vector2D TransformVector(in Vector2D vector)
        {
            Vector2D result;
            TransformOrigin2D.TransformVector(ref WorldTransform, in vector, out result);
            return result;
        }

        public Vector2D InvertTransformVector(in Vector2D vector)
        {
            Vector2D result;
            TransformOrigin2D.InvertTransformVector(ref WorldTransform, in vector, out result);
            return result;
        }

        public void TransformVector(in Vector2D vector, out Vector2D result) => TransformOrigin2D.TransformVector(ref WorldTransform, in vector, out result);
        public void InvertTransformVector(in Vector2D vector, out Vector2D result) => TransformOrigin2D.InvertTransformVector(ref WorldTransform, in vector, out result);

        /// <summary>
        /// Root version: with any dirty bit, world values equal the local ones; the origin is left
        /// as set.
        /// </summary>
        public void CalculateWorldParams()
        {
            WorldDirty = Dirty;

            if (WorldDirty != 0)
            {
                if ((Dirty & DirtyFlags.Transform) != 0)
                {
                    Matrix2D.CreateSkew(ref skew, out transform);
                    Matrix2D.Scale(ref transform, ref scale, out transform);
                    // A new local matrix changes where children land, so General is added for
                    // them.
                    WorldDirty |= DirtyFlags.General;
                }

                WorldTransform.Position = position;
                WorldColor = color;
                WorldTransform.Transform = transform;
                Dirty = DirtyFlags.None;
            }
        }

        /// <summary>
        /// Rebuilds only the local matrix; moving the bit from Transform to General keeps the next
        /// world pass updating position and matrix without a second rebuild, e.g. Dirty 2 becomes
        /// 1.
        /// </summary>
        public void CalculateLocalTransform()
        {
            if ((Dirty & DirtyFlags.Transform) != 0)
            {
                Matrix2D.CreateSkew(ref skew, out transform);
                Matrix2D.Scale(ref transform, ref scale, out transform);
                // The complement of 2 is the int -3; the unchecked cast keeps its low byte, 253.
                Dirty &= unchecked((byte)~DirtyFlags.Transform);
                Dirty |= DirtyFlags.General;
            }
        }

        public void CalculateWorldParams(TransformModel parentModel)
        {
            // E.g. a parent that changed only its colour gives WorldDirty 4 here, so only
            // WorldColor is recomputed below.
            WorldDirty = (byte)(Dirty | parentModel.WorldDirty);

            if (WorldDirty != 0)
            {
                if ((Dirty & DirtyFlags.Transform) != 0)
                {
                    Matrix2D.CreateSkew(ref skew, out transform);
                    Matrix2D.Scale(ref transform, ref scale, out transform);
                    WorldDirty |= DirtyFlags.General;
                }

                // The local colour is tinted by the parent's world colour.
                if ((WorldDirty & DirtyFlags.Color) != 0)
                    Color.Multiply(ref color, ref parentModel.WorldColor, out WorldColor);

                if ((WorldDirty & DirtyFlags.General) != 0)
                {
                    // Position relative to the parent origin, transformed by the parent matrix,
                    // then offset: origin (0, 0), a parent scale of 2 and world position (50, 0)
                    // turn (3, 4) into (6, 8), then (56, 8).
                    Vector2D.Subtract(ref position, ref parentModel.WorldTransform.Origin, out WorldTransform.Position);
                    Matrix2D.Multiply(ref parentModel.WorldTransform.Transform, ref WorldTransform.Position, out WorldTransform.Position);
                    Vector2D.Add(ref WorldTransform.Position, ref parentModel.WorldTransform.Position, out WorldTransform.Position);
                    // The world matrix is the parent's world matrix times the local one.
                    Matrix2D.Multiply(ref parentModel.WorldTransform.Transform, ref transform, out WorldTransform.Transform);
                }

                Dirty = DirtyFlags.None;
            }
        }

        public void CalculateWorldParams(uint frameId, TransformModel parentModel)
        {
            // Stamps the frame id before the parent-relative calculation.
            FrameId = frameId;
            CalculateWorldParams(parentModel);
        }
    }
}

/*
 * Holds a 3D object's position, origin, scale and rotation, builds a local 4x4 matrix from them
 * and combines it with a parent's world matrix. The setters record what changed in Dirty.
 * CalculateWorldParams rebuilds only what is dirty and stores the combined flags in WorldDirty,
 * which children read to decide whether their own world matrix must follow. A parent's
 * CalculateWorldParams therefore has to run before its children's in each pass.
 */
namespace Evtero.Models
{
    public class Transform3DModel : AbstractModel
    {
        /// <summary>
        /// Computed once with zero angle, unit scale and zero position, then its flags are cleared
        /// so that models computed against it never see it as changed.
        /// </summary>
        public static readonly Transform3DModel Identity = CreateIdentityModel();

        internal Vector3D position;
        internal Vector3D origin;
        internal Vector3D scale;
        internal Vector3D angle;
        internal Matrix4D transform;
        internal Matrix4D worldTransform;

        /// <summary>
        /// DirtyFlags bits: General means component values changed and the local matrix must be
        /// rebuilt; Transform means the matrix was assigned directly.
        /// </summary>
        public byte Dirty;
        /// <summary>
        /// Flags from the last recompute, including the parent's, for children to combine with
        /// their own.
        /// </summary>
        public byte WorldDirty;

        protected static Transform3DModel CreateIdentityModel()
        {
            var transformModel = new Transform3DModel();
            transformModel.CalculateWorldParams();
            transformModel.Dirty = DirtyFlags.None;
            transformModel.WorldDirty = DirtyFlags.None;
            return transformModel;
        }

        public Transform3DModel()
        {
            // Scale defaults to one so a new model is not collapsed to a point, and all flags
            // start set so the first calculation builds both matrices.
            scale = Vector3D.One;
            Dirty = DirtyFlags.All;
        }

        public Vector3D Position
        {
            get { return position; }
            set
            {
                position = value;
                Dirty |= DirtyFlags.General;
            }
        }

        public Vector3D Origin
        {
            get { return origin; }
            set
            {
                origin = value;
                Dirty |= DirtyFlags.General;
            }
        }

        public Vector3D Scale
        {
            get { return scale; }
            set
            {
                scale = value;
                Dirty |= DirtyFlags.General;
            }
        }

        public Vector3D Angle
        {
            // Stored in radians and converted here, so Angle works in degrees while AngleInRadians
            // reads and writes the stored value.
            get { Vector3D temp; Vector3D.ToDegrees(ref angle, out temp); return temp; }
            set
            {
                Vector3D.ToRadians(ref value, out angle);
                Dirty |= DirtyFlags.General;
            }
        }

        public Vector3D AngleInRadians
        {
            get { return angle; }
            set
            {
                angle = value;
                Dirty |= DirtyFlags.General;
            }
        }

        public Matrix4D Transform
        {
            get { return transform; }
            set
            {
                transform = value;
                // Replaces the flags rather than ORing them, dropping any pending General so the
                // assigned matrix is not overwritten by a rebuild from the components; a later
                // component setter rebuilds it again.
                Dirty = DirtyFlags.Transform;
            }
        }

        public Matrix4D WorldTransform
        {
            get { return worldTransform; }
        }

        public static class DirtyFlags
        {
            public const byte None = 0x00, General = 0x01, Transform = 0x02, All = 0x03;
        }

        /// <summary>
        /// Root version: the world matrix equals the local matrix, which is rebuilt only for
        /// General, keeping a directly assigned matrix.
        /// </summary>
        public void CalculateWorldParams()
        {
            // Copied before the check so children see this pass's changes; when nothing is dirty,
            // WorldDirty becomes None.
            WorldDirty = Dirty;

            if (WorldDirty != DirtyFlags.None)
            {
                Vector3D v;
            
                if ((Dirty & DirtyFlags.General) != 0)
                {
                    // Rotation and scale come first, then the translation is set to position plus
                    // the transformed negated origin, so the origin point lands on position.
                    // Example with no rotation, scale 2, origin (1,0,0) and position (5,0,0):
                    // -origin maps to (-2,0,0), the translation is (3,0,0), and the origin maps to
                    // 2 + 3 = 5.
                    Matrix4D.CreateFromRotationXYZ(ref angle, out transform);
                    Matrix4D.Scale(ref transform, scale.X, scale.Y, scale.Z, out transform);

                    Vector3D.Negate(ref origin, out v);
                    Matrix4D.Transform(ref v, ref transform, out v);
                    Vector3D.Add(ref v, ref position, out v);
                    Matrix4D.SetTranslation(ref v, ref transform);
                }

                // The root's world matrix is its local matrix, so a Transform-only change just
                // copies the assigned matrix.
                worldTransform = transform;

                Dirty = DirtyFlags.None;
            }
        }

        public void CalculateWorldParams(Transform3DModel parentModel)
        {
            // A parent change alone forces the world matrix to be recombined even when the local
            // matrix is unchanged.
            WorldDirty = (byte)(Dirty | parentModel.WorldDirty);

            if (WorldDirty != DirtyFlags.None)
            { 
                Vector3D v;
                if ((Dirty & DirtyFlags.General) != 0)
                {
                    Matrix4D.CreateFromRotationXYZ(ref angle, out transform);
                    Matrix4D.Scale(ref transform, scale.X, scale.Y, scale.Z, out transform);

                    Vector3D.Negate(ref origin, out v);
                    Matrix4D.Transform(ref v, ref transform, out v);
                    Vector3D.Add(ref v, ref position, out v);
                    Matrix4D.SetTranslation(ref v, ref transform);
                }

                // Local matrix times the parent's world matrix; the parent must already be
                // computed in this pass.
                Matrix4D.Multiply4X3(ref transform, ref parentModel.worldTransform, out worldTransform);                
                Dirty = DirtyFlags.None;
            }
        }
    }
}

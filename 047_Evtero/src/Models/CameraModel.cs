/*
 * Holds camera parameters whose setters mark Dirty, and Calculate rebuilds WorldPosition, View and
 * Projection only when Dirty is set or the attached transform reports a world change. Fov is
 * stored in radians but the Fov property reads and writes degrees, while FovInRadians uses the
 * stored value directly. DirectionModel and TargetModel write Target and Up through these setters,
 * so running them before Calculate lets the new orientation appear in the same pass.
 */
using Evtero.Utils;

namespace Evtero.Models
{
    public class CameraModel : AbstractModel
    {
        /// <summary>
        /// Source of the camera position; a nonzero WorldDirty on it also forces Calculate to
        /// rebuild.
        /// </summary>
        internal readonly Transform3DModel _transform3DModel;
        internal Vector3D target;
        internal Vector3D up;
        internal float fov;
        internal float near;
        internal float far;
        internal float aspect;
        public Vector3D WorldPosition;
        public Matrix4D View;
        public Matrix4D Projection;
        public bool Dirty;

        public CameraModel(Transform3DModel transform3DModel)
        {
            _transform3DModel = transform3DModel;
            up = Vector3D.Up;
            Dirty = true;
        }

        public Vector3D Target
        {
            get => target;
            set
            {
                target = value;
                Dirty = true;
            }
        }

        public Vector3D Up
        {
            get => up;
            set
            {
                up = value;
                Dirty = true;
            }
        }

        /// <summary>
        /// Degrees view of the stored radians; setting 90 stores about 1.571.
        /// </summary>
        public float Fov
        {
            get => MathHelper.ToDegrees(fov);
            set
            {
                fov = MathHelper.ToRadians(value);
                Dirty = true;
            }
        }

        public float FovInRadians
        {
            get => fov;
            set
            {
                fov = value;
                Dirty = true;
            }
        }

        public float Near
        {
            get => near;
            set
            {
                near = value;
                Dirty = true;
            }
        }

        public float Far
        {
            get => far;
            set
            {
                far = value;
                Dirty = true;
            }
        }

        internal float Aspect
        {
            get => aspect;
            set
            {
                aspect = value;
                Dirty = true;
            }
        }

        public void Calculate()
        {
            // Only Dirty is cleared here; the transform's WorldDirty is left as it is.
            if (Dirty || _transform3DModel.WorldDirty != 0)
            {
                Matrix4D.GetTranslation(ref _transform3DModel.worldTransform, out WorldPosition);
                Matrix4D.CreateLookAt(ref WorldPosition, ref target, ref up, out View);
                Matrix4D.CreatePerspectiveFieldOfView(fov, aspect, near, far, out Projection);
                Dirty = false;
            }
        }
    }
}

/*
 * Aims a camera from a direction given in its transform's local space: on a change, world Up
 * rotated by the transform becomes the camera's up and the direction transformed by it becomes the
 * target. Values go through the camera setters only when they differ, so the camera is marked
 * Dirty only on real change; run this before CameraModel.Calculate.
 */
namespace Evtero.Models
{
    public class DirectionModel : AbstractModel
    {
        internal Vector3D direction;
        private readonly CameraModel _cameraModel;
        /// <summary>
        /// Starts false, so until Direction is set only a transform change triggers Calculate.
        /// </summary>
        public bool Dirty;

        public DirectionModel(CameraModel cameraModel)
        {
            _cameraModel = cameraModel;
        }

        public Vector3D Direction
        {
            get => direction;
            set
            {
                direction = value;
                Dirty = true;
            }
        }

        public void Calculate()
        {
            Vector3D targetDirection = default;
            if (Dirty || _cameraModel._transform3DModel.WorldDirty != 0)
            {
                Vector3D cameraUp = default;
                Matrix4D.Rotate(ref Vector3D.Up, ref _cameraModel._transform3DModel.worldTransform, out cameraUp);
                if (!Vector3D.Equals(ref cameraUp, ref _cameraModel.up))
                {
                    _cameraModel.Up = cameraUp;
                }

                Matrix4D.Transform(ref direction, ref _cameraModel._transform3DModel.worldTransform, out targetDirection);
                if (!Vector3D.Equals(ref targetDirection, ref _cameraModel.target))
                {
                    _cameraModel.Target = targetDirection;
                }

                Dirty = false;
            }
        }
    }
}

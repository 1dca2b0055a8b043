/*
 * Points a camera at another transform's world translation whenever that transform's WorldDirty is
 * nonzero, setting Target only when it differs so the camera is not marked Dirty needlessly.
 */
namespace Evtero.Models
{
    public class TargetModel : AbstractModel
    {
        private readonly CameraModel _cameraModel;

        public TargetModel(CameraModel cameraModel)
        {
            _cameraModel = cameraModel;
        }

        public void Calculate(Transform3DModel targetModel)
        {
            Vector3D position = default;
            if (targetModel.WorldDirty != 0)
            {
                Matrix4D.GetTranslation(ref targetModel.worldTransform, out position);
                if (!Vector3D.Equals(ref position, ref _cameraModel.target))
                {
                    _cameraModel.Target = position;
                }
            }
        }
    }
}

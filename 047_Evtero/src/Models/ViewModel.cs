/*
 * Holds a 2D view transform, an ambient colour and a camera, and builds a projection from them.
 */
namespace Evtero.Models
{
    public class ViewModel : AbstractModel
    {
        public static readonly int IntType = ModelsRegistrator3D.DefaultModelsRegistrator.ViewModelIntType;

        public Matrix2D Transform = Matrix2D.Identity;
        public ColorF AmbientColor;
        public CameraModel CameraModel;

        public void CalculateProjection(out Matrix4D projection)
        {
            // CameraModel must be set; the 2D transform is combined with the camera projection
            // first, then the view matrix is multiplied in front.
            Matrix4D.Multiply2X4(ref Transform, ref CameraModel.Projection, out projection);
            Matrix4D.Multiply(ref CameraModel.View, ref projection, out projection);
        }
    }
}

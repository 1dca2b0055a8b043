/*
 * Model and model-view matrices plus the eye position for 3D shaders.
 */
namespace Evtero.Graphics
{
    public struct MveParameters
    {
        public Matrix4D Model;
        public Matrix4D ModelView;
        public Vector3D EyePosition;
    }
}

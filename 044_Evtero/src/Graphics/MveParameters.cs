namespace Evtero.Graphics
{
    public struct MveParameters
    {
        public Matrix4D Model;
        public Vector3D EyePosition;
    }
}

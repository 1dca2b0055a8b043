/*
 * Parameter block for a 3D program: matrices and eye position, five light positions, one light
 * direction and a material.
 */
namespace Evtero.Graphics
{
    public struct Default3DMultiLightParameters
    {
        public MveParameters MveParameters;
        public Vector3D Position1;
        public Vector3D Position2;
        public Vector3D Position3;
        public Vector3D Position4;
        public Vector3D Position5;
        public Vector3D Direction;
        public MaterialParameters Material;
    }
}

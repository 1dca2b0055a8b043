/*
 * Projection kinds; default(ProjectionMode) is Orthogonal, value 0.
 */
namespace Evtero.Graphics.States
{
    public enum ProjectionMode
    {
        Orthogonal,

        Orthogonal3D,

        Perspective,

        PerspectiveFieldOfView
    }
}

/*
 * Extends the 3D effect with five point-light positions and one direction, each set by ref
 * Vector3D.
 */
namespace Evtero.Graphics.Effects
{
    public interface IMultiLight : IEffect3D
    {
        void SetPoint1(ref Vector3D position);

        void SetPoint2(ref Vector3D position);

        void SetPoint3(ref Vector3D position);

        void SetPoint4(ref Vector3D position);

        void SetPoint5(ref Vector3D position);

        void SetDirection(ref Vector3D direction);
    }
}

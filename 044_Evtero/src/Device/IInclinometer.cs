/*
 * Orientation sensor giving two attitude vectors, one oriented, with Start and Stop controls.
 */
namespace Evtero.Device
{
    public interface IInclinometer
    {
        Vector3D OrientedAttitude { get; }
        Vector3D Attitude { get; }
        void Start();
        void Stop();
    }
}

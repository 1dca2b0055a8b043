/*
 * Accelerometer sensor with an acceleration vector and Start and Stop controls.
 */
namespace Evtero.Device
{
    public interface IAccelerometer
    {
        Vector3D Acceleration { get; }
        void Start();
        void Stop();
    }
}

/*
 * Accelerometer that always reports zero acceleration; Start and Stop do nothing.
 */
namespace Evtero.Device.NullDevice
{
    public class NullAccelerometer : IAccelerometer
    {
        public Vector3D Acceleration => Vector3D.Zero;

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}

/*
 * Inclinometer that always reports zero attitude, so OrientedAttitude is zero in every
 * orientation; Start, Stop and Dispose do nothing at all.
 */
using Evtero.Platform;

namespace Evtero.Device.NullDevice
{
    public class NullInclinometer : AbstractInclinometer
    {
        public NullInclinometer(IGameView gameView) : base(gameView)
        {
        }

        protected override void Dispose(bool disposing)
        {
        }

        public override Vector3D Attitude => Vector3D.Zero;

        public override void Start()
        {
        }

        public override void Stop()
        {
        }
    }
}

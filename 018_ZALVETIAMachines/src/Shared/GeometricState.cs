using Evtero;

namespace ZALVETIA.Machines.Shared
{
    /// <summary>
    /// Where a scene object stood (its transform's position, origin, scale, angle and skew), kept by
    /// Utils.BackupState to put it back with Utils.RestoreState after animations have moved it.
    /// </summary>
    public class GeometricState
    {
        public Vector2D Position { get; set; }

        public Vector2D Origin { get; set; }

        public Vector2D Scale { get; set; }

        public float Angle { get; set; }

        public Vector2D Skew { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// One wheel of a wheel bonus: its timings (ms), the sectors it has, how a sector's icon
    /// is shown (StateGetter) and, once it spins, its controller.
    /// </summary>
    public class WheelInfo
    {
        public int Index { get; set; }

        public int SectorsCount { get; set; }

        public int StartDuration { get; set; }

        public int StopDuration { get; set; }

        public int RotationDuration { get; set; }

        public float RotationFrequency { get; set; }

        public Func<long, string> StateGetter { get; set; }

        public Action<int> SectorChanged { get; set; }

        public IWheelController Controller { get; set; }

        public Dictionary<string, object> Properties { get; set; }
    }

    /// <summary>Spins a wheel and stops it on a sector, telling each sector passed and the stop.</summary>
    public interface IWheelController : IDisposable
    {
        event Action WheelStopped;

        event Action<int> SectorChanged;

        void Start(int startDuration, float rotationFrequency);

        void Stop(int sector, int stopDuration, out int delay);
    }
}

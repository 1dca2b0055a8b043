namespace ZALVETIA.Machines.Shared.Slot.Wheel
{
    using Newtonsoft.Json.Linq;
    using ZALVETIA.Machines.Slot.Wheel;

    /// <summary>
    /// A wheel's timings as a machine's config gives them (milliseconds), its speed and its sectors' count; the
    /// wheel framework's names for them (IWheelConfig) are the same values.
    /// </summary>
    public class WheelConfig : IWheelConfig
    {
        /// <summary>Time to reach full speed.</summary>
        public int StartDuration { get; set; }

        /// <summary>Time to slow down onto the stop sector.</summary>
        public int StopDuration { get; set; }

        /// <summary>Time spun at full speed.</summary>
        public int RotationDuration { get; set; }

        /// <summary>Turns a second at full speed.</summary>
        public float RotationFrequency { get; set; }

        /// <summary>Sectors on the wheel.</summary>
        public int SectorsCount { get; set; }

        public int AccelerateDuration { get => StartDuration; set => StartDuration = value; }

        public int DecelerateDuration { get => StopDuration; set => StopDuration = value; }

        public float RotationsPerSecond { get => RotationFrequency; set => RotationFrequency = value; }

        public WheelDirection Direction { get; set; }

        /// <summary>Turns the wheel makes at least once told where to stop.</summary>
        public float StopDistance { get; set; }

        /// <summary>Reads the values under their own names; an absent one stays 0.</summary>
        public void Load(JObject json)
        {
            StartDuration = json.Value<int?>(nameof(StartDuration)) ?? 0;
            StopDuration = json.Value<int?>(nameof(StopDuration)) ?? 0;
            RotationDuration = json.Value<int?>(nameof(RotationDuration)) ?? 0;
            RotationFrequency = json.Value<float?>(nameof(RotationFrequency)) ?? 0f;
            SectorsCount = json.Value<int?>(nameof(SectorsCount)) ?? 0;
        }
    }
}

/*
 * Holds the tuning values for the Slot421 bonus wheel as settable properties behind IWheelConfig,
 * so a wheel implementation can read them through that interface. The values fall into timing
 * durations stored as ints, per-second rates stored as floats, an angle range, stop and
 * deceleration settings, and the list of sectors on the wheel.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;

public class Slot421WheelConfig : IWheelConfig
{
    public int AccelerateDuration { get; set; }
    public int RotationDuration { get; set; }
    public int DecelerateDuration { get; set; }
    public int Stopping1To2Duration { get; set; }
    public int Stopping2To3Duration { get; set; }
    public int Stopping3ToAnticipationDuration { get; set; }
    public int StopDuration { get; set; }
    
    public float IdleRotationsPerSecond { get; set; }
    public float RotationsPerSecond { get; set; }
    public float StoppingPhase1PerSecond { get; set; }
    public float StoppingPhase2PerSecond { get; set; }
    public float StoppingPhase3PerSecond { get; set; }
    public float AnticipationPerSecond { get; set; }
    
    
    public int MinAngle { get; set; }
    public int MaxAngle { get; set; }

    public float StopDistance { get; set; }
    public WheelDirection Direction { get; set; }
    public float DecelerationFactor { get; set; }
    public int PreIdleAccelerateDuration { get; set; }
    /// <summary>
    /// One entry per wheel sector, each tying a server id and a sector id to a prize type.
    /// </summary>
    public IList<Slot421WheelSectorItem> WheelSectors { get; set; }
    public int IdleTime { get; set; }
}

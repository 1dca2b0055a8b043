namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>The names of a wheel's nodes in its scene.</summary>
    public interface IWheelNameConvention
    {
        /// <summary>The node that turns.</summary>
        string WheelName { get; }

        /// <summary>A sector's node; {0} takes the sector's number.</summary>
        string WheelSectorPattern { get; }

        /// <summary>The text node in a sector's node.</summary>
        string WheelSectorTextName { get; }

        /// <summary>The state a won sector's node goes to.</summary>
        string WheelSectorWinStateName { get; }
    }
}

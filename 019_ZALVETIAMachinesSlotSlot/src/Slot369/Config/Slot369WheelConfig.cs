namespace ZALVETIA.Machines.Slot.Slot.Slot369.Config
{
    /// <summary>The bonus wheel's scene node and how long the footer counts up its win (defaults invented).</summary>
    public class Slot369WheelConfig
    {
        public string WheelNodeId { get; set; } = "wheel";

        public int WinCountDuration { get; set; } = 1000;
    }
}

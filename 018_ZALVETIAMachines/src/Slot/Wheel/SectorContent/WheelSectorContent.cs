/*
 * Holds a sector's prize kind and amount as plain settable values; both win calls finish at once
 * with a completed task, so awaiting them never waits.
 */
namespace ZALVETIA.Machines.Slot.Wheel.SectorContent
{
    using System.Threading.Tasks;

    /// <summary>A sector's prize alone, with no view: its win shows nothing.</summary>
    public class WheelSectorContent : IWheelSectorContent
    {
        public WheelSectorContent(int contentType, long winAmount)
        {
            ContentType = contentType;
            WinAmount = winAmount;
        }

        public int ContentType { get; set; }

        public long WinAmount { get; set; }

        public Task TriggerWinAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The state passed in is ignored.
        /// </summary>
        public Task SetJackpotWinStateAsync(int state)
        {
            return Task.CompletedTask;
        }
    }
}

namespace ZALVETIA.Machines.Slot.Wheel.SectorContent
{
    using System.Threading.Tasks;

    /// <summary>What a wheel's sector holds: its kind of prize and its amount; a sector with a view shows its win.</summary>
    public interface IWheelSectorContent
    {
        int ContentType { get; set; }

        long WinAmount { get; set; }

        Task TriggerWinAsync();

        Task SetJackpotWinStateAsync(int state);
    }
}

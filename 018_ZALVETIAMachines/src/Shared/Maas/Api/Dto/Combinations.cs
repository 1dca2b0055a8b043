namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// A route's winning combinations; the reel count is set by the client before the win lines are built.
    /// </summary>
    public class Combinations
    {
        public WinLinesPayload Payload { get; set; }

        public int ReelCount { get; set; }
    }
}

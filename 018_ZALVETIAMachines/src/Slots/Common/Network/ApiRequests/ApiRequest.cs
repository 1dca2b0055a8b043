namespace Slots.Common.Network.ApiRequests
{
    /// <summary>Values a machine request carries to the server.</summary>
    public class ApiRequest
    {
        /// <summary>The outcome a test build may ask the server to force on the next spin.</summary>
        public enum Cheat
        {
            None,
            NoCheat,
            FALSE,
            Line,
            Scatter,
            Wild,
            Bonus,
            FreeSpin,
            NoLoss,
            BIG_FREE_SPIN,
            Respin,
            Round6,
            Slot30_64FS,
            SubWin,
            SubBigWin,
            SubBonus,
            SubFreeSpins
        }
    }
}

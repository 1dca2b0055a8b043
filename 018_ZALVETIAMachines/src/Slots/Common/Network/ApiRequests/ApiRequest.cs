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

        /// <summary>
        /// The cheats a MAAS machine's reels may ask for (their names as the machine's cheats config lists them): the
        /// default one, the re-spin one as the config names it, and the one sent while re-spins are left.
        /// </summary>
        public enum MaasCheat
        {
            Default,
            ReSpin,
            ReSpinCheat
        }
    }
}

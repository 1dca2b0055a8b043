using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Common.Denomination
{
    /// <summary>The denomination (tier, from 1) a response was played at, of a slot whose bets come in denominations.</summary>
    public interface IDenominationHelper
    {
        /// <summary>What a response not played at a denomination gives.</summary>
        int UndefinedDenomination { get; }

        int GetLastDenomination(SpinResponse response);
    }
}

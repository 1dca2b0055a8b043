using System;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>Asks the game server for the game's whole state again (a feature's outcome that the spin did not carry).</summary>
    public interface IStateRequestHelper
    {
        /// <summary>Raised with the state's spin as it arrives.</summary>
        event Action<SpinResponse> StateReceived;

        /// <summary>The state's spin, or null where the server could not be asked.</summary>
        Task<SpinResponse> GetStateAsync();
    }
}

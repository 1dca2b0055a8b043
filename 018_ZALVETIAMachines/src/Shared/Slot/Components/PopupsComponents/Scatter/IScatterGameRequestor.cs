using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter
{
    /// <summary>Sends a scatter (mini game) pick to the game server and gives its answer.</summary>
    public interface IScatterGameRequestor
    {
        Task<ScatterResponse> SendScatterRequestAsync(int selection = 0);
    }

    /// <summary>The scatter request of the slot's load context (the game's own request to the server).</summary>
    public class ScatterGameRequestor : IScatterGameRequestor
    {
        private readonly ScatterGameRequestAsync _request;

        public ScatterGameRequestor(ScatterGameRequestAsync request)
        {
            _request = request;
        }

        public Task<ScatterResponse> SendScatterRequestAsync(int selection = 0)
        {
            return _request(selection);
        }
    }
}

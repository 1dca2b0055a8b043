using ZALVETIA.Machines.Core.ReelNetAPI;
using CommonStartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>
    /// The machine's start answer: as the server's common start response (Current, its game features, user
    /// level and status) and as the engine's start response (Response, its spin response and paytable).
    /// </summary>
    public interface IStartGameResponseProvider : IResponseProvider<CommonStartGameResponse>
    {
        StartGameResponse Response { get; }
    }
}

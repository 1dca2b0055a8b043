using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot163
{
    /// <summary>
    /// Machine 163's requests to the server that its bonus start, chest and monster book share: the game's state,
    /// asked again while the request fails, as the reels engine's start answer.
    /// </summary>
    public class Slot163RequestHelperComponent : SlotComponent
    {
        public async Task<StartGameResponse> GetStartGameResponseAsync()
        {
            var state = await MachineEnvironment.RequestFacade.CallAndRepeatWhileFails(
                () => MachineEnvironment.GameService.StateAsync(MachineEnvironment.GameInfo.gameSubTypeId));
            return state == null
                ? null
                : MachineEnvironment.ResponseConverter.Convert<Slots.Common.API.Model.Machine.StartGameResponse, StartGameResponse>(state);
        }
    }
}

// ReSharper disable once RedundantUsingDirective
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93StartGameRequestorComponent : StartGameRequestorComponent
    {
        protected override void ProcessStartGameResponse(ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse response)
        {
            // Every WinBanana in the initial reels becomes WinBar before the base processes the
            // response, so the initial reels never show WinBanana.
            for (int i = 0; i < response.InitialReels.Count; i++)
            {
                for (int j = 0; j < response.InitialReels[i].Count; j++)
                {
                    if (response.InitialReels[i][j] == (int)Slot93IconIndexes.WinBanana)
                    {
                        response.InitialReels[i][j] = (int)Slot93IconIndexes.WinBar;
                    }
                }
            }

            base.ProcessStartGameResponse(response);

            // Sent after base processing with the same, already rewritten response. The returned
            // task is not awaited.
            MachineEnvironment.EventAggregator.SendMessageAsync(
                    new Slot93Events.StartGameResponseReceived(response));
        }
    }
}

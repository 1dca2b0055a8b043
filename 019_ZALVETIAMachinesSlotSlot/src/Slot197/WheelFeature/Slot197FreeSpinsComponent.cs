/*
 * Wheel item for free spins whose trigger does nothing; as a runner component it holds back only
 * when the current spin's wheel shows a won free-spins prize. In that case it waits first on the
 * runner's awaiter and then for the autoplay game to finish.
 */
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot197.Minigame;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197FreeSpinsComponent : Slot197WheelFeatureItemBase, IRunnerComponent
    {
        private readonly IAutoPlayGameAwaiter _awaiter;

        public Slot197FreeSpinsComponent(IAutoPlayGameAwaiter awaiter) : base(RandomFeatureType.Freegames)
        {
            _awaiter = awaiter;
        }

        public override Task TriggerAsync()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Returns at once when no free-spins prize was won; otherwise the runner awaiter must
        /// complete before the game-finish wait starts.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            if (!IsFreeSpinsWin())
            {
                return;
            }

            await awaiter;
            await _awaiter.WaitForGameFinishAsync();
        }

        private bool IsFreeSpinsWin()
        {
            // Falls back to the start-game response when no spin response is current, so the check
            // also works right after game start.
            return (CurrentResponse ?? MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse).GetWheelFeature()
                .Any(x => x.Won && x.Type == PrizeType.FreeSpins);
        }
    }
}

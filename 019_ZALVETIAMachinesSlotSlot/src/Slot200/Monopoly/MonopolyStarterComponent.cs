/*
 * Runs after a spin and sends a MonopolyStartEvent through the event aggregator when the view grid
 * holds the value 13 at row 1 of both reel 1 and reel 3. MonopolyStartEvent and MonopolyEndEvent
 * are empty classes whose types alone are the messages.
 */
using ZALVETIA.Machines.Slot.Components;
using Evtero.Components;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly
{
    public class MonopolyStarterComponent : SlotComponent, IRunnerComponent
    {
        private const int HotspotsLineIndex = 1;
        private const int FirstHotspotReelIndex = 1;
        private const int SecondHotspotReelIndex = 3;

        public void Run(ReelsEngine.Awaiter<bool> awaiter)
        {
            var grid = CurrentResponse.ViewReels;

            // The second test can only pass when reel 3 also holds 13, because reel 1 was already
            // checked to be 13.
            if (grid[FirstHotspotReelIndex][HotspotsLineIndex] == 13 &&
                grid[FirstHotspotReelIndex][HotspotsLineIndex] == grid[SecondHotspotReelIndex][HotspotsLineIndex])
            {
                MachineEnvironment.EventAggregator.SendMessage(new MonopolyStartEvent());
            }
        }
    }

    public class MonopolyStartEvent
    {
    }

    public class MonopolyEndEvent
    {
    }
}

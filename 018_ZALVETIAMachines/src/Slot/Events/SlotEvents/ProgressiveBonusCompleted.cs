using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A progressive bonus was completed; the game's state after it comes with it.</summary>
        public class ProgressiveBonusCompleted
        {
            public ProgressiveBonusCompleted(StartGameResponse startGame)
            {
                StartGame = startGame;
            }

            public StartGameResponse StartGame { get; }
        }
    }
}

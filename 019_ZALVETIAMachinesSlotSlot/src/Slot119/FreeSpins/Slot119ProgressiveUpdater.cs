using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>The free spins' progressive's counter: the text of the count it is given.</summary>
    public class Slot119ProgressiveUpdater
    {
        private readonly GameComponent _counter;

        public Slot119ProgressiveUpdater(GameComponent counter)
        {
            _counter = counter;
        }

        public void UpdateProgressiveCounter(int progress)
        {
            _counter.ChangeText(progress.ToString());
        }
    }
}

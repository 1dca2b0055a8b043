using ReelsEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot162
{
    /// <summary>
    /// The mini game 162 asks the slot to show a wheel's intermediate win popup (the scene at Path in its State, the
    /// Amount won, the second wheel's Multiplier or -1 for none); the slot releases the Awaiter once it closes.
    /// </summary>
    public class Slot162IntermediatePopupEvent
    {
        public Slot162IntermediatePopupEvent(string path, string state, long amount, Awaiter awaiter, int multiplier)
        {
            Path = path;
            State = state;
            Amount = amount;
            Awaiter = awaiter;
            Multiplier = multiplier;
        }

        public string Path { get; }

        public string State { get; }

        public long Amount { get; }

        public Awaiter Awaiter { get; }

        public int Multiplier { get; }
    }
}

using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    /// <summary>The rocks' bag of the slot's scene (its node "bag") and the size it shows.</summary>
    internal class BagUiModel
    {
        public BagUiModel(GameComponent node, int size)
        {
            Node = node;
            Size = size;
        }

        public GameComponent Node { get; }

        public int Size { get; set; }
    }
}

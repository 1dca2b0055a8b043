namespace ZALVETIA.Machines.Slot.Components.DrawOrder
{
    /// <summary>
    /// Lifts a node above the nodes beside it and puts it back where it was.
    /// </summary>
    public interface IDrawOrderController
    {
        void BringToFront();
        void ReturnToBack();
    }
}

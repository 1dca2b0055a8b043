namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The resource names of a slot whose package keeps its static and animated icons apart: the icons holder and
    /// the animated icons holder of the default names, as <see cref="SeparatedResourceSlotParams"/> reads them.
    /// </summary>
    public class SeparatedResourceNameConvention : DefaultResourceNameConvention
    {
    }
}

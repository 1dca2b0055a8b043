namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The parameters of a slot whose package keeps its static and animated icons apart (the icons holder and the
    /// animated icons holder of the default names); the machine sets its grid and special icons.
    /// </summary>
    public class SeparatedResourceSlotParams : DefaultGraphicsSlotParams
    {
        public override IResourceNameConvention CreateResourceConvention()
        {
            return new SeparatedResourceNameConvention();
        }
    }
}

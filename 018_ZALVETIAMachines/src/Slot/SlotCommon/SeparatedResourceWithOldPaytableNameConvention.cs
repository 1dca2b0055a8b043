namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The separated resources' names of a machine whose package keeps the older paytable (107's): the names are
    /// those of <see cref="SeparatedResourceNameConvention"/>, as no name of the convention is the paytable's (a reading).
    /// </summary>
    public class SeparatedResourceWithOldPaytableNameConvention : SeparatedResourceNameConvention
    {
    }
}

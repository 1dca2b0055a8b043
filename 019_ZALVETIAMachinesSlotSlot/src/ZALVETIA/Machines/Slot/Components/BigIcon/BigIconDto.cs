namespace ZALVETIA.Machines.Slot.Components.BigIcon
{
    /// <summary>
    /// One big icon of a view: its icon id.
    /// </summary>
    public class BigIconDto
    {
        public int Id { get; set; }
    }
}

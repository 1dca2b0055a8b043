namespace ZALVETIA.Machines.Slot.Slot.PierreMaas.Service
{
    /// <summary>
    /// The machines' MAAS modules register the response converter under this contract.
    /// </summary>
    public interface IPierreMaasResponseConverter
    {
    }
}

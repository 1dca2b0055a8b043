namespace ZALVETIA.Machines.Slot.Slot.PierreMaas.Service
{
    /// <summary>
    /// The response converter the machines' MAAS modules register.
    /// </summary>
    public class PierreMaasResponseConverter : IPierreMaasResponseConverter
    {
    }
}

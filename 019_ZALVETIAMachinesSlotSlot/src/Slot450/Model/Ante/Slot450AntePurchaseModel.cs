namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Ante
{
    /// <summary>
    /// An answer's part the spin model reads (the ante bet bought with a spin); nothing reads its members, so it holds none.
    /// </summary>
    public class Slot450AntePurchaseModel
    {
    }
}

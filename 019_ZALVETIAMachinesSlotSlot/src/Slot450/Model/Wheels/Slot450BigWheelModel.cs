namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheels
{
    /// <summary>
    /// An answer's part the spin model reads (the big wheel's spin); nothing reads its members, so it holds none.
    /// </summary>
    public class Slot450BigWheelModel
    {
    }
}

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Corners
{
    /// <summary>
    /// An answer's part the spin model reads (a frame's winning corner); nothing reads its members, so it holds none.
    /// </summary>
    public class Slot450FrameWinCornerModel
    {
    }
}

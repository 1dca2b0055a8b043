namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>A wheel that sounds nothing as its sectors pass.</summary>
    public class NullSectorChangedSoundHandler : IWheelSectorChangedSoundHandler
    {
        public void OnSectorChanged(IWheelSector sector)
        {
        }
    }
}

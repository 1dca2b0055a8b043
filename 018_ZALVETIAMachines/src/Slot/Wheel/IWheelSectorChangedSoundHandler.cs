namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>Sounds a wheel's pass from one sector to the next.</summary>
    public interface IWheelSectorChangedSoundHandler
    {
        void OnSectorChanged(IWheelSector sector);
    }
}

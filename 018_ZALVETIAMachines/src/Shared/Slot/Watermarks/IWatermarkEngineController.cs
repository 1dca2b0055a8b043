namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>Makes a slot's watermark engine on its holder, with the watermarks it starts with where told.</summary>
    public interface IWatermarkEngineController
    {
        void Initialize(bool setInitialWatermarks);
    }
}

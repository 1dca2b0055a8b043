/*
 * Adds a read-only typed watermark engine; the class constraint limits T to reference types.
 */
using ZALVETIA.Machines.Shared.Slot.Watermarks;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark
{
    public interface ISlot421WatermarkEngineController<T> : IWatermarkEngineController
        where T : class
    {
        WatermarkEngine<T> Engine { get; }
    }
}

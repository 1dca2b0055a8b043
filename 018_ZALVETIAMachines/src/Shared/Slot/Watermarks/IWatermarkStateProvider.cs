using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>The node a watermark item shows as.</summary>
    public interface IWatermarkStateProvider<in T>
    {
        AbstractNode GetWatermarkState(T info);
    }
}

using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>Makes the layer the watermarks are drawn on, in the holder given.</summary>
    public interface IWatermarkRenderNodeFactory<T>
    {
        WatermarkRenderNode<T> CreateRenderNode(ContainerNode holder);
    }
}

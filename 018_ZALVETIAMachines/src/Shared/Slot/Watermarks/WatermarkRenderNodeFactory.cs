/*
 * Builds watermark layers: it keeps the state provider and game it is given and passes both, with
 * the caller's holder, to each new WatermarkRenderNode.
 */
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>Makes a watermark layer that shows each item as its state provider's node.</summary>
    public class WatermarkRenderNodeFactory<T> : IWatermarkRenderNodeFactory<T>
    {
        private readonly IWatermarkStateProvider<T> _stateProvider;
        private readonly Game _game;

        public WatermarkRenderNodeFactory(IWatermarkStateProvider<T> stateProvider, Game game)
        {
            _stateProvider = stateProvider;
            _game = game;
        }

        /// <summary>
        /// Each call makes a fresh layer that shares this factory's one provider; a null holder
        /// leaves the layer unattached.
        /// </summary>
        public WatermarkRenderNode<T> CreateRenderNode(ContainerNode holder)
        {
            return new WatermarkRenderNode<T>(_game, holder, _stateProvider);
        }
    }
}

/*
 * Owns the watermark engine for one scene holder. Initialize finds the container node named by the
 * holder id given at construction and asks the factory for a render node in it. It then builds a
 * WatermarkEngine from the reel engine's entities engine and entity components plus the data
 * provider. Engine is null until Initialize runs, and each later call replaces it with a new
 * engine.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark
{
    public class Slot421WatermarkEngineController<T> : ISlot421WatermarkEngineController<T>, IWatermarkEngineController
        where T : class
    {
        private readonly IReelEngine _reelEngine;
        private readonly string _holderName;
        private readonly ISlotSceneProvider _slotSceneProvider;
        private readonly IWatermarkRenderNodeFactory<T> _nodeFactory;
        private readonly IWatermarkDataProvider<T> _dataProvider;
        private WatermarkEngine<T> _engine;

        public WatermarkEngine<T> Engine => _engine;

        public Slot421WatermarkEngineController(string holderName,
            ISlotSceneProvider slotSceneProvider,
            IWatermarkRenderNodeFactory<T> nodeFactory,
            IWatermarkDataProvider<T> dataProvider,
            IReelEngine reelEngine)
        {
            _holderName = holderName;
            _slotSceneProvider = slotSceneProvider;
            _nodeFactory = nodeFactory;
            _dataProvider = dataProvider;
            _reelEngine = reelEngine;
        }

        public void Initialize(bool setInitialWatermarks)
        {
            InitializeByHolder(setInitialWatermarks, _holderName);
        }

        private void InitializeByHolder(bool setInitialWatermarks, string holderName)
        {
            // The holder name must match a container id in the current slot scene, so the scene
            // has to be loaded before Initialize.
            var waterContainer = _slotSceneProvider.SlotScene.FindById<ContainerNode>(holderName);
            var renderNode = _nodeFactory.CreateRenderNode(waterContainer);
            _engine = new WatermarkEngine<T>(_reelEngine.EntitiesEngine, renderNode, _reelEngine.EntityComponents, _dataProvider);
            
            // Passing false builds the engine without calling SetInitialWatermarks.
            if (setInitialWatermarks)
            {
                _engine.SetInitialWatermarks();
            }
        }
    }
}

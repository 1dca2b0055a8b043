using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// The wilds' animations of a machine whose wild covers a whole reel: one wild animation a reel (the package's
    /// wild scene), laid over its reel in the animated icons holder, played by the reels engine's simple wild
    /// activator (its states by the wild's number); handed to the environment.
    /// </summary>
    public class SimpleWildActivatorComponent : EnvironmentComponent
    {
        private readonly int _slotColumns;

        private GameComponent _animIconHolder;

        public SimpleWildActivatorComponent(int slotColumns = 5)
        {
            _slotColumns = slotColumns;
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _animIconHolder = scene.BfSearch<GameComponent>(MachineEnvironment.SlotParams.ResourceConvention.AnimIconHolderName) ?? scene;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            var config = MachineEnvironment.ReelConfig;
            var wilds = new List<GameComponent>();
            for (var reel = 0; reel < _slotColumns; reel++)
            {
                var wild = ZALVETIA.Machines.Shared.Utils.Load(MachineEnvironment.ResourceFactory,
                    CommonWildActivatorComponent.WildSceneName, MachineEnvironment.SlotParams.SceneVersion);
                // Over its reel, where the reels engine lays the reel's icons.
                wild.GetTransformModel().Position = new Vector2D(reel * config.SymbolSize.X + config.Offset.X, 0);
                _animIconHolder.AddChild(wild);
                wilds.Add(wild);
            }

            MachineEnvironment.WildActivator = new WildActivator(wilds);
        }
    }
}

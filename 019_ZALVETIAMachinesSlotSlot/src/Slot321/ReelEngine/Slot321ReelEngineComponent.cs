using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.ReelEngine
{
    /// <summary>
    /// The multi-engine reel engine component of a rhombus slot (450's): each engine a rhombus engine on its parts (its
    /// icon layers, icon model, reels config and icon enumerator), its reels of the heights given, shifted by the
    /// offset calculator.
    /// </summary>
    public class Slot321ReelEngineComponent : MultiEngineReelEngineComponent
    {
        private readonly Game _game;
        private readonly IMultiEngineIconRenderObjects _iconRenderObjects;
        private readonly IMultiIconModel _multiIconModel;
        private readonly IMultiReelsConfigs _reelsConfigs;
        private readonly IMultiEngineIconEnumerators _iconEnumerators;
        private readonly IRhombusReelEngineOffsetCalculator _offsetCalculator;
        private readonly IList<int> _reelsHeight;

        public Slot321ReelEngineComponent(Game game, IMultiEngineIconRenderObjects iconRenderObjects, IMultiIconModel multiIconModel,
            IMultiReelsConfigs reelsConfigs, IMultiEngineIconEnumerators iconEnumerators, IRhombusReelEngineOffsetCalculator offsetCalculator,
            IList<int> reelsHeight)
        {
            _game = game;
            _iconRenderObjects = iconRenderObjects;
            _multiIconModel = multiIconModel;
            _reelsConfigs = reelsConfigs;
            _iconEnumerators = iconEnumerators;
            _offsetCalculator = offsetCalculator;
            _reelsHeight = reelsHeight;
        }

        protected override ZALVETIA.Machines.Core.ReelEngine NewReelEngine(int index, MultiEngineMachineEnvironment environment)
        {
            return new Slot321ReelEngine(_game, _iconRenderObjects.IconRenderObjects[index], _iconRenderObjects.AnimIconRenderObjects[index],
                _multiIconModel.IconModels[index], _reelsConfigs.ReelsConfigs[index], _iconEnumerators.IconEnumerators[index], _offsetCalculator,
                _reelsHeight);
        }
    }
}

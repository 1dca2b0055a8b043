/*
 * Builds the stop animation for Slot414 re-spins. Every engine stops in parallel, staggered by the
 * configured delay. Each engine stops its reels on the symbols held for it in the multi-engine
 * response, with a wait and a delay after each reel. An engine whose mapped board cell holds a
 * sticky icon gets an empty, zero-length action instead, so it does not move.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ActionProviders
{
    public class Slot414ReSpinSlotStopActionProvider : ISlotActionProvider
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly IReelSoundModel _soundModel;
        private readonly IStickyIconController _stickyIconController;
        private readonly Slot414MainConfig _mainConfig;

        public Slot414ReSpinSlotStopActionProvider(IMultiReelEngine multiReelEngine,
            IMultiEngineResponseHolder responseHolder,
            IReelSoundModel soundModel,
            IStickyIconController stickyIconController,
            Slot414MainConfig mainConfig)
        {
            _multiReelEngine = multiReelEngine;
            _responseHolder = responseHolder;
            _soundModel = soundModel;
            _stickyIconController = stickyIconController;
            _mainConfig = mainConfig;
        }

        private AbstractIntervalAction GetSlotStopAction(int engineIndex)
        {
            var stopReels = GetStopReels(engineIndex);
            // GetStopReels returns either every reel of the engine or none, depending on the
            // engine's mapped cell. The empty case becomes a no-op action rather than a builder
            // with no reels.
            if (stopReels.IsNullOrEmpty())
            {
                return new EmptyIntervalAction(0f);
            }

            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel)
                .AddReelStopSound()
                .AddMultipleReelsStopAction(stopReels, (sb, reelIndex) => sb
                    .AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex])
                    .AddWaitReelStop()
                    .AddDelay(_mainConfig.GeneralConfig.DelayPerReelStop))
                .Build();
        }

        public AbstractIntervalAction GetAction()
        {
            // The same DelayPerReelStop value is both the stagger between engines and the pause
            // after each reel stop inside an engine.
            return MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines, GetSlotStopAction,
                _mainConfig.GeneralConfig.DelayPerReelStop);
        }
        
        /// <summary>
        /// This reads the same sticky state as the start provider, so an engine that did not start
        /// also does not stop. The check is on the engine's cell and not on i.
        /// </summary>
        private int[] GetStopReels(int engineIndex)
        {
            var result = new List<int>();
            for (int i = 0; i < _multiReelEngine.ReelEngines[engineIndex].ReelConfig.ReelCount; i++)
            {
                if (!IsStickied(_mainConfig.SwitcherConfig.EngineToSlotPositionMapping[engineIndex]))
                {
                    result.Add(i);
                }
            }

            return result.ToArray();
        }
        
        private bool IsStickied(Point point) => _stickyIconController.IsExists(point);
    }
}

/*
 * Starts a wild activator animation on each reel that stops fully covered by stacked icons. It
 * stops all such animations when the reels are accelerated. Load must run before Initialize,
 * because Initialize reads the reel engine from the stored load context and sizes the per-reel
 * activator array that both handlers index. Unsubscribe detaches the handlers only when Initialize
 * has set the engine.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Evtero.Actions;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    internal class Slot101StackedWildActivatorComponent : SlotComponent
    {
        /// <summary>
        /// Icon indexes from the stacked-icon parameters. A reel qualifies only when every visible
        /// id on it is in this list.
        /// </summary>
        private readonly List<int> _stackedIcons;
        private readonly Slot101StackedWildActivator _wildActivator;
        private LoadContext _loadContext;
        /// <summary>
        /// One slot per reel, null while no activation runs on that reel.
        /// </summary>
        private ActionActivator[] _activators;
        private ReelEngine _reelEngine;

        /// <summary>
        /// Slot101StackedWildActivatorComponent, initializing stacked icons and stores wild activator
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="wildActivator"></param>
        public Slot101StackedWildActivatorComponent(IStackedIconsSlotParams parameters, Slot101StackedWildActivator wildActivator)
        {
            _stackedIcons = parameters.StackedIcons
                                      .Select(x => x.IconIndex)
                                      .ToList();

            _wildActivator = wildActivator;
        }

        /// <summary>
        /// loads wild activator from scene context
        /// </summary>
        /// <param name="context"></param>
        public override void Load(LoadContext context)                                 
        {
            _loadContext = context;
            _wildActivator.Load(context.Scene as SceneObject);
        }

        /// <summary>
        /// Initializes wild activator and subscribes methods on game engine
        /// </summary>
        public override void Initialize()
        {
            _reelEngine = _loadContext.ReelsGame.ReelEngine;
            _reelEngine.ReelStoped += ReelEngineOnReelStoped;
            _reelEngine.SlotsAccelerated += ReelEngineOnSlotsAccelerated;
            _wildActivator.Initialize(_reelEngine);
            _activators = new ActionActivator[_reelEngine.ReelConfig.ReelCount];
        }

        private void ReelEngineOnSlotsAccelerated()
        {
            // Each running activator is stopped, its sound is stopped, and its slot is cleared. A
            // later acceleration then skips reels that were already stopped.
            for (int i = 0; i < _activators.Length; i++)
            {
                if (_activators[i] != null)
                {
                    _activators[i].Stop();
                    _wildActivator.StopSound();
                    _activators[i] = null;
                }
            }
        }
        
        private void ReelEngineOnReelStoped(int reel)
        {
            // The check reads the stopped reel from the current response. With stacked ids [20,
            // 21], a reel showing [20, 21, 20] triggers and [20, 5, 21] does not.
            if (GameStateMachine.Stop.CurrentResponse.ViewReels[reel].All(x => _stackedIcons.Contains(x)))
            {
                var action = _wildActivator.Activate(reel);
                // The activator drives the returned action on the scene's frame pulse once Start
                // is called.
                _activators[reel] = new ActionActivator(_loadContext.Scene.GetFramePulse(), action);
                _activators[reel].Start();
            }
        }

        /// <summary>
        /// Unsibscribes reelengine events
        /// </summary>
        public override void Unsubscribe()
        {
            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= ReelEngineOnReelStoped;
                _reelEngine.SlotsAccelerated -= ReelEngineOnSlotsAccelerated;
            }
        }
    }
}

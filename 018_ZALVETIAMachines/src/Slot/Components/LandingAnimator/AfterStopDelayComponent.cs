using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>
    /// Once the reels have stopped, holds what runs after the stop (the runners after it: popups, features) while
    /// the spin's landings play: as long as the longest delay that its landing animators (one group or several, such
    /// as the regular spins' and the free spins') ask for on any reel of the slot's engines. A spin with no landing
    /// goes on at once.
    /// </summary>
    public class AfterStopDelayComponent : SlotComponent, IRunnerComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;
        private ActionActivator _activator;

        public AfterStopDelayComponent(params ILandingAnimator[][] landingAnimators)
        {
            _landingAnimators = landingAnimators.Where(group => group != null).SelectMany(group => group).Distinct().ToArray();
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            var delay = GetDelay();
            if (delay <= 0)
            {
                return;
            }

            awaiter?.AddRef();
            _activator?.Stop();
            _activator = new ActionActivator(Game.FramePulse, new DelayAction(delay));
            _activator.Ended += () => awaiter?.Release();
            _activator.Start();
        }

        /// <summary>The longest landing delay of any reel of any engine.</summary>
        private int GetDelay()
        {
            var engineParams = (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiSlotParams.Params
                ?? new List<SlotCommon.IGraphicsSlotParams> { MachineEnvironment.SlotParams };
            return engineParams
                .SelectMany((parameters, engine) => Enumerable.Range(0, parameters.SlotColumns)
                    .SelectMany(reel => _landingAnimators.Select(animator => animator.GetDelayForReel(engine, reel))))
                .DefaultIfEmpty(0)
                .Max();
        }

        public override void Deinitialize()
        {
            _activator?.Stop();
            _activator = null;
            base.Deinitialize();
        }
    }
}

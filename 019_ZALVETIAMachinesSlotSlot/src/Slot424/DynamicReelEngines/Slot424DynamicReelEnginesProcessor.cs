/*
 * Swaps the active reel engines when the ways layout changes from one spin to the next.
 * ProcessAsync takes the new and previous engine dictionaries from the provider, both keyed by
 * engine id. It pairs the ids slot by slot, so each slot whose id changed gets a start action for
 * the new engine and a stop action for the old one. All start actions run in parallel. After the
 * configured delay, the old engines that dropped out are hidden, their stop actions run in
 * parallel, and only then are those engines marked inactive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot424.Landing;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using System.Threading;
using ZALVETIA.Machines.Core;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Slots.Common.Helpers;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.DynamicReelEngines
{
    internal class Slot424DynamicReelEnginesProcessor
    {
        private readonly IList<ISlot424LandingAnimator> _landingAnimators;
        private readonly DynamicReelEnginesConfig _dynamicReelEnginesConfig;
        private readonly IFramePulse _framePulse;
        private readonly IDynamicReelEnginesProvider _dynamicReelEnginesProvider;
        private readonly Slot424DynamicReelEnginesStopRegularSpinActionProvider _stopRegularSpinActionProvider;
        private readonly Slot424StartRegularSpinActionProvider _regularSpinActionProvider;
        private readonly SlotErrorHandler _slotErrorHandler;

        public Slot424DynamicReelEnginesProcessor(IList<ISlot424LandingAnimator> landingAnimators, DynamicReelEnginesConfig dynamicReelEnginesConfig, IFramePulse framePulse, IDynamicReelEnginesProvider dynamicReelEnginesProvider, Slot424DynamicReelEnginesStopRegularSpinActionProvider stopRegularSpinActionProvider, Slot424StartRegularSpinActionProvider regularSpinActionProvider, SlotErrorHandler slotErrorHandler)
        {
            _landingAnimators = landingAnimators;
            _dynamicReelEnginesConfig = dynamicReelEnginesConfig;
            _framePulse = framePulse;
            _dynamicReelEnginesProvider = dynamicReelEnginesProvider;
            _stopRegularSpinActionProvider = stopRegularSpinActionProvider;
            _regularSpinActionProvider = regularSpinActionProvider;
            _slotErrorHandler = slotErrorHandler;
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            try
            {
                // Each landing animator is cleared before the swap starts.
                _landingAnimators.ForEach(l => { l.Clear(); });

                var newReelEngines = _dynamicReelEnginesProvider.GetNewReelEngines();
                var prevReelEngines = _dynamicReelEnginesProvider.GetPrevReelEngines();
                
                token.ThrowIfCancellationRequested();

                // All new engines are set active, including the ones that did not change.
                newReelEngines.ForEach(i => { i.Value.Active = true; });

                var newReelEnginesIds = newReelEngines.Keys.ToArray();
                var prevReelEnginesIds = prevReelEngines.Keys.ToArray();

                var startActions = new List<AbstractIntervalAction>();
                var stopActions = new List<AbstractIntervalAction>();

                // Ids are paired by their position in each dictionary's key order. The provider
                // builds both dictionaries in the order of IconsCountByReelPosition. For example,
                // previous ids [0,5,10,15,16] and new ids [1,5,10,14,16] give start actions for 1
                // and 14 and stop actions for 0 and 15.
                for (var i = 0; i < newReelEnginesIds.Length; i++)
                {
                    // If the previous layout has fewer ids than the new one, this index throws.
                    // The exception goes to the general catch and the error handler.
                    if (newReelEnginesIds[i] != prevReelEnginesIds[i])
                    {
                        startActions.Add(_regularSpinActionProvider.GetSingleAction(newReelEnginesIds[i]));
                        stopActions.Add(_stopRegularSpinActionProvider.GetSingleStopAction(prevReelEnginesIds[i]));
                    }
                }

                token.ThrowIfCancellationRequested();
                
                await _framePulse.StartActionAsync(new ParallelInterval(startActions), token)
                    .WithCancellation(token);

                await GameTimer.Wait(_dynamicReelEnginesConfig.PrevReelsDisableDelay, _framePulse, token)
                    .WithCancellation(token);

                // An id that exists in both layouts, even in a different slot, is not hidden or
                // deactivated.
                var toStop = prevReelEnginesIds.Except(newReelEnginesIds).ToArray();
                
                // The icons are hidden before the stop actions run. The engines stay Active until
                // the stops have finished.
                toStop.ForEach(i => { prevReelEngines[i].IconRenderObject.GameComponent.Visible = false; });
                
                await _framePulse.StartActionAsync(new ParallelInterval(stopActions), token)
                    .WithCancellation(token);

                toStop.ForEach(i => { prevReelEngines[i].Active = false; });
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (System.Exception e)
            {
                await _slotErrorHandler.Handle(e, token);
            }
        }
    }
}

/*
 * Switches an extra animation reel engine on or off from the spin result and copies result symbols
 * onto engine entities. Initialize caches every reel engine of the multi-engine environment and
 * the drawable component index. Run, called as a runner step, fills the animation engine's stopped
 * entities with the current view reels and activates it when IsAvailable holds, and it refreshes
 * the regular engine when a respin series ends. DisableAnimEngine and EnableAnimEngine wrap the
 * same availability check in interval actions so they can be placed in a sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using Slots.Common.API.Model.Machine;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    public class Slot137AnimReelEngineComponent : SlotComponent, IRunnerComponent, ISlot137AnimReelEngine
    {
        /// <summary>
        /// This is the animation engine's position in ReelEngines. It defaults to 4, so at least
        /// five engines must exist.
        /// </summary>
        protected readonly int AnimEngineIndex;
        private readonly int _regularEngineIndex;

        protected ReadOnlyCollection<ReelEngine> ReelEngines;
        private Index _drawIndex;

        // It's assumed that regular engine index is 0
        public Slot137AnimReelEngineComponent(int animEngineIndex = 4, int regularEngineIndex = 0)
        {
            this.AnimEngineIndex = animEngineIndex;
            _regularEngineIndex = regularEngineIndex;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The cast throws if the environment is not a multi-engine one. Initialize must run
            // before Run or the actions, because they read ReelEngines.
            var multiEngineMachineEnvironment = (MultiEngineMachineEnvironment)this.MachineEnvironment;
            this._drawIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            this.ReelEngines = multiEngineMachineEnvironment.MultiReelEngines.ReelEngines.Cast<ReelEngine>().ToList().AsReadOnly();
        }

        public virtual AbstractIntervalAction DisableAnimEngine
        {
            get
            {
                // The availability check runs when the action executes, not when the property is
                // read.
                return new Evtero.Actions.FuncIntervalAction(
                    () => { if (IsAvailable) SetActiveAnimEngine(false); },
                    true);
            }
        }

        public AbstractIntervalAction EnableAnimEngine
        {
            get
            {
                return new Evtero.Actions.FuncIntervalAction(
                    () => { if (IsAvailable) SetActiveAnimEngine(true); },
                    true);
            }
        }

        protected virtual bool IsAvailable
        {
            get
            {
                SpinResult spinResult = MachineEnvironment.ResponseWrapper.SpinResult;
                if (spinResult != null && spinResult.winLines != null)
                {
                    // This is true only for a win line with a positive lineId or a scatter win,
                    // and only with no respins left. For example, a scatter win with reSpinCount 2
                    // yields false.
                    if (spinResult.winLines.Any(line => line.lineId > 0 || line.scatter))
                    {
                        return spinResult.reSpinCount == 0;
                    }
                }

                return false;
            }
        }

        public virtual void Run(Awaiter<bool> awaiter)
        {
            var spinResult = GameStateMachine.Stop.CurrentResponse;
            var previousSpinResult = GameStateMachine.Stop.PreviousResponse;
            if (IsAvailable)
            {
                this.SetViewReels(ReelEngines[AnimEngineIndex], spinResult.ViewReels);
                SetActiveAnimEngine(true);
            }

            // A respin series has just ended, for example previous count 1 and current 0. The
            // regular engine gets the final symbols even if the animation engine stayed off.
            if (previousSpinResult.ReSpinCount > 0 && spinResult.ReSpinCount == 0)
            {
                this.SetViewReels(ReelEngines[_regularEngineIndex], spinResult.ViewReels);
            }
        }

        protected virtual void SetViewReels(ReelEngine engine, List<List<int>> viewReels)
        {
            for (int columnIndex = 0; columnIndex < viewReels.Count; columnIndex++)
            {
                for (int rowIndex = 0; rowIndex < viewReels[columnIndex].Count; rowIndex++)
                {
                    // Positions with no stopped entity are skipped. Otherwise the symbol id is
                    // written into the drawable component.
                    engine.GetStopedEntity(columnIndex, rowIndex)?.Set(_drawIndex, viewReels[columnIndex][rowIndex]);
                }
            }
        }

        protected void SetActiveAnimEngine(bool enable)
        {
            ReelEngines[AnimEngineIndex].Active = enable;
        }
    }
}

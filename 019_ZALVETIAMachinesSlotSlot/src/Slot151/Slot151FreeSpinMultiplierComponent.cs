/*
 * Drives the free-spins multiplier panel and hides the jackpot panel while free spins run. Scene
 * objects are found in Initialize, so the state handlers and Run depend on it having run first. On
 * each free spin, Run clears the label and fills it only when a wild lands and the spin multiplier
 * is above one. Entering FreeSpin or EndOfFreeSpins moves the panel and the jackpot between shown
 * and hidden, and the label text marks whether a multiplier is on screen.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot151.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot151
{
    public class Slot151FreeSpinMultiplierComponent : SlotComponent, IRunnerComponent
    {
        private SceneObject _jackpot;
        private SceneObject _multiplier;
        private readonly Slot151Params _slotParams;
        private BitmapTextSceneObject _multiplierLabel;

        public Slot151FreeSpinMultiplierComponent(Slot151Params slotParams)
        {
            _slotParams = slotParams;
        }

        public override void Initialize()
        {
            base.Initialize();
            _jackpot = MachineEnvironment.SlotScene.FindById("jackpot") as SceneObject;
            _multiplier = MachineEnvironment.SlotScene.FindById("freeSpinsPanel") as SceneObject;
            _multiplierLabel = MachineEnvironment.SlotScene.BfSearch<BitmapTextSceneObject>("multiplierLabel");
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.FreeSpin.Entered += OnBeginFreeSpins;
            GameStateMachine.EndOfFreeSpins.Entered += OnEndFreeSpins;
        }

        public override void Unsubscribe()
        {
            // The null check lets Unsubscribe run when GameStateMachine is null.
            if (GameStateMachine != null)
            {
                GameStateMachine.FreeSpin.Entered -= OnBeginFreeSpins;
                GameStateMachine.EndOfFreeSpins.Entered -= OnEndFreeSpins;
            }

            base.Unsubscribe();
        }

        private void OnBeginFreeSpins()
        {
            // An empty label, or a panel already in the hidden state, sends the panel to empty.
            // Otherwise a multiplier left from an earlier spin is still showing, so it is hidden.
            if (_multiplierLabel.TextRenderer.Text == string.Empty
                || _multiplier.GetActiveStateId() == "hidden")
            {
                _multiplier.PostStateMachineEvent("empty");
            }
            else
            {
                _multiplier.PostStateMachineEvent("hide");
            }

            _jackpot.PostStateMachineEvent("hide");
        }

        private void OnEndFreeSpins()
        {
            _jackpot.PostStateMachineEvent("show");
            _multiplier.PostStateMachineEvent("hidden");
            // Cleared so the next free-spins entry finds no leftover multiplier.
            _multiplierLabel.TextRenderer.Text = string.Empty;
        }

        public void Run(Awaiter<bool> awaiter)
        {
            if (MachineEnvironment.SlotState.IsFreespins)
            {
                _multiplierLabel.TextRenderer.Text = string.Empty;
                if (IsWildOnReels(SpinResult.viewReels))
                {
                    var multiplier = SpinResult.randomEventMultiplier;
                    if (multiplier > 1)
                    {
                        // N0 gives a whole number, so multiplier 3 shows "x3". A multiplier of 1
                        // or less leaves the label empty.
                        _multiplierLabel.TextRenderer.Text = $"x{multiplier:N0}";
                        _multiplier.PostStateMachineEvent("show");
                    }            
                }
            }
        }

        protected bool IsWildOnReels(List<List<int>> viewReels)
        {
            // Flattens all reels and stops at the first cell that holds one of the configured wild
            // ids.
            return viewReels.SelectMany(x => x).Any(x => _slotParams.WildIconsIds.Contains(x));
        }
    }
}

/*
 * Tracks one progressive chest's fill level and supplies the animations that show it. The
 * constructor finds the chest node by id and builds one step entry per step node.
 * ParseProgressiveStates then reads the server state for the chest's progressive, records the
 * previous and current step, and flags a win when progress reaches the size. The later calls read
 * those indices: SetChestStep plays the current step's activation, GetWinAnimation returns the
 * previous step's win animation, and ResetChest chains the previous step's reset into the current
 * activation before zeroing both. ParseProgressiveStates has to run first in each cycle so these
 * indices are fresh.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using Slots.Common.API.Model.Machine;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot237.Progressive
{
	internal class Slot237Chest
    {
        public int ChestId { get; }
        public int WildId { get; }
        public Slot125FlyingObjectActivatorBase FlyingObjectActivator { get; }

        private readonly List<Slot237ChestStep> _steps = new List<Slot237ChestStep>();

        private readonly int _progressiveId;

        private readonly ActionActivator _actionActivator;

        private readonly AbstractNode _chestScene;

        private int _currentStep;
        private int _prevStep;

        private bool _isChestWin;

        private const string ChestPattern = "chest_{0}";
        private const string StepPattern = "step_{0}";

        public Slot237Chest(AbstractNode chestHolder, GameComponent soundScene, Slot125FlyingObjectActivatorBase flyingObjectActivator, int chestId, int progressiveId, int wildId)
        {
            _progressiveId = progressiveId;

            ChestId = chestId;
            WildId = wildId;

            _chestScene = chestHolder.FindById<AbstractNode>(string.Format(ChestPattern, chestId));

            // The step count is the number of nodes matching the step pattern. Steps are then
            // looked up as step_0 to step_(n-1), so progress values later used as indices must
            // stay below n.
            var stepsCount = _chestScene.FindAllByPattern<AbstractNode>(StepPattern).Count;
            for (var i = 0; i < stepsCount; i++)
            {
                _steps.Add(GetChestStep(_chestScene, soundScene, i));
            }

            _actionActivator = new ActionActivator(chestHolder.Game.FramePulse);

            FlyingObjectActivator = flyingObjectActivator;
        }

        private Slot237ChestStep GetChestStep(AbstractNode scene, GameComponent soundScene, int stepIndex)
        {
            var stepNode = scene.FindById(string.Format(StepPattern, stepIndex));

            var winAction = stepNode.GetAnimation("win");
            var resetAction = stepNode.GetAnimation("static");
            // The activation animation is named after the step but is taken from the chest scene,
            // not from the step node.
            var activateAction = scene.GetAnimation(string.Format(StepPattern, stepIndex));
            var updateAction = stepNode.GetAnimation("update_coins");
            
            return new Slot237ChestStep
            {
                WinAction = winAction,
                ResetAction = resetAction,
                ActivateAction = activateAction,
                UpdateAnimation = updateAction
            };
        }

        public void ParseProgressiveStates(SpinResponse response)
        {
            var state = response.GetProgressiveState(_progressiveId);

            var step = state.currentProgress;

            // Example: with size 5 and progress 5, this marks a win and stores step 0. _prevStep
            // keeps the old step (say 4), so GetWinAnimation plays step 4's win.
            _isChestWin = state.currentProgress >= state.progressiveSize;
            if (_isChestWin) step = 0;

            _prevStep = _currentStep;
            _currentStep = step;
        }

        public void SetChestStep()
        {
            if (_isChestWin) return;

            _actionActivator.Stop();

            _actionActivator.Action = _steps[_currentStep].ActivateAction;

            _actionActivator.Start();
        }

        public AbstractIntervalAction GetWinAnimation()
        {
            if (_isChestWin)
            {
                return _steps[_prevStep].WinAction;
            }
            return new EmptyIntervalAction(0);
        }

        public AbstractIntervalAction GetUpdateAnimation()
        {
            return _steps[_currentStep].UpdateAnimation;
        }

        public void ResetChest()
        {
            _actionActivator.Stop();

            _actionActivator.Action = new SequenceInterval(new AbstractIntervalAction[]
            {
                _steps[_prevStep].ResetAction,
                _steps[_currentStep].ActivateAction
            });

            _actionActivator.Start();

            // Both indices are zeroed only after the sequence starts, because the sequence was
            // built from their old values.
            _prevStep = _currentStep = 0;
        }
    }
}

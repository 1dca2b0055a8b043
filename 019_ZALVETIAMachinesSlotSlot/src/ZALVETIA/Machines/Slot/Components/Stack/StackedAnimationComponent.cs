using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components.Stack
{
    /// <summary>
    /// Plays the stacks of an answer as the reels stop (the runners after the stop wait for it): each stack's animation,
    /// which the machine makes (CreateStackedAnimation), one after the other, on the slot scene's placeholder (its node
    /// name is invented); an answer without stacks goes on at once.
    /// </summary>
    public abstract class StackedAnimationComponent : SlotComponent
    {
        protected virtual string PlaceholderId => "stacked_animation";

        private GameComponent _placeholder;
        private StackedAnimation _animation;
        private ActionActivator _activator;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _placeholder = context.Scene.BfSearch<GameComponent>(PlaceholderId);
            _placeholder?.SetVisibility(false);
        }

        public override void Initialize()
        {
            base.Initialize();
            var slotParams = MachineEnvironment.SlotParams;
            var iconBounds = MachineEnvironment.ReelEngine.ReelConfig.SymbolSize;
            _animation = CreateStackedAnimation(Game, MachineEnvironment.ResourceFactory, _placeholder,
                new Size(slotParams.SlotColumns, slotParams.SlotRows), iconBounds);
        }

        protected abstract StackedAnimation CreateStackedAnimation(Game game, IResourceFactory resourceFactory,
            GameComponent placeholder, Size slotSize, Vector2D iconBounds);

        /// <summary>The stacks of the last answer played, then the awaiter released.</summary>
        public void Run(Awaiter<bool> awaiter = null)
        {
            // (A machine on its reels game, with no state machine's answer, reads the server's last spin result.)
            var stacks = GameStateMachine == null ? SpinResult?.superStacks : LastResponse?.SuperStacks;
            if (_animation == null || stacks == null || stacks.Count == 0)
            {
                return;
            }

            var actions = new List<AbstractIntervalAction>();
            foreach (var stack in stacks)
            {
                actions.Add(_animation.Play(stack, MachineEnvironment.SlotParams.SlotRows));
            }

            awaiter?.AddRef();
            _activator?.Stop();
            _activator = new ActionActivator(Game.FramePulse, new SequenceInterval(actions));
            _activator.Ended += () => awaiter?.Release();
            _activator.Start();
        }

        public override void Deinitialize()
        {
            _activator?.Stop();
            _activator = null;
            base.Deinitialize();
        }
    }
}
